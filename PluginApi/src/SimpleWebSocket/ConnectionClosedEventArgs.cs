/*
 * Event data for a closed connection: the close code, the reason text and whether the close was
 * clean, all fixed in the constructor.
 */
namespace Zalbevan.SimpleWebSocket
{
    using System;

    public class ConnectionClosedEventArgs : EventArgs
    {
        /// <summary>
        /// Unsigned 16-bit, matching the two-byte close status code of the WebSocket protocol.
        /// </summary>
        private readonly UInt16 code;

        private readonly String reason;

        private readonly Boolean wasClean;

        public UInt16 Code => this.code;

        public String Reason => this.reason;

        public Boolean WasClean => this.wasClean;

        public ConnectionClosedEventArgs(UInt16 code, String reason, Boolean wasClean)
        {
            this.code = code;
            this.reason = reason;
            this.wasClean = wasClean;
        }
    }
}
