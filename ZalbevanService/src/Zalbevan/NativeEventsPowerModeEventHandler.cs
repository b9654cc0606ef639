namespace Zalbevan
{
    using System;

    /// <summary>
    /// Receives NativeEvents.SystemPowerModeChanged: false when the system is going to sleep, true
    /// when it has woken up.
    /// </summary>
    public delegate void NativeEventsPowerModeEventHandler(Boolean isResumed);
}
