/*
 * Passes websocket-sharp session events on to an ISimpleWebSocketServerCallback. Each session gets
 * its own SimpleWebSocketBehavior, which receives its callback through SetCallback from the
 * server's initializer and forwards open, close, error and binary message events. Text frames and
 * pings are only traced.
 */
namespace Zalbevan.SimpleWebSocket
{
    using System;

    using global::WebSocketSharp;
    using global::WebSocketSharp.Server;

    class SimpleWebSocketBehavior : WebSocketBehavior
    {
        /// <summary>
        /// Null until SetCallback runs, and every handler uses ?. on it, so events that arrive
        /// before then are only traced.
        /// </summary>
        private ISimpleWebSocketServerCallback _callback;

        public void SetCallback(ISimpleWebSocketServerCallback callback)
        {
            this._callback = callback;
        }

        protected override void OnOpen()
        {
            Tracer.Trace("OnOpen");

            this._callback?.OnConnectionOpen();
        }

        protected override void OnClose(CloseEventArgs eventArgs)
        {
            Tracer.Trace($"OnClose - Reason = {eventArgs.Reason} Code = {eventArgs.Code} {nameof(eventArgs.WasClean)} = {eventArgs.WasClean}");

            this._callback?.OnConnectionClosed();
        }

        protected override void OnError(ErrorEventArgs eventArgs)
        {
            Tracer.Trace($"OnError - {eventArgs.Message} - {eventArgs.Exception?.GetType()?.Name ?? ""}:{eventArgs.Exception?.Message ?? ""}");

            this._callback?.OnErrorReceived(eventArgs.Message, eventArgs.Exception);
        }

        /// <summary>
        /// Only binary frames reach the callback, as raw bytes for TryUnpack; text frames are
        /// logged and otherwise dropped.
        /// </summary>
        protected override void OnMessage(MessageEventArgs eventArgs)
        {
            if (eventArgs.IsText)
            {
                Tracer.Trace("OnMessage - String: " + eventArgs.Data.GetExtract(100));
            }
            else if (eventArgs.IsBinary)
            {
                Tracer.Trace($"OnMessage - Data.Length = {eventArgs.RawData.Length}");
                
                this._callback?.OnMessageReceived(eventArgs.RawData);
            }
            else if (eventArgs.IsPing)
            {
                Tracer.Trace("OnMessage - Ping");
            }
            else
            {
                Tracer.Trace("OnMessage - Unknown");
            }
        }
    }
}
