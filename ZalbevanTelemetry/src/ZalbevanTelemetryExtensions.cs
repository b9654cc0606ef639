/*
 * Factory extensions that build telemetry events and exceptions from a ZalbevanTelemetry. If
 * construction throws, the error is traced and a disabled object is returned instead of null.
 */
namespace Zalbevan
{
    public static class ZalbevanTelemetryExtensions
    {
        public static ZalbevanTelemetryEvent CreateEvent(this ZalbevanTelemetry zalbevanTelemetry, ZalbevanTelemetryEventType telemetryEventType)
        {
            try
            {
                return new ZalbevanTelemetryEvent(zalbevanTelemetry, telemetryEventType);
            }
            catch (System.Exception exception)
            {
                Tracer.Error(exception, "Cannot create telemetry event");
            }
            // The parameterless object is never enabled, so AddProperty, AddMetric, Track and
            // Flush on it do nothing.
            return new ZalbevanTelemetryEvent();
        }

        public static ZalbevanTelemetryException CreateException(this ZalbevanTelemetry zalbevanTelemetry, System.Exception exception)
        {
            try
            {
                return new ZalbevanTelemetryException(zalbevanTelemetry, exception);
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex, "Cannot create telemetry exception");
            }
            return new ZalbevanTelemetryException();
        }
    }
}
