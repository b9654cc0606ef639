// Stand-in for the service access of the Windows native layer, which is not rebuilt here. It reaches
// the host's background service the way the service's own client does: one line each way over the
// "zalbevanservice" named pipe (ZalbevanServiceNamedPipe).
namespace Zalbevan
{
    using System;

    /// <summary>
    /// Access to the host's background service for the native API.
    /// </summary>
    public class NativeService : INativeService
    {
        /// <summary>
        /// The service runs when it answers a ping.
        /// </summary>
        public Boolean IsServiceRunning() => ZalbevanServiceNamedPipe.Ping() != -1;

        public String SendMessage(String message)
            => ZalbevanServiceNamedPipe.TrySendPipeMessage(message, out var response) ? response : null;
    }
}
