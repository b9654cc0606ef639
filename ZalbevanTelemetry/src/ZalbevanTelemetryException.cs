using System;

namespace Zalbevan
{
    /// <summary>
    /// Reports one exception through the singleton's TrackException.
    /// </summary>
    public class ZalbevanTelemetryException : ZalbevanTelemetryObject
    {
        public Exception Exception { get; }

        public ZalbevanTelemetryException() : base(null)
        {
        }

        public ZalbevanTelemetryException(ZalbevanTelemetry zalbevanTelemetry, Exception exception) : base(zalbevanTelemetry)
        {
            this.Exception = exception;
        }

        /// <summary>
        /// TrackException checks IsEnabled when it runs, as well as the _isEnabled check in Track.
        /// </summary>
        protected override void TrackObject(System.Collections.Generic.IDictionary<string, string> properties, System.Collections.Generic.IDictionary<string, double> metrics)
            => ZalbevanTelemetry.Instance.TrackException(this.Exception, properties, metrics);
    }
}
