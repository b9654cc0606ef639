// Stand-in for the operating system's foreground window, whose changes ForegroundWatcher hooks on
// Windows. Where there is no such hook, a host simulates which process comes to the front by calling
// Activate, and every started ForegroundWatcher reports it.
namespace Zalbevan
{
    using System;

    /// <summary>
    /// The simulated foreground window: each Activate is one foreground change.
    /// </summary>
    public static class ForegroundWindow
    {
        public static event EventHandler<ForegroundWatcherEventArgs> Changed;

        /// <summary>
        /// Brings the process with this id to the front.
        /// </summary>
        public static void Activate(Int32 processId)
        {
            Tracer.Trace($"ForegroundWindow: process {processId} comes to the foreground");
            ForegroundWindow.Changed?.Invoke(null, new ForegroundWatcherEventArgs(processId));
        }
    }
}
