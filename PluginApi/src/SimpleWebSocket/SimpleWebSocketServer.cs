/*
 * Frames binary messages and serves them over a loopback WebSocket server.
 * SimpleWebSocketMessage.Pack wraps a payload in a 20-byte header of marker, message id, hash and
 * length, and TryUnpack checks each of those fields before handing the payload back.
 * SimpleWebSocketServer.StartServer opens the listener and registers a SimpleWebSocketBehavior for
 * each session, with this server as its callback. Received binary frames reach OnMessageReceived,
 * are unpacked, and go to the ProcessEvent or ProcessMessage overrides, chosen by message id and
 * by whether an Encoding was given. Replies and events are packed by Send and broadcast to every
 * open session, and each message can also be written to its own log file.
 */
namespace Zalbevan.SimpleWebSocket
{
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;

    using WebSocketSharp;
    using WebSocketSharp.Server;

    // https://github.com/sta/websocket-sharp

    public static class SimpleWebSocketMessage
    {
        /// <summary>
        /// Every frame starts with this value, and TryUnpack rejects any frame whose first four
        /// bytes differ.
        /// </summary>
        private const uint Marker = 0x53F8EA07;
        /// <summary>
        /// Marker (4) + message id (4) + hash (8, read back as UInt64) + payload length (4) = 20
        /// bytes; TryUnpack rejects shorter input before reading any field.
        /// </summary>
        private const Int32 HeaderSize = 20;

        /// <summary>
        /// Returns the framed bytes, or null if anything throws, which Send treats as a packing
        /// failure. BinaryWriter writes every field little-endian.
        /// </summary>
        public static Byte[] Pack(Byte[] payload, Int32 messageId)
        {
            try
            {
                var length = (payload != null ? payload.Length : 0);

                // GetBuffer returns the stream's internal array, which could be longer than the
                // data written if the stream had to grow. Sizing the capacity to header plus
                // payload avoids trailing bytes that would fail TryUnpack's length check; a 5-byte
                // payload gives a 25-byte frame.
                using (var memoryStream = new MemoryStream(HeaderSize + length))
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    binaryWriter.Write(SimpleWebSocketMessage.Marker);
                    binaryWriter.Write(messageId);

                    // The hash covers only the payload, and the receiver recomputes it with the
                    // same GetKnuthHash call to detect a payload that changed in transit.
                    var hash = (payload ?? new Byte[0]).GetKnuthHash();

                    binaryWriter.Write(hash);
                    binaryWriter.Write(length);

                    // An empty payload yields a header-only 20-byte frame.
                    if (length > 0)
                    {
                        binaryWriter.Write(payload);
                    }

                    binaryWriter.Flush();

                    memoryStream.Flush();

                    // The array is handed back without copying and stays valid after the using
                    // blocks dispose the stream and writer.
                    var buffer = memoryStream.GetBuffer();

                    return buffer;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"{nameof(SimpleWebSocketMessage)}.{nameof(SimpleWebSocketMessage.Pack)} failed!");
                return null;
            }
        }

        /// <summary>
        /// Returns true only when every check passes. On false the outputs must be ignored, because
        /// messageId and payload may already hold values read before the failing check.
        /// </summary>
        public static Boolean TryUnpack(Byte[] data, out Byte[] payload, out Int32 messageId)
        {
            payload = null;
            messageId = -1;

            try
            {
                if (data == null)
                {
                    Tracer.Error($"{nameof(SimpleWebSocketMessage)}.{nameof(SimpleWebSocketMessage.TryUnpack)} - data == null");
                    return false;
                }

                var length = data.Length;

                if (length < SimpleWebSocketMessage.HeaderSize)
                {
                    Tracer.Error($"{nameof(SimpleWebSocketMessage)}.{nameof(SimpleWebSocketMessage.TryUnpack)} - length = {length}");
                    return false;
                }

                using (var memoryStream = new MemoryStream(data))
                using (var binaryReader = new BinaryReader(memoryStream))
                {
                    var marker = binaryReader.ReadUInt32();

                    if (marker != SimpleWebSocketMessage.Marker)
                    {
                        Tracer.Error($"{nameof(SimpleWebSocketMessage)}.{nameof(SimpleWebSocketMessage.TryUnpack)} - Invalid Marker!");
                        return false;
                    }

                    messageId = binaryReader.ReadInt32();

                    var hash = binaryReader.ReadUInt64();

                    var payloadLength = binaryReader.ReadInt32();

                    // The declared length must equal exactly the bytes after the header, so a
                    // 25-byte frame must declare 5. Truncated, padded or negative lengths all fail
                    // here, before any payload is read.
                    if (payloadLength != (length - SimpleWebSocketMessage.HeaderSize))
                    {
                        Tracer.Error($"{nameof(SimpleWebSocketMessage)}.{nameof(SimpleWebSocketMessage.TryUnpack)} - Invalid Length!");
                        return false;
                    }

                    payload = binaryReader.ReadBytes(payloadLength);

                    if (payload.Length != payloadLength)
                    {
                        Tracer.Error($"{nameof(SimpleWebSocketMessage)}.{nameof(SimpleWebSocketMessage.TryUnpack)} - Invalid Payload Level!");
                        return false;
                    }

                    // Checked last, so the hash is computed only over a payload whose length is
                    // already known to be right.
                    if (hash != payload.GetKnuthHash())
                    {
                        Tracer.Error($"{nameof(SimpleWebSocketMessage)}.{nameof(SimpleWebSocketMessage.TryUnpack)} - Invalid Hash!");
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"{nameof(SimpleWebSocketMessage)}.{nameof(SimpleWebSocketMessage.TryUnpack)} failed!");
                return false;
            }
        }
    }

    /// <summary>
    /// Subclasses supply Start and override whichever handler pair matches the encoding mode: the
    /// Byte[] overloads when no Encoding is set, and the String overloads otherwise.
    /// </summary>
    public abstract class SimpleWebSocketServer : IDisposable, ISimpleWebSocketServerCallback
    {
        /// <summary>
        /// Used as the extension of log file names, so it records which constructor built the
        /// server and whether an Encoding was supplied.
        /// </summary>
        private readonly String _messageClassString = "SimpleWebSocketServer";
        /// <summary>
        /// Non-null only after StartServer was given a log directory name and traffic logging is
        /// enabled; WriteMessageToFile does nothing while it is null or empty.
        /// </summary>
        private String _logDirectory;
        /// <summary>
        /// Null selects the Byte[] handlers. Otherwise payloads are decoded to String with this
        /// encoding, and replies are encoded back with it.
        /// </summary>
        private readonly Encoding _encoding;
        private Boolean _disposed;

        public abstract Boolean Start();

        protected WebSocketServer WebSocketServer { get; private set; }

        /// <summary>
        /// Evaluates to 0 while no server is running.
        /// </summary>
        public Int32 Port => this.WebSocketServer?.Port ?? 0;

        public SimpleWebSocketServer() { }

        /// <summary>
        /// Passing null handles messages like the default constructor, but log files get a
        /// different extension.
        /// </summary>
        public SimpleWebSocketServer(Encoding encoding)
        {
            this._messageClassString = "SimpleWebSocketServerA";
            this._encoding = encoding;

            if (this._encoding != null)
            {
                this._messageClassString = "SimpleWebSocketServerW";
            }
        }

        public virtual void Stop() => this.StopServer();

        /// <summary>
        /// Returns false if a server is already running, so StopServer must run first. On any
        /// exception the server reference is cleared, so a later start can try again.
        /// </summary>
        protected Boolean StartServer(Int32 fixedPort, String rootPath, String logDirectoryName)
        {
            try
            {
                Tracer.Trace($"Starting {nameof(SimpleWebSocketServer)} on port {fixedPort}");

                if (this.WebSocketServer != null)
                {
                    Tracer.Error($"{nameof(WebSocketServer)} is already initialized, port = {this.Port}");
                    return false;
                }

                // A port of zero or less is taken from NetworkHelpers.GetFreeTcpPort(), and a
                // result of zero aborts the start.
                var port = fixedPort;

                if (port <= 0)
                {
                    port = NetworkHelpers.GetFreeTcpPort();
                }

                if (port == 0)
                {
                    Tracer.Error("The specified port is zero!");
                    return false;
                }

                Tracer.Trace($"WS-port {this.Port} using port: {port}");

                if (!String.IsNullOrEmpty(logDirectoryName))
                {
                    this._logDirectory = Path.Combine(Tracer.GetLogFileDirectory(), logDirectoryName);
                    // Logs from a previous run are deleted on every start, even when logging then
                    // turns out to be disabled.
                    IoHelpers.DeleteDirectory(this._logDirectory);

                    if (Tracer.IsWebSocketLoggingEnabled())
                    {
                        Tracer.Trace($"WS-port {this.Port} logging is enabled.");
                    }
                    else
                    {
                        // Clearing the directory turns WriteMessageToFile into a no-op for this
                        // run.
                        this._logDirectory = null;
                        Tracer.Trace($"WS-port {this.Port} logging is disabled.");
                    }
                }
                else
                {
                    Tracer.Trace($"WS-port {this.Port} has no log directory.");
                }

                // Bound to the loopback address, so only clients on the same machine can connect.
                this.WebSocketServer = new WebSocketServer(IPAddress.Loopback, port);

                WebSocketSharpExtensions.EnableTraces(this.WebSocketServer.Log);

                // websocket-sharp creates a new behavior for each session and runs this
                // initializer on it, so every session reports its events back to this server.
                this.WebSocketServer.AddWebSocketService<SimpleWebSocketBehavior>(rootPath, (a) => a.SetCallback(this));
                
                this.WebSocketServer.Start();
                
                Tracer.Trace($"WS-port {this.Port} is started.");

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error("Failed to start the server! ", ex);
                this.WebSocketServer = null;
                return false;
            }
        }

        protected void StopServer()
        {
            try
            {
                if (this.WebSocketServer != null)
                {
                    Tracer.Trace($"Stopping {nameof(SimpleWebSocketServer)} at port {this.Port}...");
                    // The reference is cleared after stopping and also in the catch, so
                    // StartServer's already-initialized check lets a new start through.
                    this.WebSocketServer.Stop();
                    this.WebSocketServer = null;
                    Tracer.Trace("File Transfer Server is stopped.");
                }
            }
            catch (Exception ex)
            {
                Tracer.Error($"{nameof(SimpleWebSocketServer)} {nameof(StopServer)} failed!", ex);
                this.WebSocketServer = null;
            }
        }

        /// <summary>
        /// These defaults return null or do nothing, and a subclass overrides the pair that matches
        /// its encoding mode.
        /// </summary>
        protected virtual Byte[] ProcessMessage(Byte[] message) => null;
        protected virtual String ProcessMessage(String message) => null;
        protected virtual void ProcessEvent(Byte[] message)
        {
        }
        protected virtual void ProcessEvent(String message) { }
        /// <summary>
        /// Events use message id 0, the same id OnMessageReceived treats as an incoming event, so
        /// clients can tell events apart from replies.
        /// </summary>
        protected void SendEvent(Byte[] message) => this.Send(message, 0);
        protected void SendEvent(String message) => this.Send(message, 0);

        /// <summary>
        /// Connection open, close and error notifications from the sessions are accepted and
        /// ignored.
        /// </summary>
        public void OnConnectionOpen()
        {
        }

        public void OnConnectionClosed()
        {
        }

        public void OnErrorReceived(String message, Exception ex)
        {
        }

        /// <summary>
        /// Called by a session for each binary frame, and frames that fail TryUnpack are dropped
        /// without a reply. Id 0 marks an event, which gets no reply. Any other id is a request
        /// whose reply is packed with that same id, so the client can match the reply to its
        /// request.
        /// </summary>
        public void OnMessageReceived(Byte[] data)
        {
            try
            {
                if (SimpleWebSocketMessage.TryUnpack(data, out var payload, out var messageId))
                {
                    // Logged as REQ before dispatch, events included.
                    this.WriteMessageToFile(payload, messageId, true);

                    if (messageId == 0)
                    {
                        if (this._encoding != null)
                        {
                            this.ProcessEvent(this._encoding.GetString(payload));
                            return;
                        }
                        this.ProcessEvent(payload);
                        return;
                    }

                    if (this._encoding == null)
                    {
                        var response = this.ProcessMessage(payload);
                        
                        // The reply is broadcast to every connected session, not only the one that
                        // sent the request.
                        this.Send(response, messageId);
                        
                        return;
                    }

                    {
                        var message = (this._encoding.GetString(payload));

                        var response = this.ProcessMessage(message);

                        this.Send(response, messageId);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by subclass handlers are caught here, so a failing message is
                // only traced.
                Tracer.Error(ex, $"{nameof(SimpleWebSocketServer)} {nameof(this.OnMessageReceived)} failed! Port = {this.Port}, listening port = {this.Port}.");
                return;
            }
        }

        /// <summary>
        /// Falls back to UTF-8 when no Encoding is set, so SendEvent(String) still works on a
        /// server in Byte[] mode.
        /// </summary>
        private void Send(String fileTransferData, Int32 packedMessageId) => this.Send((this._encoding ?? Encoding.UTF8).GetBytes(fileTransferData), packedMessageId);

        /// <summary>
        /// Packs the data once and sends that same frame to every session of every registered
        /// service. When no server is running, nothing is sent and only the log file is written.
        /// </summary>
        private void Send(Byte[] fileTransferData, Int32 packedMessageId)
        {
            try
            {
                var packedData = SimpleWebSocketMessage.Pack(fileTransferData, packedMessageId);
                if (packedData == null)
                {
                    Tracer.Error($"{nameof(SimpleWebSocketServer)}.{nameof(SimpleWebSocketServer.Send)} port = {this.Port}, packing failed, messageId = {packedMessageId}");
                    return;
                }

                // Logged as RESP before sending, so events and replies are written even when no
                // client is connected.
                this.WriteMessageToFile(fileTransferData, packedMessageId, false);

                var serviceCount = this.WebSocketServer?.WebSocketServices?.Count ?? 0;
                if (serviceCount <= 0)
                {
                    return;
                }

                foreach (var webSocketServiceHost in this.WebSocketServer.WebSocketServices.Hosts)
                {
                    foreach (var webSocketSession in webSocketServiceHost.Sessions.Sessions)
                    {
                        webSocketSession.Context.WebSocket.Send(packedData);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"{nameof(SimpleWebSocketServer)}.{nameof(SimpleWebSocketServer.Send)} port = {this.Port} failed!");
                return;
            }
        }

        /// <summary>
        /// File names are timestamp, message id and REQ or RESP, with _messageClassString as the
        /// extension. For example, a received request with id 7 on a server built with a non-null
        /// Encoding becomes time_7_REQ.SimpleWebSocketServerW.
        /// </summary>
        private void WriteMessageToFile(Byte[] data, Int32 messageId, Boolean isReceived)
        {
            if (String.IsNullOrEmpty(this._logDirectory))
            {
                return;
            }

            var tag = isReceived ? "REQ" : "RESP";
            
            try
            {
                var path = Path.Combine(this._logDirectory, $"{Tracer.GetDateTime()}_{messageId}_{tag}.{this._messageClassString}");

                // Recreated before each write, since StartServer deletes the directory. Failures
                // are traced and swallowed, so logging never interrupts message handling.
                IoHelpers.EnsureDirectoryExists(this._logDirectory);
                
                File.WriteAllBytes(path, data);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"{nameof(SimpleWebSocketServer)} port {this.Port} data write to trace error = {messageId}, {tag}.");
            }
        }

        /// <summary>
        /// Stops the server only when disposing explicitly and a server is running. It calls the
        /// virtual Stop, so a subclass override still runs, and later calls do nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this._disposed)
            {
                if (disposing && this.WebSocketServer != null)
                {
                    this.Stop();
                }

                this._disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
