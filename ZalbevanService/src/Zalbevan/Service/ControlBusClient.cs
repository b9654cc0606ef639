namespace Zalbevan.Service
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;

    using Newtonsoft.Json.Linq;

    using Zalbevan.SimpleWebSocket;

    /// <summary>
    /// Client of the service's control bus. It finds the bus's web socket port through the service's named
    /// pipe, sends requests as JSON messages (a name and its parameters) and reads the JSON replies, and keeps
    /// every event the service sends from Connect on until a waiter takes it.
    /// </summary>
    public class ControlBusClient : IDisposable
    {
        public const String WebSocketPath = "/controlbus";

        public const String IsPluginInstalledMessageName = "IsPluginInstalled";

        public const String InstallPluginFromFileMessageName = "InstallPluginFromFile";

        public const String UninstallPluginFromNameMessageName = "UninstallPluginFromName";

        public const String PluginInstallationFinishedMessageName = "PluginInstallationFinished";

        /// <summary>
        /// The event parameter that WaitForServiceEvent matches its key against, e.g. "install" or "uninstall".
        /// </summary>
        public const String EventKeyParameterName = "action";

        private readonly SimpleWebSocketClient _webSocketClient = new SimpleWebSocketClient();

        private readonly List<WebExtensionMessage> _events = new List<WebExtensionMessage>();

        /// <summary>
        /// False when no service answers on the named pipe, it gives no port, or the bus doesn't accept the
        /// connection.
        /// </summary>
        public Boolean Connect()
        {
            var port = ZalbevanServiceNamedPipe.GetWebSocketPort();
            if (port <= 0)
            {
                Tracer.Warning($"ControlBusClient: No service web socket port ({port}).");
                return false;
            }

            // Subscribed before connecting, so an event sent right after the connection is kept too.
            this._webSocketClient.EventReceived += this.OnEventReceived;
            if (this._webSocketClient.Connect($"ws://127.0.0.1:{port}{ControlBusClient.WebSocketPath}"))
            {
                return true;
            }

            this._webSocketClient.EventReceived -= this.OnEventReceived;
            return false;
        }

        /// <summary>
        /// Returns whether the service answered the query; <paramref name="installed"/> is its answer.
        /// </summary>
        public Boolean IsPluginInstalled(String pluginName, out Boolean installed)
        {
            var ok = this.SendRequest(ControlBusClient.IsPluginInstalledMessageName, "pluginName", pluginName, out var reply);
            installed = ok && reply.Value<Boolean>("installed");
            return ok;
        }

        /// <summary>
        /// True when the service accepted the request; the result comes later as the "install" event.
        /// </summary>
        public Boolean InstallPluginFromFile(String packageFilePath) => this.SendRequest(ControlBusClient.InstallPluginFromFileMessageName, "path", packageFilePath, out _);

        /// <summary>
        /// True when the service accepted the request; the result comes later as the "uninstall" event.
        /// </summary>
        public Boolean UninstallPluginFromName(String pluginName) => this.SendRequest(ControlBusClient.UninstallPluginFromNameMessageName, "pluginName", pluginName, out _);

        /// <summary>
        /// Takes the first kept or incoming event whose key parameter equals <paramref name="eventKey"/> (ignoring
        /// case) and maps its parameters onto the properties of <typeparamref name="T"/>. False on timeout or
        /// when the parameters don't fit <typeparamref name="T"/>.
        /// </summary>
        public Boolean WaitForServiceEvent<T>(String eventKey, Int32 timeoutMs, out T args)
        {
            var deadline = Environment.TickCount64 + timeoutMs;
            lock (this._events)
            {
                while (true)
                {
                    var message = this._events.Find(m => m.Parameters.TryGetValue(ControlBusClient.EventKeyParameterName, out var key) && key.EqualsNoCase(eventKey));
                    if (message != null)
                    {
                        this._events.Remove(message);
                        return JsonHelpers.TryDeserializeObject(JsonHelpers.SerializeObject(message.Parameters), out args);
                    }

                    var remainingMs = deadline - Environment.TickCount64;
                    if (remainingMs <= 0)
                    {
                        Tracer.Warning($"ControlBusClient: No '{eventKey}' event in {timeoutMs} ms.");
                        args = default;
                        return false;
                    }

                    Monitor.Wait(this._events, (Int32)remainingMs);
                }
            }
        }

        /// <summary>
        /// Sends the message <paramref name="name"/> with one parameter and reads the JSON reply; true when the
        /// reply says "ok": true.
        /// </summary>
        private Boolean SendRequest(String name, String parameterName, String parameterValue, out JObject reply)
        {
            var message = new WebExtensionMessage(name);
            message.Parameters[parameterName] = parameterValue;
            if (this._webSocketClient.SendAndReceive(JsonHelpers.SerializeObject(message), out var response) &&
                JsonHelpers.TryDeserializeObject(response, out reply) &&
                reply != null)
            {
                return reply.Value<Boolean>("ok");
            }

            Tracer.Warning($"ControlBusClient: No valid reply to '{name}': '{response}'.");
            reply = null;
            return false;
        }

        private void OnEventReceived(Object sender, EventReceivedEventArgs e)
        {
            var text = Encoding.UTF8.GetString(e.Data);
            if (JsonHelpers.TryDeserializeObject<WebExtensionMessage>(text, out var message) == false || message == null)
            {
                Tracer.Warning($"ControlBusClient: Event dropped, not a message: '{text}'.");
                return;
            }

            lock (this._events)
            {
                this._events.Add(message);
                Monitor.PulseAll(this._events);
            }
        }

        public void Dispose()
        {
            this._webSocketClient.EventReceived -= this.OnEventReceived;
            this._webSocketClient.Dispose();
        }
    }
}
