/*
 * Event payloads for the websocket helper: a close with its code, reason and clean flag, an error
 * with its message and exception, and received data as raw bytes. Each stores its constructor
 * arguments in readonly fields exposed through get-only properties.
 */
namespace Zalbevan.SimpleWebSocket
{
    using System;

    public class ConnectionClosedEventArgs: EventArgs
    {
        /// <summary>
        /// The field is 16 bits wide, matching the two-byte status code of a websocket close frame.
        /// </summary>
        private readonly UInt16 _code;
        private readonly String _reason;
        private readonly Boolean _wasClean;
        public UInt16 Code => this._code;
        public String Reason => this._reason;
        public Boolean WasClean => this._wasClean;

        public ConnectionClosedEventArgs(UInt16 code, String reason, Boolean wasClean)
        {
            this._code = code;
            this._reason = reason;
            this._wasClean = wasClean;
        }
    }

    public class ErrorOccurredEventArgs: EventArgs
    {
        private readonly String _message;
        private readonly Exception _exception;
        public String Message => this._message;
        public Exception Exception => this._exception;

        public ErrorOccurredEventArgs (String message, Exception exception)
        {
            this._message = message;
            this._exception = exception;
        }
    }

    public class EventReceivedEventArgs: EventArgs
    {
        private readonly Byte[] _data;
        /// <summary>
        /// This returns the same array that was passed to the constructor, so a handler that
        /// changes it changes what every other handler sees.
        /// </summary>
        public Byte[] Data => this._data;
        public EventReceivedEventArgs(Byte[] data)
        {
            this._data = data;
        }
    }
}
