namespace Zalbevan
{
    using System;

    /// <summary>
    /// Event interface for listening for Native Windows Events
    /// </summary>
    public interface INativeEvents : IDisposable
    {
        /// <summary>
        /// Occurs when a new process is started
        /// </summary>
        NativeEventsProcessEventHandler ProcessStarted { get; set; }

        /// <summary>
        /// Occurs when an existing process is exited
        /// </summary>
        NativeEventsProcessEventHandler ProcessExited { get; set; }

        /// <summary>
        /// Occurs when an existing process is activated (brought to foreground and focused)
        /// </summary>
        NativeEventsProcessEventHandler ProcessActivated { get; set; }

        /// <summary>
        /// Occurs when an existing process is deactivated (another process is activated)
        /// </summary>
        NativeEventsProcessEventHandler ProcessDeactivated { get; set; }

        /// <summary>
        /// Start listening for the specified processName
        /// </summary>
        /// <param name="processName">The process name to listen for (without the .exe)</param>
        void StartListening(String processName);

        /// <summary>
        /// Stops listening for the last listening session process name
        /// </summary>
        void StopListening();
    }

    /// <summary>
    /// Receives the id of the process that started, exited, gained or lost focus. Handlers are
    /// exposed as settable properties rather than events, so assigning one replaces any handler
    /// already set; combine delegates to keep several. A null handler property cannot be invoked
    /// directly.
    /// </summary>
    public delegate void NativeEventsProcessEventHandler(Int32 processId);
}
