namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Threading;

    using Zalbevan.Host;

    /// <summary>
    /// The host stand-in (without its service) with the example plugin loaded from its build
    /// output, and the host's typed commands; the plugin settings file lives in a new temporary
    /// folder, so a second ExampleHost on the same folder is the host restarted.
    /// </summary>
    public sealed class ExampleHost : IDisposable
    {
        public ExampleHost(String directory = null)
        {
            this.Directory = directory ?? TestPaths.NewTemporaryDirectory();
            this.Host = new PluginHost(Path.Combine(this.Directory, "plugins"), Path.Combine(this.Directory, "settings.json"));
            this.Commands = new HostCommands(this.Host);
            DeviceCommands.Register(this.Commands, this.Host);
            ConfigCommands.Register(this.Commands, this.Host);
            if (!this.Host.LoadPlugin(TestPaths.ExamplePackageDirectory))
            {
                throw new InvalidOperationException("The example plugin did not load");
            }

            this.Plugin = this.Host.GetPlugin("Example").Plugin;
        }

        public String Directory { get; }

        public PluginHost Host { get; }

        public HostCommands Commands { get; }

        public Plugin Plugin { get; }

        /// <summary>
        /// Runs a host command and waits until the plugin reports the status (its handlers run on
        /// the thread pool); returns the status message.
        /// </summary>
        public PluginStatusMessage ExecuteAndWaitForStatus(String commandLine, PluginStatus status)
        {
            using (var reported = new ManualResetEventSlim())
            {
                PluginStatusMessage message = null;
                EventHandler<PluginStatusChangedEventArgs> handler = (s, e) =>
                {
                    if (e.PluginStatus.Status == status)
                    {
                        message = e.PluginStatus;
                        reported.Set();
                    }
                };

                this.Plugin.PluginStatusChanged += handler;
                try
                {
                    this.Commands.Execute(commandLine);
                    return reported.Wait(TimeSpan.FromSeconds(20)) ? message : throw new TimeoutException($"No status {status} after '{commandLine}'");
                }
                finally
                {
                    this.Plugin.PluginStatusChanged -= handler;
                }
            }
        }

        public void Dispose() => this.Host.UnloadAll();
    }
}
