namespace Zalbevan
{
    using System;

    /// <summary>
    /// Process start, exit, activation and deactivation notifications.
    /// </summary>
    public interface INativeProcessEvents
    {
        event EventHandler<NativeProcessEventArgs> ProcessStarted;

        event EventHandler<NativeProcessEventArgs> ProcessExited;

        event EventHandler<NativeProcessEventArgs> ProcessActivated;

        event EventHandler<NativeProcessEventArgs> ProcessDeactivated;

        void Start();

        void Stop();

        /// <summary>
        /// The processes that run now.
        /// </summary>
        NativeProcess[] GetProcesses();
    }
}
