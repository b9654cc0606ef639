/*
 * Telemetry event of one ZalbevanTelemetryEventType. The parameterless constructor gives a
 * disabled object, and Track sends through ZalbevanTelemetry.Instance's enum TrackEvent, not
 * through the instance given to the constructor.
 */
namespace Zalbevan
{
    public class ZalbevanTelemetryEvent : ZalbevanTelemetryObject
    {
        public ZalbevanTelemetryEventType EventType { get; }

        public ZalbevanTelemetryEvent() : base(null)
        {
        }

        public ZalbevanTelemetryEvent(ZalbevanTelemetry zalbevanTelemetry, ZalbevanTelemetryEventType telemetryEventType) : base(zalbevanTelemetry)
        {
            this.EventType = telemetryEventType;
        }

        protected override void TrackObject(System.Collections.Generic.IDictionary<string, string> properties, System.Collections.Generic.IDictionary<string, double> metrics)
            => ZalbevanTelemetry.Instance.TrackEvent(this.EventType, properties, metrics);
    }
}
