// Part of the stand-in for the host software (see Program.cs): the operating system around the plugins (input, foreground, processes).
namespace Zalbevan.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Zalbevan.NewInputSender;

    /// <summary>
    /// The commands that stand in for the operating system around the plugins: the keyboard and
    /// mouse input the native API would send is printed, a process can be brought to the front,
    /// and a plugin's client application and the events of one process name can be followed.
    /// </summary>
    public static class NativeCommands
    {
        private static readonly HashSet<ClientApplication> followedApplications = new HashSet<ClientApplication>();

        private static NativeEvents watchedEvents;

        public static void Register(HostCommands commands, PluginHost host)
        {
            InputSender.InputSent += (s, input) => Console.WriteLine($"[input] {input}");
            commands.Add("foreground", "foreground <process id|process name>  (brings the process to the front)", a => Foreground(host, HostCommands.Arg(a, 0)));
            commands.Add("app", "app <plugin>                          (the plugin's client application; its changes are printed from then on)", a => App(host.GetPlugin(HostCommands.Arg(a, 0))));
            commands.Add("overlay", "overlay <text> [secondary text] [icon] (shows an on-screen notice on the native overlay, with an image file as its icon)", a => host.NativeApi.GetNativeOverlay()?.Show(HostCommands.Arg(a, 0), HostCommands.OptionalArg(a, 2) is String icon ? File.ReadAllBytes(icon) : null, HostCommands.OptionalArg(a, 1)));
            commands.Add("watch", "watch <process name>                  (prints that process's start, exit, activation and deactivation)", a => Watch(host, HostCommands.Arg(a, 0)));
        }

        private static void Foreground(PluginHost host, String process)
        {
            var processId = Int32.TryParse(process, out var id) ? id : host.NativeApi.GetNativeMethods().GetProcessId(process);
            if (processId <= 0)
            {
                throw new ArgumentException($"No process '{process}' runs");
            }

            ForegroundWindow.Activate(processId);
            Console.WriteLine($"Process {processId} is in the foreground");
        }

        private static void App(LoadedPlugin loadedPlugin)
        {
            var plugin = loadedPlugin.Plugin;
            Console.WriteLine($"{plugin.Name}: application {plugin.ClientApplication.GetType().Name} running {plugin.IsApplicationRunning()}, active {plugin.IsApplicationActive()}");
            if (followedApplications.Add(plugin.ClientApplication))
            {
                plugin.ClientApplication.ClientApplicationChanged += (s, e) =>
                    Console.WriteLine($"[event] application changed: {plugin.Name} running {e.ApplicationRunning}, active {e.ApplicationActive} (process {e.ProcessId} {e.ProcessName})");
            }
        }

        /// <summary>
        /// Follows one process name on the watchers of the native API's process events; a new
        /// watch replaces the one before.
        /// </summary>
        private static void Watch(PluginHost host, String processName)
        {
            var processEvents = (NativeProcessEvents)host.NativeApi.GetNativeProcessEvents();
            watchedEvents?.Dispose();
            watchedEvents = new NativeEvents(processEvents.ProcessWatcher, processEvents.ForegroundWatcher)
            {
                ProcessStarted = id => Console.WriteLine($"[event] ProcessStarted: {processName} {id}"),
                ProcessExited = id => Console.WriteLine($"[event] ProcessExited: {processName} {id}"),
                ProcessActivated = id => Console.WriteLine($"[event] ProcessActivated: {processName} {id}"),
                ProcessDeactivated = id => Console.WriteLine($"[event] ProcessDeactivated: {processName} {id}"),
            };
            watchedEvents.StartListening(processName);
            Console.WriteLine($"Watching process '{processName}'");
        }
    }
}
