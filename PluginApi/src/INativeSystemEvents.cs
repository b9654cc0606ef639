namespace Zalbevan
{
    using System;

    /// <summary>
    /// Lock, suspend and resume, and log-off notifications of the operating system.
    /// </summary>
    public interface INativeSystemEvents
    {
        event EventHandler<NativeSystemLockedEventArgs> SystemLockedChanged;

        event EventHandler<NativeSystemPowerModeEventArgs> SystemPowerModeChanged;

        event EventHandler<NativeSystemSessionEndingEventArgs> SystemSessionEnding;
    }
}
