// Part of the stand-in for the host software (see Program.cs): its relay between browser extensions and their plugins.
namespace Zalbevan.Host
{
    using System;
    using System.Linq;

    /// <summary>
    /// The host's relay between browser extensions and browser-extension plugins: a typed line
    /// stands in for a message from the browser's extension, which the host hands to the plugin;
    /// what the plugin sends to the browser is printed. The extension counts as connected from its
    /// first message on.
    /// </summary>
    public static class BrowserCommands
    {
        public static void Register(HostCommands commands, PluginHost host)
            => commands.Add("browser", "browser <plugin> <message> [name=value ...] (a message from the plugin's browser extension)", a => Relay(host, a));

        public static void Relay(PluginHost host, String[] args)
        {
            var plugin = host.GetPlugin(HostCommands.Arg(args, 0)).Plugin as WebExtensionPlugin ?? throw new ArgumentException($"Plugin '{args[0]}' is not a browser-extension plugin");
            var channel = WebExtensionPlugin.GetChannelName(plugin.BrowserName);
            if (!plugin.IsWebExtensionConnected)
            {
                plugin.BrowserMessageSent += (s, e) => Console.WriteLine($"[browser] {e.PluginName} -> {channel}: {Describe(e.Message)}");
            }

            var message = new WebExtensionMessage(HostCommands.Arg(args, 1));
            foreach (var parameter in args.Skip(2).Select(p => p.Split('=', 2)))
            {
                message.Parameters[parameter[0]] = parameter.Length > 1 ? parameter[1] : "";
            }

            Console.WriteLine($"[browser] {channel} -> {plugin.Name}: {Describe(message)}");
            plugin.ReceiveBrowserMessage(message);
        }

        private static String Describe(WebExtensionMessage message)
            => $"{message.Name} {String.Join(" ", message.Parameters.Select(p => $"{p.Key}={p.Value}"))}".TrimEnd();
    }
}
