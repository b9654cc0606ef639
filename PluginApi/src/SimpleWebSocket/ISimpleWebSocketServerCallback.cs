namespace Zalbevan.SimpleWebSocket
{
    using System;

    /// <summary>
    /// What a SimpleWebSocketBehavior hands each session event on to: the server that owns it.
    /// </summary>
    public interface ISimpleWebSocketServerCallback
    {
        void OnConnectionOpen();

        void OnConnectionClosed();

        void OnErrorReceived(String message, Exception exception);

        void OnMessageReceived(Byte[] data);
    }
}
