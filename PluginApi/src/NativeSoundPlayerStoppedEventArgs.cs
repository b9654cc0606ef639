/*
 * Immutable event data for a sound player that has stopped. It pairs the tag object supplied by
 * the sender with an exception.
 */
namespace Zalbevan
{
    using System;

    public class NativeSoundPlayerStoppedEventArgs : EventArgs
    {
        private readonly object tag;
        private readonly Exception exception;

        public object Tag
        {
            get
            {
                return this.tag;
            }
        }

        public Exception Exception
        {
            get
            {
                return this.exception;
            }
        }

        /// <summary>
        /// Both arguments are stored exactly as given, and null is accepted for either one.
        /// </summary>
        public NativeSoundPlayerStoppedEventArgs(object tag, Exception exception)
        {
            this.tag = tag;
            this.exception = exception;
        }
    }
}
