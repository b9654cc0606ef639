/*
 * Wraps a websocket-sharp WebSocket in a client that matches replies to requests by a numeric
 * message id. SendAndReceive takes a new id, registers a wait handle under it, sends the packed
 * frame and blocks. OnWebSocketMessage unpacks incoming binary frames: a reply stores its data in
 * _responses and sets that handle, and a frame with id 0 is raised as a pushed event. A shared
 * manual-reset handle is set by Disconnect to release every blocked caller, and Connect resets it.
 * A close from the server raises ConnectionClosed and disposes the client.
 */
namespace Zalbevan.SimpleWebSocket
{
    #region Private

    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    using WebSocketSharp;

    #endregion

    // https://github.com/sta/websocket-sharp

    public class SimpleWebSocketClient : IDisposable
    {
        #region Private Fields

        private WebSocket _ws;
        private String _url;

        /// <summary>
        /// Milliseconds SendAndReceive waits for a reply or cancellation before giving up.
        /// </summary>
        private Int32 _messageTimeout = 2000;
        /// <summary>
        /// Incremented with Interlocked before use, so the first request gets id 1 and id 0 stays
        /// free for sends that expect no reply and for pushed events.
        /// </summary>
        private Int32 _nextMessageId = 0;

        /// <summary>
        /// Reply payloads keyed by message id: the receive handler adds them, and the waiting
        /// caller removes its own.
        /// </summary>
        private readonly ConcurrentDictionary<Int32, Byte[]> _responses;
        /// <summary>
        /// An id is present here only while its caller still waits. The receive handler removes it
        /// on a reply, and SendAndReceive removes it when it returns.
        /// </summary>
        private readonly ConcurrentDictionary<Int32, EventWaitHandle> _waitHandles;
        /// <summary>
        /// Manual-reset, so one Set from Disconnect releases every pending WaitAny at once and
        /// stays signalled until Connect resets it.
        /// </summary>
        private readonly EventWaitHandle _cancelTokenWaitHandle;
        private Boolean _disposed;

        #endregion

        #region Public Events

        public event EventHandler<EventReceivedEventArgs> EventReceived;
        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;
        public event EventHandler<ConnectionClosedEventArgs> ConnectionClosed;

        #endregion

        public Int32 MessageTimeout
        {
            get => this._messageTimeout;
            set => this._messageTimeout = value;
        }

        public Boolean IsConnected()
        {
            // With no socket the null-conditional yields null, which is not equal to Open, so the
            // result is false.
            return this._ws?.ReadyState == WebSocketState.Open;
        }

        public SimpleWebSocketClient()
        {
            this._responses = new ConcurrentDictionary<Int32, Byte[]>();
            this._waitHandles = new ConcurrentDictionary<Int32, EventWaitHandle>();
            this._cancelTokenWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        }

        public Boolean Connect(String url)
        {
            Tracer.Trace($"SimpleWebSocket: Connecting to the Web Socket server '{url}'...");
            // Any existing socket blocks a new connection, even one that is no longer open, until
            // Disconnect clears it.
            if (this._ws != null)
            {
                Tracer.Error($"Already connected");
                return false;
            }

            try
            {
                this._ws = new WebSocket(url);
                this._ws.Log.EnableTraces();
                this._ws.Connect();
                if (!this._ws.IsConnected())
                {
                    Tracer.Error($"Failed to connect to the Web Socket server '{url}', state '{this._ws.ReadyState}'");
                }
                else
                {
                    Tracer.Trace($"Connected to the Web Socket server");

                    // A message that reaches the server while it still opens the session is queued
                    // and handed on through Delegate.BeginInvoke, which .NET does not support, so
                    // the session drops; the answer to a ping comes once the server reads the
                    // session, before the first message is sent.
                    this._ws.Ping();

                    // Handlers are attached only once the connection is open; the failure path
                    // below never subscribes them.
                    this._ws.OnMessage += this.OnWebSocketMessage;
                    this._ws.OnError += this.OnWebSocketError;
                    this._ws.OnClose += this.OnWebSocketClose;
                    this._url = url;
                    // Clears a cancellation left signalled by an earlier Disconnect; otherwise
                    // every later SendAndReceive would return at once as cancelled.
                    this._cancelTokenWaitHandle.Reset();
                    Tracer.Trace($"Subscribed event handlers");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Failed to connect to the Web Socket server '{url}'");
            }

            // Reached on a failed connect or an exception; closing and clearing _ws lets Connect
            // be tried again.
            Helpers.TryExecuteAction(() => this._ws?.Close());
            this._ws = null;
            return false;
        }

        public void Disconnect()
        {
            Tracer.Trace("SimpleWebSocket: Disconnecting from the server '" + this._url + "'...");
            try
            {
                // Signalled first so callers blocked in SendAndReceive return false (index 0)
                // instead of waiting out the timeout.
                _ = this._cancelTokenWaitHandle.Set();
                if (this._ws != null)
                {
                    // Handlers are detached before Close, so a local disconnect raises no
                    // ConnectionClosed and does not re-enter Dispose through OnWebSocketClose.
                    this._ws.OnMessage -= this.OnWebSocketMessage;
                    this._ws.OnError -= this.OnWebSocketError;
                    this._ws.OnClose -= this.OnWebSocketClose;
                    this._ws.Close(CloseStatusCode.Normal);
                }

                Tracer.Trace($"Disconnected");
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Can't disconnect from the server '" + this._url + "'");
            }
            finally
            {
                // Cleared in finally so the client can connect again even when Close throws.
                this._ws = null;
                this._url = null;
            }
        }

        public Boolean Send(String text)
        {
            // Encodes as UTF-8; the Encoding overload below lets the caller choose.
            return this.Send(text, System.Text.Encoding.UTF8);
        }

        public Boolean Send(String text, System.Text.Encoding encoding)
        {
            try
            {
                _ = encoding.CheckNullArgument(nameof(encoding));
                Tracer.Trace("SimpleWebSocket Sending simple text to the Web Socket server: '" + text + "'...");
                var buffer = encoding.GetBytes(text);
                return this.Send(buffer);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Can't send text to the Web Socket server '" + this._url + "'");
            }

            return false;
        }

        public Boolean Send(Byte[] request)
        {
            try
            {
                // Sends with message id 0, the id the receive side treats as a pushed event, so no
                // reply is awaited.
                if (!this.Send(request, 0))
                {
                    Tracer.Trace("SimpleWebSocket Cannot send data");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Can't send data to the Web Socket server '" + this._url + "'");
            }

            return false;
        }

        public Boolean SendAndReceiveOk(String request)
        {
	        // False both when no reply arrives and when the reply is anything other than Ok
	        // compared without case.
	        return this.SendAndReceive(request, out var response)
                ? response.EqualsNoCase("Ok")
                : false;
        }

        public Boolean SendAndReceive(String request, out String response)
        {
            return this.SendAndReceive(request, out response, System.Text.Encoding.UTF8);
        }

        public Boolean SendAndReceive(String request, out String response, System.Text.Encoding encoding)
        {
            try
            {
                _ = encoding.CheckNullArgument(nameof(encoding));
                var requestData = encoding.GetBytes(request);
                if (this.SendAndReceive(requestData, out var responseData))
                {
                    // The reply is decoded with the same encoding as the request.
                    response = encoding.GetString(responseData);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Can't send/receive data to/from the Web Socket server '" + this._url + "'");
            }

            response = null;
            return false;
        }

        public Boolean SendAndReceive(Byte[] request, out Byte[] response)
        {
            response = null;
            // Concurrent callers each get a distinct id; for example two first calls get 1 and 2,
            // and each waits only on its own handle.
            var id = Interlocked.Increment(ref this._nextMessageId);
            try
            {
                using (var waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset))
                {
                    // Registered before sending so that a reply arriving at once finds the handle;
                    // without it the reply would be logged as unknown and the caller would time
                    // out.
                    this._waitHandles.TryAdd(id, waitHandle);
                    if (!this.Send(request, id))
                    {
                        return false;
                    }

                    // Index 0 is the cancel handle and index 1 the reply handle. WaitAny reports
                    // the lowest signalled index, so cancellation wins when both are set.
                    var index = WaitHandle.WaitAny(new WaitHandle[] { this._cancelTokenWaitHandle, waitHandle }, this.MessageTimeout);

                    if (index == 0)
                    {
                        Tracer.Trace($"WebSocketServer Receive cancelled, messageId: {id}");
                        return false;
                    }

                    if (index == WaitHandle.WaitTimeout)
                    {
                        Tracer.Warning($"WebSocketServer Receive timeout, messageId: {id}");
                        return false;
                    }

                    // The receive handler stores the data before setting the handle, so after
                    // index 1 the entry is normally present.
                    if (!this._responses.TryRemove(id, out response))
                    {
                        Tracer.Warning($"WebSocketServer No response for request {id}");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Can't send/receive data to/from a WebSocket server '" + this._url + "'");
            }
            finally
            {
                // Also runs on timeout, cancellation or send failure, so a late reply finds no
                // handle, is logged as unknown and is not stored.
                this._waitHandles.TryRemove(id, out _);
            }

            return false;
        }

        #region Protected Methods

        /// <summary>
        /// Hook for subclasses, called for each id-0 frame before EventReceived subscribers are
        /// invoked; the base does nothing.
        /// </summary>
        protected virtual void OnEventReceived(Byte[] data)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false without sending when the socket is not open or Pack yields null.
        /// </summary>
        private Boolean Send(Byte[] data, Int32 messageId)
        {
            if (this._ws.IsConnected())
            {
                var message = SimpleWebSocketMessage.Pack(data, messageId);
                if (message == null)
                {
                    return false;
                }

                this._ws.Send(message);
                return true;
            }

            return false;
        }

        private void OnWebSocketMessage(Object sender, MessageEventArgs e)
        {
            // Text frames are ignored, and binary frames that TryUnpack rejects are dropped
            // without a log entry.
            if (e.IsBinary)
            {
                try
                {
                    if (SimpleWebSocketMessage.TryUnpack(e.RawData, out var data, out var messageId))
                    {
                        if (messageId == 0)
                        {
                            this.OnEventReceived(data);
                            var eventHandler = this.EventReceived;
                            eventHandler?.Invoke(this, new EventReceivedEventArgs(data));
                        }
                        else
                        {
                            // TryRemove lets only the first reply for an id through; a duplicate
                            // or unrequested id is logged.
                            if (this._waitHandles.TryRemove(messageId, out var waitHandle))
                            {
                                // Stored before the handle is set so the woken caller can take the
                                // data straight away.
                                _ = this._responses.TryAdd(messageId, data);
                                _ = waitHandle.Set();
                            }
                            else
                            {
                                Tracer.Error($"SimpleWebSocket Unknown message '{messageId}', url '{this._url}'");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, "Can't handle message from the Web Socket server '" + this._url + "'");
                }
            }
        }

        private void OnWebSocketError(Object sender, ErrorEventArgs e)
        {
	        Tracer.Warning($"SimpleWebSocket Error: message: '{e.Message}', type: '{e.Exception?.GetType().Name}', exception: '{e.Exception?.Message}'");
            var errorOccurredEventHandler = this.ErrorOccurred;
            errorOccurredEventHandler?.Invoke(this, new ErrorOccurredEventArgs(e.Message, e.Exception));
        }

        private void OnWebSocketClose(Object sender, CloseEventArgs e)
        {
	        Tracer.Trace($"SimpleWebSocket Closed: code: '{e.Code}', wasClean: {e.WasClean}, reason: '{e.Reason}'");
            var closeWebSocketEventHandler = this.ConnectionClosed;
            closeWebSocketEventHandler?.Invoke(this, new ConnectionClosedEventArgs(e.Code, e.Reason, e.WasClean));
            // Dispose calls Disconnect while the socket is still set, which signals the cancel
            // handle so pending requests return before it is disposed.
            this.Dispose();
        }

        #endregion

        #region Disposer

        protected virtual void Dispose(Boolean disposing)
        {
            // The flag makes repeated calls, such as one from OnWebSocketClose and a later one
            // from the owner, do nothing.
            if (!this._disposed)
            {
                // With disposing false only the flag is set; the socket and cancel handle are left
                // alone.
                if (disposing)
                {
                    if (this._ws != null)
                    {
                        this.Disconnect();
                    }

                    this._cancelTokenWaitHandle.Dispose();
                }

                this._disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
