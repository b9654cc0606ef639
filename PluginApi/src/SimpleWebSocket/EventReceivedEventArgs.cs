/*
 * Carries a received payload; the array is kept by reference, not copied.
 */
namespace Zalbevan.SimpleWebSocket
{
    using System;

    public class EventReceivedEventArgs : EventArgs
    {
        private readonly Byte[] data;

        public Byte[] Data => this.data;

        public EventReceivedEventArgs(Byte[] data)
        {
            this.data = data;
        }
    }
}
