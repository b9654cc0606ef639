/*
 * Immutable event data carrying the SessionEndReason passed to the constructor, so handlers can
 * tell why the session is ending.
 */
namespace Zalbevan
{
    using System;

    public class NativeSystemSessionEndingEventArgs : EventArgs
    {
        private readonly SessionEndReason reason;

        public SessionEndReason Reason
        {
            get
            {
                return this.reason;
            }
        }

        public NativeSystemSessionEndingEventArgs(SessionEndReason reason)
        {
            this.reason = reason;
        }
    }
}
