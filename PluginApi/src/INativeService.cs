namespace Zalbevan
{
    using System;

    /// <summary>
    /// Access to the host's background service.
    /// </summary>
    public interface INativeService
    {
        Boolean IsServiceRunning();

        /// <summary>
        /// Sends one line to the service and returns its one-line reply, null on failure.
        /// </summary>
        String SendMessage(String message);
    }
}
