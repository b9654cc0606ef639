namespace Zalbevan.Example
{
    using System;
    using System.Text;

    using Zalbevan.SimpleWebSocket;

    /// <summary>
    /// The example plugin's loopback web-socket server, for a peer process (a companion program):
    /// it answers the requests "name" and "echo TEXT", leaves other requests unanswered, and
    /// acknowledges each event the peer sends with an event of its own.
    /// </summary>
    public class ExampleSocketServer : SimpleWebSocketServer
    {
        public const String Path = "/example";

        private readonly Plugin _plugin;

        private readonly Int32 _port;

        public ExampleSocketServer(Plugin plugin, Int32 port)
            : base(Encoding.UTF8)
        {
            this._plugin = plugin;
            this._port = port;
        }

        public override Boolean Start() => this.StartServer(this._port, Path, "ExampleSocket");

        protected override String ProcessMessage(String message)
        {
            this._plugin.Log.Info($"Socket request '{message}'");
            if (message == "name")
            {
                return this._plugin.Name;
            }

            return message.StartsWith("echo ") ? message.Substring(5) : null;
        }

        protected override void ProcessEvent(String message)
        {
            this._plugin.OnPluginStatusChanged(PluginStatus.Normal, $"Socket event from the peer: '{message}'");
            this.SendEvent($"ack {message}");
        }
    }
}
