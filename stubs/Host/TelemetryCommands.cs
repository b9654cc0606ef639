// Part of the stand-in for the host software (see Program.cs): its telemetry.
namespace Zalbevan.Host
{
    using System;
    using System.Collections.Generic;

    using Zalbevan.EvleRa;

    /// <summary>
    /// The host's telemetry: started with the host, as the host software starts it, it tracks each
    /// plugin load (PluginLoaded with the plugin's name and version, the load time and the number
    /// of actions; PluginNotLoaded with the package metadata) and is flushed when the host ends.
    /// The user's telemetry setting is switched with "telemetry on|off".
    /// </summary>
    public static class TelemetryCommands
    {
        public static void Register(HostCommands commands, PluginHost host)
        {
            var telemetry = ZalbevanTelemetry.Instance;
            Console.WriteLine($"Telemetry {(telemetry.IsEnabled ? "enabled" : "disabled")}");
            host.PluginLoadFinished += (metadata, plugin, elapsed) => TrackPluginLoad(telemetry, metadata, plugin, elapsed);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => telemetry.Flush();

            commands.Add("telemetry", "telemetry <on|off>                    (the user's telemetry setting)", a =>
            {
                var value = HostCommands.Arg(a, 0);
                if (!value.EqualsNoCase("on") && !value.EqualsNoCase("off"))
                {
                    throw new ArgumentException("on or off");
                }

                telemetry.EnableTelemetry(value.EqualsNoCase("on"));
                Console.WriteLine($"Telemetry {(telemetry.IsEnabled ? "enabled" : "disabled")}");
            });
        }

        private static void TrackPluginLoad(ZalbevanTelemetry telemetry, PluginLibraryPackageMetadata metadata, Plugin plugin, TimeSpan elapsed)
        {
            if (plugin == null)
            {
                telemetry.TrackObjectEvent(ZalbevanTelemetryEventType.PluginNotLoaded, metadata, "Plugin");
                return;
            }

            telemetry.TrackEvent("PluginLoaded",
                new Dictionary<String, String> { ["PluginName"] = plugin.Name, ["PluginVersion"] = plugin.Info?.Version },
                new Dictionary<String, Double> { ["LoadMilliseconds"] = elapsed.TotalMilliseconds, ["Actions"] = plugin.GetActions().Length });
        }
    }
}
