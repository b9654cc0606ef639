namespace Zalbevan
{
    using System;

    /// <summary>
    /// Payload for ForegroundWatcher.ProcessActivated: the id of the process whose window came to
    /// the foreground.
    /// </summary>
    public class ForegroundWatcherEventArgs : EventArgs
    {
        public Int32 ProcessId { get; }

        public ForegroundWatcherEventArgs(Int32 processId)
        {
            this.ProcessId = processId;
        }
    }
}
