namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json.Linq;

    using Xunit;

    using Zalbevan.EvleRa;
    using Zalbevan.Host;
    using Zalbevan.TelemetryReceiver;

    /// <summary>
    /// Telemetry sent to the ingestion stand-in on a free loopback port. The telemetry is one per
    /// process, so the connection string is set once, before its first use; the tests of one class
    /// run one at a time.
    /// </summary>
    public class TelemetryTests : IDisposable
    {
        private static readonly TelemetryReceiver Receiver;

        private static readonly Boolean StoredSetting;

        private readonly String _id = Guid.NewGuid().ToString("N");

        static TelemetryTests()
        {
            Receiver = new TelemetryReceiver(0);
            Receiver.Start();
            Environment.SetEnvironmentVariable("APPLICATIONINSIGHTS_CONNECTION_STRING", Receiver.ConnectionString);
            StoredSetting = ZalbevanSettings.Instance.Get("EnableTelemetry", false);
        }

        public TelemetryTests() => ZalbevanTelemetry.Instance.EnableTelemetry(true);

        public void Dispose() => ZalbevanSettings.Instance.Set("EnableTelemetry", StoredSetting);

        /// <summary>
        /// Flushes the telemetry until an item that matches has arrived, or 30 seconds pass.
        /// </summary>
        private static JObject WaitForItem(Func<JObject, Boolean> match)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            JObject item = null;
            while (item == null && DateTime.UtcNow < deadline)
            {
                ZalbevanTelemetry.Instance.Flush();
                item = Receiver.WaitForItem(match, TimeSpan.FromMilliseconds(250));
            }

            return item;
        }

        private static JObject WaitForEvent(String name, String id)
            => WaitForItem(i => (String)i.SelectToken("data.baseData.name") == name && (String)i.SelectToken("data.baseData.properties.Id") == id);

        private static Boolean Arrived(String id) => Receiver.Items.Any(i => (String)i.SelectToken("data.baseData.properties.Id") == id);

        [Fact]
        public void EventWithPropertyAndMetricReachesTheReceiver()
        {
            ZalbevanTelemetry.Instance.CreateEvent(ZalbevanTelemetryEventType.FirmwareUpdate).AddProperty("Id", this._id).AddMetric("Seconds", 42).Track();

            var item = WaitForEvent("FirmwareUpdate", this._id);

            Assert.NotNull(item);
            Assert.Equal(42, (Double)item.SelectToken("data.baseData.measurements.Seconds"));
            Assert.Equal(InstanceUniqueId.Instance.UniqueId, (String)item.SelectToken("data.baseData.properties.ComputerId"));
        }

        [Fact]
        public void NothingIsSentWhenDisabledOrForTheDroppedTypes()
        {
            ZalbevanTelemetry.Instance.EnableTelemetry(false);
            ZalbevanTelemetry.Instance.TrackEvent("WhileDisabled", new Dictionary<String, String> { ["Id"] = this._id + "-disabled" });
            ZalbevanTelemetry.Instance.CreateEvent(ZalbevanTelemetryEventType.DailyUsage).AddProperty("Id", this._id + "-disabled").Track();
            ZalbevanTelemetry.Instance.TrackException(new InvalidOperationException("while disabled"), new Dictionary<String, String> { ["Id"] = this._id + "-disabled" });
            ZalbevanTelemetry.Instance.EnableTelemetry(true);
            ZalbevanTelemetry.Instance.TrackEvent(ZalbevanTelemetryEventType.ZalbevanStarted, new Dictionary<String, String> { ["Id"] = this._id + "-dropped" });

            ZalbevanTelemetry.Instance.TrackEvent("Marker", new Dictionary<String, String> { ["Id"] = this._id });
            Assert.NotNull(WaitForEvent("Marker", this._id));

            Assert.False(Arrived(this._id + "-disabled"));
            Assert.False(Arrived(this._id + "-dropped"));
        }

        [Fact]
        public void ObjectEventNamesPropertiesWithThePrefixOnce()
        {
            // What the host tracks for a plugin that did not load.
            var metadata = new PluginLibraryPackageMetadata { Name = "Broken", DisplayName = "Broken plugin", PluginFileName = "Broken.dll", Version = this._id };

            ZalbevanTelemetry.Instance.TrackObjectEvent(ZalbevanTelemetryEventType.PluginNotLoaded, metadata, "Plugin");

            var item = WaitForItem(i => (String)i.SelectToken("data.baseData.properties.PluginVersion") == this._id);

            Assert.NotNull(item);
            var properties = (JObject)item.SelectToken("data.baseData.properties");
            Assert.Equal("PluginNotLoaded", (String)item.SelectToken("data.baseData.name"));
            Assert.Equal("Broken", (String)properties["PluginName"]);
            Assert.Equal("Broken plugin", (String)properties["PluginDisplayName"]);
            Assert.Equal("Broken.dll", (String)properties["PluginFileName"]);
            Assert.Null(properties["PluginPluginFileName"]);
        }

        [Fact]
        public void ActionListingShowsParameterAndStateModelsAsJson()
        {
            using (var example = new ExampleHost())
            {
                var actions = JArray.Parse(ActionModelCommands.GetActionsJson(example.Plugin));

                var counter = actions.Single(a => (String)a.SelectToken("action.name") == "Zalbevan.Example.CounterCommand");
                Assert.Equal(new[] { "a:Counter A", "b:Counter B" }, counter["parameters"].Select(p => $"{p["name"]}:{p["displayName"]}"));
                var color = actions.Single(a => (String)a.SelectToken("action.name") == "Zalbevan.Example.ColorCommand");
                Assert.Equal(new[] { "Red:The colour red", "Green:The colour green", "Blue:The colour blue" }, color["states"].Select(s => $"{s["displayName"]}:{s["description"]}"));
            }
        }
    }
}
