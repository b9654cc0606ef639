/*
 * Sends and receives binary messages over one WebSocket connection, wrapping each payload with a
 * numeric id through SimpleWebSocketMessage. Id 0 marks a one-way message or an unsolicited event.
 * SendAndReceive takes a fresh id, registers a wait handle under it, sends, then blocks until the
 * receive handler stores the reply and signals that handle, the timeout passes, or the shared
 * abort handle fires. Disconnect sets that abort handle so every blocked caller returns at once.
 * Connect must succeed before any send, and a close from the remote side disposes the client.
 */
namespace Zalbevan.SimpleWebSocket
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Threading;

    using Zalbevan;

    using WebSocketSharp;

    public class SimpleWebSocketClient : IDisposable
    {
        public event EventHandler<EventReceivedEventArgs> EventReceived;

        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

        public event EventHandler<ConnectionClosedEventArgs> ConnectionClosed;

        /// <summary>
        /// Milliseconds each SendAndReceive waits for its reply; the default 1000 is one second.
        /// </summary>
        public Int32 MessageTimeout { get; set; } = 1000;

        /// <summary>
        /// A client with no socket counts as closed.
        /// </summary>
        public Boolean IsConnected() => WebSocketState.Open == (this.webSocket?.ReadyState ?? WebSocketState.Closed);

        public SimpleWebSocketClient()
        {
            this.waitingRequests = new ConcurrentDictionary<Int32, Byte[]>();
            this.evWaitingThreads = new ConcurrentDictionary<Int32, EventWaitHandle>();
            // Manual reset, so one Set wakes every waiting caller and stays signalled until the
            // next successful Connect resets it.
            this.evAbort = new EventWaitHandle(false, EventResetMode.ManualReset);
        }

        public Boolean Connect(String url)
        {
            Tracer.Trace("SimpleWebSocketClient: Connecting to "+url+" ...");
            // One connection per instance: Disconnect must clear the socket before Connect is
            // called again.
            if (this.webSocket != null)
            {
                Tracer.Error("SimpleWebSocketClient: Invalid state (already connected)");
                return false;
            }

            try
            {
                this.webSocket = new WebSocket(url);
                this.webSocket.Log.EnableTraces();

                this.webSocket.Connect();

                if (this.webSocket.IsConnected())
                {
                    Tracer.Trace("SimpleWebSocketClient: Connected");

                    // Handlers are attached only once the connection is open, so a failed attempt
                    // leaves none behind.
                    this.webSocket.OnMessage += this.OnWebSocketMessage;
                    this.webSocket.OnError += this.OnWebSocketError;
                    this.webSocket.OnClose += this.OnWebSocketClose;

                    this.webSocketWsdl = url;

                    // Clears the abort left by an earlier Disconnect; otherwise every
                    // SendAndReceive would return false at once through case 0.
                    this.evAbort.Reset();

                    Tracer.Trace("SimpleWebSocketClient: Listening for messages");

                    return true;
                }

                Tracer.Error($"SimpleWebSocketClient: Failed connecting to {url} ({this.webSocket.ReadyState})");
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "SimpleWebSocketClient: Failed connecting to "+url);
            }

            // Both failure paths end here: the half-made socket is closed and the field is
            // cleared, so a later Connect can retry.
            Helpers.TryExecuteAction(() => this.webSocket?.Close());

            this.webSocket = null;
            return false;
        }

        public void Disconnect()
        {
            Tracer.Trace("SimpleWebSocketClient: Disconnecting from "+this.webSocketWsdl+" ...");

            try
            {
                // Abort is raised first, so blocked SendAndReceive calls return false before the
                // socket goes away.
                this.evAbort.Set();
                if (this.webSocket != null)
                {
                    // Handlers are detached before Close, so a local disconnect does not run
                    // OnWebSocketClose, which would raise ConnectionClosed and dispose the client.
                    this.webSocket.OnMessage -= this.OnWebSocketMessage;
                    this.webSocket.OnError -= this.OnWebSocketError;
                    this.webSocket.OnClose -= this.OnWebSocketClose;
                    this.webSocket.Close(CloseStatusCode.Normal);
                }
                
                Tracer.Trace("SimpleWebSocketClient: Disconnected");
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "SimpleWebSocketClient: Failed to disconnect from "+this.webSocketWsdl+" ...");
            }
            finally
            {
                // Cleared in finally so that a failing Close still leaves the client ready for a
                // new Connect.
                this.webSocket = null;
                this.webSocketWsdl = null;
            }
        }

        public Boolean Send(String text) => this.Send(text, Encoding.UTF8);

        public Boolean Send(String text, Encoding encoding)
        {
            try
            {
                encoding.CheckNullArgument(nameof(encoding));
                Tracer.Trace("SimpleWebSocketClient: Sending [" + text + "]...");

                var bytes = encoding.GetBytes(text);
                return this.Send(bytes);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "SimpleWebSocketClient: Failed to send text to " + this.webSocketWsdl);

                return false;
            }
        }

        /// <summary>
        /// Sent with id 0, so no reply is tracked for it.
        /// </summary>
        public Boolean Send(Byte[] request)
        {
            try
            {
                if (!this.Send(request: request, messageId: 0))
                {
                    Tracer.Trace("SimpleWebSocketClient: Failed to send request");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "SimpleWebSocketClient: Failed to send data to "+this.webSocketWsdl);

                return false;
            }
        }

        public Boolean SendAndReceiveOk(String request)
        {
            if (this.SendAndReceive(request: request, response: out var response))
            {
                // The reply must be "OK" in any letter case; any other reply or a failed exchange
                // gives false.
                return response.EqualsNoCase("OK");
            }

            return false;
        }

        public Boolean SendAndReceive(String request, out String response) => this.SendAndReceive(request: request, response: out response, encoding: Encoding.UTF8);

        public Boolean SendAndReceive(String request, out String response, Encoding encoding)
        {
            try
            {
                encoding.CheckNullArgument(nameof(encoding));
                var requestData = encoding.GetBytes(request);

                if (this.SendAndReceive(request: requestData, response: out var responseData))
                {
                    // The reply is decoded with the same encoding used for the request.
                    response = encoding.GetString(responseData);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "SimpleWebSocketClient: Failed to receive response from "+this.webSocketWsdl);
            }

            response = null;
            return false;
        }

        public Boolean SendAndReceive(Byte[] request, out Byte[] response)
        {
            response = null;

            // Interlocked keeps ids unique across threads; the first call gets 1.
            var messageId = Interlocked.Increment(ref this.sequenceId);
            try
            {
                using var evResponseReceived = new EventWaitHandle(false, EventResetMode.ManualReset);

                // Registered before sending, so a reply that arrives before WaitAny starts still
                // finds its handle.
                this.evWaitingThreads.TryAdd(messageId, evResponseReceived);

                if (!this.Send(request: request, messageId: messageId))
                {
                    return false;
                }

                // WaitAny returns the index of the signalled handle: 0 for abort, 1 for the reply,
                // or WaitTimeout. If both are set, the lower index wins, so abort takes priority.
                var actualEvent = WaitHandle.WaitAny(new WaitHandle[] { this.evAbort, evResponseReceived }, this.MessageTimeout);
                switch (actualEvent)
                {
                    case 0:
                        {
                            Tracer.Trace($"SimpleWebSocketClient: Aborting wait for message #{messageId}");
                            return false;
                        }

                    case WaitHandle.WaitTimeout:
                        {
                            Tracer.Warning($"SimpleWebSocketClient: Timed out waiting for message #{messageId}");
                            return false;
                        }
                }

                // The receive handler stores the data before it sets the handle, so after a signal
                // the reply should be present.
                if (!this.waitingRequests.TryRemove(key: messageId, value: out response))
                {
                    Tracer.Warning($"SimpleWebSocketClient: Failed to remove from received requests message #{messageId}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "SimpleWebSocketClient: Failed to receive response from "+this.webSocketWsdl);
            }
            finally
            {
                // Removing the handle on every path means a reply that arrives after a timeout or
                // abort finds no waiter and is logged as an invalid id.
                this.evWaitingThreads.TryRemove(messageId, out _);
            }

            return false;
        }

        /// <summary>
        /// Hook for subclasses, run on each event before the EventReceived subscribers.
        /// </summary>
        protected virtual void OnEventReceived(Byte[] data)
        {
        }

        /// <summary>
        /// Returns false when there is no open socket or Pack returns null; exceptions reach the
        /// public callers, which catch them.
        /// </summary>
        private Boolean Send(Byte[] request, Int32 messageId)
        {
            if (this.webSocket?.IsConnected() ?? false)
            {
                var data = SimpleWebSocketMessage.Pack(data: request, messageId: messageId);
                if (data == null)
                {
                    return false;
                }

                this.webSocket.Send(data);

                return true;
            }

            return false;
        }

        private void OnWebSocketMessage(Object _, MessageEventArgs args)
        {
            // Text frames are ignored; only binary packets carry ids.
            if (args.IsBinary)
            {
                try
                {
                    // Packets that fail to unpack are dropped without a log entry.
                    if (SimpleWebSocketMessage.TryUnpack(packet: args.RawData, data: out var data, messageId: out var messageId))
                    {
                        if (messageId == 0)
                        {
                            this.OnEventReceived(data);

                            this.EventReceived?.Invoke(this, new EventReceivedEventArgs(data));
                        }
                        else
                        {
                            // TryRemove lets a reply claim its waiter only once, so a second
                            // packet with the same id is reported as invalid. The data is stored
                            // before Set so the woken caller can take it.
                            if (this.evWaitingThreads.TryRemove(messageId, out var evRequest))
                            {
                                this.waitingRequests.TryAdd(messageId, data);
                                evRequest.Set();
                            }
                            else
                            {
                                Tracer.Error($"SimpleWebSocketClient: Received invalid message ID {messageId} on {this.webSocketWsdl}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, "SimpleWebSocketClient: Failed to parse response from: "+this.webSocketWsdl);
                }
            }
        }

        private void OnWebSocketError(Object _, WebSocketSharp.ErrorEventArgs args)
        {
            Tracer.Warning($"SimpleWebSocketClient: Unexpected error {args.Message} ({args.Exception?.GetType().Name}: {args.Exception?.Message})");

            // Subscribers receive the library's message and exception unchanged.
            this.ErrorOccurred?.Invoke(this, new ErrorOccurredEventArgs(args.Message, args.Exception));
        }

        private void OnWebSocketClose(Object _, CloseEventArgs args)
        {
            Tracer.Trace($"OnWebSocketClose: {args.Code} {args.WasClean} {args.Reason}'");

            if (this.ConnectionClosed != null)
            {
                // Code, reason and clean flag from the close frame are passed on unchanged.
                this.ConnectionClosed(this, new ConnectionClosedEventArgs(args.Code, args.Reason, args.WasClean));
            }

            // Dispose runs Disconnect, which wakes every waiting caller and clears the socket, and
            // then releases the abort handle.
            this.Dispose();
        }

        #region Dispose

        /// <summary>
        /// The disposed flag turns repeat calls into no-ops. Disconnect runs before evAbort is
        /// disposed because it sets that handle.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.webSocket != null)
                    {
                        this.Disconnect();
                    }

                    this.evAbort.Dispose();
                }

                this.disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion Dispose

        private WebSocket webSocket;

        /// <summary>
        /// URL of the current connection, used only in log messages; null while disconnected.
        /// </summary>
        private String webSocketWsdl = null;

        /// <summary>
        /// Last id handed out; changed only through Interlocked.Increment.
        /// </summary>
        private Int32 sequenceId = 0;

        /// <summary>
        /// Replies that have arrived, keyed by id. The receive handler adds them and the waiting
        /// caller removes them.
        /// </summary>
        private readonly ConcurrentDictionary<Int32, Byte[]> waitingRequests;

        /// <summary>
        /// Wait handles of callers still waiting for a reply, keyed by the id they sent.
        /// </summary>
        private readonly ConcurrentDictionary<Int32, EventWaitHandle> evWaitingThreads;

        /// <summary>
        /// Shared abort signal checked by every SendAndReceive wait.
        /// </summary>
        private readonly EventWaitHandle evAbort;

        private Boolean disposed = false;
    }
}
