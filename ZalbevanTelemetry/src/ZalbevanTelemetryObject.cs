/*
 * Base of a fluent telemetry builder: AddProperty and AddMetric fill in-memory dictionaries, Track
 * hands them to the subclass's TrackObject, and Flush flushes the shared instance. Enablement is
 * fixed at construction. A disabled object never allocates its dictionaries, so each member checks
 * before use, and the builder methods return this for chaining.
 */
using System.Collections.Generic;

namespace Zalbevan
{
    public abstract class ZalbevanTelemetryObject
    {
        private readonly bool _isEnabled;
        private readonly Dictionary<string, string> _properties;
        private readonly Dictionary<string, double> _metrics;

        protected abstract void TrackObject(IDictionary<string, string> properties, IDictionary<string, double> metrics);

        protected ZalbevanTelemetryObject(ZalbevanTelemetry zalbevanTelemetry)
        {
            // Comparing the nullable result with true makes a null telemetry count as disabled;
            // later EnableTelemetry calls don't change this snapshot.
            this._isEnabled = true == zalbevanTelemetry?.IsEnabled;
            if (!this._isEnabled)
            {
                return;
            }
            this._properties = new Dictionary<string, string>();
            this._metrics = new Dictionary<string, double>();
        }

        public ZalbevanTelemetryObject AddProperty(string name, string value)
        {
            if (this._properties != null)
            {
                this._properties[name] = value;
            }
            return this;
        }

        public ZalbevanTelemetryObject AddMetric(string name, double value)
        {
            if (this._metrics != null)
            {
                this._metrics[name] = value;
            }
            return this;
        }

        public ZalbevanTelemetryObject Track()
        {
            if (this._isEnabled)
            {
                // Empty collections are passed as null; an event with no AddMetric call sends
                // metrics as null.
                var properties = this._properties.Count == 0 ? null : this._properties;
                var metrics = this._metrics.Count == 0 ? null : this._metrics;
                this.TrackObject(properties, metrics);
            }
            return this;
        }

        public void Flush()
        {
            if (this._isEnabled)
            {
                ZalbevanTelemetry.Instance.Flush();
            }
        }
    }
}
