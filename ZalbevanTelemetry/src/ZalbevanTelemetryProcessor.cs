namespace Zalbevan
{
    using System;

    using Microsoft.ApplicationInsights.Channel;
    using Microsoft.ApplicationInsights.Extensibility;

    /// <summary>
    /// A link of the telemetry processor chain: hands each item to ZalbevanTelemetry for the local
    /// JSON log, then passes it on to the next processor, which sends it.
    /// </summary>
    public class ZalbevanTelemetryProcessor : ITelemetryProcessor
    {
        private readonly ITelemetryProcessor _next;
        private readonly ZalbevanTelemetry _zalbevanTelemetry;

        public ZalbevanTelemetryProcessor(ITelemetryProcessor next, ZalbevanTelemetry zalbevanTelemetry)
        {
            this._next = next;
            this._zalbevanTelemetry = zalbevanTelemetry;
        }

        public void Process(ITelemetry item)
        {
            // A failed local log must not keep the item from being sent.
            try
            {
                this._zalbevanTelemetry.LogTelemetryItem(item);
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Cannot log telemetry item");
            }

            this._next.Process(item);
        }
    }
}
