// Stand-in for the host software, which can't be had here: the program that installs and runs
// plugins and drives them from the device, with its background service. It does the host's part
// and no more: it serves the service's named pipe and control bus, installs packages into its
// plugins folder, loads each installed plugin through PluginLoader with the native API, and takes
// typed commands in place of the device's buttons, encoders and screen.
//
// Start: dotnet run --project stubs/Host -- [-plugins=DIR] [-settings=FILE] [-enablelogs]
namespace Zalbevan.Host
{
    using System;
    using System.IO;
    using System.Threading;

    public static class Program
    {
        public static Int32 Main(String[] args)
        {
            var commandLine = new CommandLine(args);
            var host = new PluginHost(
                commandLine.GetOptionValue("plugins") ?? Path.Combine(Helpers.GetZalbevanDataDirectory(), "Plugins"),
                commandLine.GetOptionValue("settings") ?? Path.Combine(Helpers.GetZalbevanDataDirectory(), "HostPluginSettings.json"));

            var commands = new HostCommands(host);
            DeviceCommands.Register(commands, host);
            EditorCommands.Register(commands, host);
            TelemetryCommands.Register(commands, host);
            ActionModelCommands.Register(commands, host);
            BrowserCommands.Register(commands, host);
            NativeCommands.Register(commands, host);
            ConfigCommands.Register(commands, host);
            WheelCommands.Register(commands, host);

            using (var service = new HostService(host))
            {
                if (!service.Start())
                {
                    Console.WriteLine("The service could not start (is another host running?)");
                    return 1;
                }

                Console.WriteLine($"Host started: plugins folder '{host.PluginsDirectory}', control bus port {service.WebSocketPort}");
                host.LoadInstalledPlugins();

                // The commands are read beside the service, which can also be told to stop.
                new Thread(() => { commands.Run(Console.In, () => service.IsStopRequested); service.RequestStop(); }) { IsBackground = true }.Start();
                service.StopRequestedWaitHandle.WaitOne();
                host.UnloadAll();
            }

            return 0;
        }
    }
}
