// Stand-in for the lock, power and session notifications of the Windows native layer, which is not
// rebuilt here. It answers as an idle system would: the session is never locked, the system never
// sleeps or wakes, and the session never ends, so none of its events is raised.
namespace Zalbevan
{
    using System;

    /// <summary>
    /// Lock, suspend and resume, and log-off notifications of the native API.
    /// </summary>
    public class NativeSystemEvents : INativeSystemEvents
    {
        public event EventHandler<NativeSystemLockedEventArgs> SystemLockedChanged;

        public event EventHandler<NativeSystemPowerModeEventArgs> SystemPowerModeChanged;

        public event EventHandler<NativeSystemSessionEndingEventArgs> SystemSessionEnding;
    }
}
