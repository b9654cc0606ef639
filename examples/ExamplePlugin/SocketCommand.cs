namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// Starts and stops the plugin's web-socket server: a press starts it (on the port given as
    /// the parameter, else on a free one) and the next press stops it.
    /// </summary>
    public class SocketCommand : PluginDynamicCommand
    {
        private ExampleSocketServer _server;

        public SocketCommand()
            : base("Socket", "Starts and stops the web-socket server", "Example")
        {
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override Boolean OnUnload()
        {
            this._server?.Dispose();
            return true;
        }

        protected override void RunCommand(String actionParameter)
        {
            if (this._server != null)
            {
                this._server.Dispose();
                this._server = null;
                this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, "Socket server stopped");
                return;
            }

            var server = new ExampleSocketServer(this.Plugin, Int32.TryParse(actionParameter, out var port) ? port : 0);
            if (!server.Start())
            {
                this.Plugin.OnPluginStatusChanged(PluginStatus.Warning, "Socket server did not start");
                return;
            }

            this._server = server;
            this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, $"Socket server on ws://127.0.0.1:{server.Port}{ExampleSocketServer.Path}");
        }
    }
}
