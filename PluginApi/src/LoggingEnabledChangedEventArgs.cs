/*
 * Carries a single true or false value, fixed at construction and readable only, for an event that
 * reports logging was switched on or off.
 */
namespace Zalbevan
{
    using System;

    public class LoggingEnabledChangedEventArgs : EventArgs
    {
        public bool LoggingEnabled
        {
            get
            {
                return this.m_loggingEnabled;
            }
        }

        public LoggingEnabledChangedEventArgs(bool loggingEnabled)
        {
            this.m_loggingEnabled = loggingEnabled;
        }

        private readonly bool m_loggingEnabled;
    }
}
