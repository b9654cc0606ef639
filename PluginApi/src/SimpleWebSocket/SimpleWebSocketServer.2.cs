/*
 * Runs a loopback-only WebSocket server that exchanges framed binary messages with local clients.
 * The websocket-sharp library creates a JitterbugConnectionBehavior per session, and each is wired
 * to the owning server, so binary frames arrive in OnMessageReceived. There they are unpacked with
 * SimpleWebSocketMessage and routed to ProcessEvent for message ID 0, or to ProcessMessage, whose
 * result is packed with the same ID and broadcast. The Encoding given at construction decides
 * whether subclasses see strings or raw bytes. StartServer must succeed before anything can be
 * sent, and payloads in both directions can be copied to per-message files.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

using Zalbevan;

using WebSocketSharp;
using WebSocketSharp.Server;

/// <summary>
/// This is the per-session handler: only binary frames are passed on, while text frames and pings
/// are traced and dropped.
/// </summary>
class JitterbugConnectionBehavior : WebSocketBehavior
{
    private ILogEventClient _callback = null;

    /// <summary>
    /// Set by the initializer in StartServer, so every session reports to the server that created
    /// it; while it is unset, the null-conditional calls below do nothing.
    /// </summary>
    public void SetCallback(ILogEventClient callback)
        => _callback = callback;

    protected override void OnOpen()
    {
        Tracer.Trace("SimpleWebSocketServer::OnOpen() message was received.");
        _callback?.OnConnectionOpen();
    }

    protected override void OnClose(CloseEventArgs e)
    {
        Tracer.Trace($"SimpleWebSocketServer::OnClose() " +
            $"Reason={e.Reason}, " +
            $"Code={e.Code}, " +
            $"WasClean={e.WasClean}");

        _callback?.OnConnectionClosed();
    }

    protected override void OnError(WebSocketSharp.ErrorEventArgs e)
    {
        Tracer.Trace($"SimpleWebSocketServer::OnError() " +
            $"Message={e.Message}, " +
            $"Exception=[{e.Exception?.GetType()?.Name ?? ""}] {e.Exception?.Message ?? ""}");

        _callback?.OnErrorReceived(e.Message, e.Exception);
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        if (e.IsText)
        {
            Tracer.Trace($"SimpleWebSocketServer::OnMessage() " +
                $"Text Message={e.Data.GetExtract(100)}");
        }
        else if (e.IsBinary)
        {
            Tracer.Trace($"SimpleWebSocketServer::OnMessage() " +
                $"Binary Message, {e.RawData.Length} bytes");

            _callback?.OnMessageReceived(e.RawData);
        }
        else if (e.IsPing)
        {
            Tracer.Trace($"SimpleWebSocketServer::OnMessage() Ping");
        }
        else
        {
            Tracer.Trace($"SimpleWebSocketServer::OnMessage() Unknown opcode from message");
        }
    }

}

namespace Zalbevan.SimpleWebSocket
{
    public abstract class SimpleWebSocketServer
        : IDisposable
        , ILogEventClient
    {
        /// <summary>
        /// Message ID 0 marks one-way events in both directions; any other ID is a request whose
        /// reply goes back with the same ID.
        /// </summary>
        private const Int32 EventMessageId = 0;

        private String _logFileDirectory;
        private readonly Encoding _encoding;
        private readonly String _logSalt = nameof(SimpleWebSocketServer);

        protected WebSocketServer WebSocketServer { get; private set; }
        /// <summary>
        /// Returns 0 while no server is running.
        /// </summary>
        public Int32 Port => this.WebSocketServer?.Port ?? 0;

        private Boolean _isDisposed;

        public abstract Boolean Start();

        public SimpleWebSocketServer() { }

        public SimpleWebSocketServer(Encoding encoding)
        {
            // _logSalt ends each log file name. nameof yields the literal name, so the suffix is
            // "SimpleWebSocketServer" with the parameterless constructor, and with this one
            // "encoding" for a null encoding or "_encoding" otherwise.
            _logSalt = nameof(encoding);

            _encoding = encoding;

            if (_encoding != null)
            {
                _logSalt = nameof(_encoding);
            }
        }

        public virtual void Stop() => this.StopServer();

        protected Boolean StartServer(Int32 fixedPort, String rootPath, String logDirectoryName)
        {
            try
            {
                Tracer.Trace($"SimpleWebSocketServer::StartServer() Trying fixedPort {fixedPort}");

                // A second start is refused while a server exists; StopServer clears the reference
                // so a later start can succeed.
                if (this.WebSocketServer != null)
                {
                    Tracer.Error($"SimpleWebSocketServer::StartServer() Server already listening on {this.Port}");
                    return false;
                }

                var effectivePort = fixedPort;

                // Zero or negative requests any free port, and the check below treats a result of
                // 0 as no port found.
                if (effectivePort <= 0)
                {
                    effectivePort = NetworkHelpers.GetFreeTcpPort();
                }

                if (effectivePort == 0)
                {
                    Tracer.Error("SimpleWebSocketServer::StartServer() No free ports.");

                    return false;
                }

                Tracer.Trace($"SimpleWebSocketServer::StartServer() WebSocket[{this.Port}] Using port {effectivePort}");

                if (String.IsNullOrEmpty(logDirectoryName))
                {
                    Tracer.Trace(
                        $"SimpleWebSocketServer::StartServer() " +
                        $"WebSocket[{this.Port}] " +
                        $"no log directory name specified");
                }
                else
                {
                    // Log files from a previous run are deleted on every start; when WebSocket
                    // logging is disabled the path is cleared, which makes WriteMessageToFile a
                    // no-op.
                    _logFileDirectory = Path.Combine(Tracer.GetLogFileDirectory(), logDirectoryName);

                    IoHelpers.DeleteDirectory(_logFileDirectory);

                    if (Tracer.IsWebSocketLoggingEnabled())
                    {
                        Tracer.Trace($"SimpleWebSocketServer::StartServer() WebSocket[{this.Port}] Writing messages to log files");
                    }
                    else
                    {
                        _logFileDirectory = null;

                        Tracer.Trace($"SimpleWebSocketServer::StartServer() WebSocket[{this.Port}] logging is disabled");
                    }
                }

                // Binding to loopback means only local processes can connect.
                this.WebSocketServer = new WebSocketServer(IPAddress.Loopback, effectivePort);
                this.WebSocketServer.Log.EnableTraces();
                // The initializer runs for each new session and hands it this server as its
                // callback.
                this.WebSocketServer.AddWebSocketService<JitterbugConnectionBehavior>(rootPath, (JitterbugConnectionBehavior a) => { a.SetCallback(this); });
                this.WebSocketServer.Start();

                Tracer.Trace("SimpleWebSocketServer::StartServer() " + $"WebSocket[{this.Port}] server is running");

                return true;
            }
            catch (System.Exception ex)
            {
                Tracer.Error("SimpleWebSocketServer::StartServer() web socket server setup failed.", ex);

                // Dropping the reference lets a later call try again.
                this.WebSocketServer = null;
            }

            return false;
        }

        protected void StopServer()
        {
            try
            {
                if (this.WebSocketServer != null)
                {
                    Tracer.Trace($"SimpleWebSocketServer::StopServer() Stopping WebSocket[{this.Port}] server");

                    this.WebSocketServer.Stop();
                    this.WebSocketServer = null;

                    Tracer.Trace("SimpleWebSocketServer::StopServer() server is stopped");
                }
            }
            catch (System.Exception ex)
            {
                Tracer.Error("SimpleWebSocketServer::StopServer() web socket server stop failed.", ex);

                // The reference is cleared even when Stop throws, so the server can be started
                // again.
                this.WebSocketServer = null;
            }
        }

        /// <summary>
        /// These are default handlers. A subclass overrides the byte or string pair that matches
        /// whether it passed an Encoding. A null byte response is framed as an empty payload and
        /// still sent with the request's ID.
        /// </summary>
        protected virtual Byte[] ProcessMessage(Byte[] message) => null;

        protected virtual String ProcessMessage(String message) => null;

        protected virtual void ProcessEvent(byte[] message) { }


        protected virtual void ProcessEvent(string message){ }

        protected void SendEvent(byte[] message)
            => this.Send(message, EventMessageId);

        protected void SendEvent(string message)
            => this.Send(message, EventMessageId);

        /// <summary>
        /// Connection lifecycle and error callbacks from sessions are accepted but ignored here.
        /// </summary>
        public void OnConnectionOpen()
        {
        }

        public void OnConnectionClosed()
        {
        }

        public void OnErrorReceived(String message, System.Exception ex)
        {
        }

        /// <summary>
        /// Frames that fail TryUnpack are dropped without a reply; TryUnpack itself logs the
        /// reason.
        /// </summary>
        public void OnMessageReceived(Byte[] data)
        {
            try
            {
                if (SimpleWebSocketMessage.TryUnpack(data, out var payload, out var messageId))
                {
                    // The payload is logged before dispatch, so a handler exception still leaves a
                    // record of the input.
                    this.WriteMessageToFile(payload, messageId, true);

                    if (messageId == EventMessageId)
                    {
                        if (_encoding != null)
                        {
                            this.ProcessEvent(_encoding.GetString(payload));
                        }
                        else
                        {
                            this.ProcessEvent(payload);
                        }
                    }
                    else
                    {
                        if (_encoding != null)
                        {
                            // The reply reuses the incoming message ID so the client can match it
                            // to its request.
                            var response = this.ProcessMessage(_encoding.GetString(payload));

                            this.Send(response, messageId);
                        }
                        else
                        {
                            var response = this.ProcessMessage(payload);

                            this.Send(response, messageId);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex, $"SimpleWebSocketServer::OnMessageReceived() WebSocket[{this.Port}] message unpack failed. Port {this.Port}.");
            }
        }

        /// <summary>
        /// Strings are encoded with the constructor's Encoding, or with UTF-8 when none was given.
        /// </summary>
        private void Send(String s, Int32 messageId) 
            => Send((_encoding ?? Encoding.UTF8).GetBytes(s), messageId);

        private void Send(Byte[] buffer, Int32 messageId)
        {
            try
            {
                var packed = SimpleWebSocketMessage.Pack(buffer, messageId);
                if (packed == null)
                {
                    Tracer.Error($"SimpleWebSocketServer::Send() WebSocket[{this.Port}] pack failed, message ID {messageId}");

                    return;
                }

                // The file copy is written before checking for listeners, so messages are logged
                // even when no client is connected.
                this.WriteMessageToFile(buffer, messageId, false);

                // Returns early when there is no server, since a null WebSocketServer also yields
                // a count of 0.
                switch (this.WebSocketServer?.WebSocketServices?.Count ?? 0)
                {
                    case 0: return; // Noone listening
                }

                // Every session of every service host receives the same frame, so a reply reaches
                // all connected clients, not just the one that asked.
                foreach (var host in this.WebSocketServer.WebSocketServices.Hosts)
                {
                    foreach (WebSocketSharp.Server.IWebSocketSession session in host.Sessions.Sessions)
                    {
                        session.Context.WebSocket.Send(packed);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex, $"SimpleWebSocketServer::Send() WebSocket[{this.Port}] send failed.");
            }
        }

        private void WriteMessageToFile(Byte[] buffer, Int32 messageId, Boolean isReceive)
        {
            if (String.IsNullOrEmpty(_logFileDirectory))
            {
                return;
            }

            var direction = isReceive ? "Recv" : "Send";

            try
            {
                // The name combines timestamp, message ID, direction and _logSalt, so each file
                // holds one unpacked payload.
                var fileName =
                    Path.Combine(
                        _logFileDirectory,
                        $"{Tracer.GetDateTime()}-{messageId}-{direction}-{_logSalt}");

                IoHelpers.EnsureDirectoryExists(_logFileDirectory);

                File.WriteAllBytes(fileName, buffer);
            }
            catch (System.Exception ex)
            {
                // Failures are logged and swallowed, so file logging never interrupts message
                // delivery.
                Tracer.Error(
                    ex,
                    $"SimpleWebSocketServer::WriteMessageToFile() " +
                    $"WebSocket[{this.Port}] " +
                    $"failed to write messageId {messageId}, " +
                    $"isSend {direction}");
            }
        }

        /// <summary>
        /// Stop is virtual, so disposing runs any subclass shutdown. _isDisposed makes repeated
        /// calls no-ops, and nothing is stopped when disposing is false.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (this.WebSocketServer != null)
                    {
                        this.Stop();
                    }
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
