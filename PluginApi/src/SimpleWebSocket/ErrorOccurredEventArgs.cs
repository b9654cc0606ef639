/*
 * Event data for an error: a message and the exception, both stored unchanged at construction.
 */
namespace Zalbevan.SimpleWebSocket
{
    using System;

    public class ErrorOccurredEventArgs : EventArgs
    {
        private readonly String message;

        private readonly Exception exception;

        public String Message => this.message;

        public Exception Exception => this.exception;

        public ErrorOccurredEventArgs(String message, Exception exception)
        {
            this.message = message;
            this.exception = exception;
        }
    }
}
