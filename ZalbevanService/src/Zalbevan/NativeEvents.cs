/*
 * Turns events from a process watcher, a foreground watcher and system power notifications into
 * callbacks that concern only one named process. StartListening records the name and subscribes,
 * StopListening and Dispose unsubscribe again. Process start and exit are passed on when the
 * reported name matches. Foreground changes are turned into activate and deactivate transitions,
 * tracked by _isProcessActive and _activeProcessId. Suspend and resume are collapsed by
 * _isSuspending, so that each change of state is reported once.
 */
namespace Zalbevan
{
    using System;
    using System.Runtime.InteropServices;

    using Microsoft.Win32;

    public class NativeEvents : INativeEvents, IDisposable
    {
        private delegate void WinEventProc(
            IntPtr hWinEventHook,
            UInt32 @event,
            IntPtr hwnd,
            Int32 idObject,
            Int32 idChild,
            UInt32 dwEventThread,
            UInt32 dwmsEventTime);

        private const UInt32 EVENT_SYSTEM_FOREGROUND = 3;
        private const UInt32 WINEVENT_OUTOFCONTEXT = 0;
        private const UInt32 WINEVENT_SKIPOWNTHREAD = 1;
        private const UInt32 WINEVENT_SKIPOWNPROCESS = 2;
        private const UInt32 WINEVENT_INCONTEXT = 4;

        [DllImport("user32.dll")]
        private static extern IntPtr SetWinEventHook(
            UInt32 eventMin,
            UInt32 eventMax,
            IntPtr hmodWinEventProc,
            WinEventProc lpfnWinEventProc,
            UInt32 idProcess,
            UInt32 idThread,
            UInt32 dwFlags);

        [DllImport("user32.dll")]
        private static extern Boolean UnhookWinEvent(IntPtr hWinEventHook);

        [DllImport("user32.dll")]
        private static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out UInt32 lpdwProcessId);

        /// <summary>
        /// Set by StartListening and compared with EqualsNoCase against the names that the watchers
        /// report.
        /// </summary>
        private String _processName;
        private readonly ProcessWatcher _processWatcher;
        private readonly ForegroundWatcher _foregroundWatcher;
        /// <summary>
        /// Together with _activeProcessId this records whether the watched process holds the
        /// foreground and under which id; after a deactivation the id is -1.
        /// </summary>
        private Boolean _isProcessActive;
        private Int32 _activeProcessId;
        /// <summary>
        /// Set on the first Suspend and cleared on the first Resume, so a repeated notification of
        /// the same mode raises SystemPowerModeChanged only once.
        /// </summary>
        private Boolean _isSuspending;

        public NativeEventsProcessEventHandler ProcessStarted { get; set; }
        public NativeEventsProcessEventHandler ProcessExited { get; set; }
        public NativeEventsProcessEventHandler ProcessActivated { get; set; }
        public NativeEventsProcessEventHandler ProcessDeactivated { get; set; }
        public NativeEventsPowerModeEventHandler SystemPowerModeChanged { get; set; }

        public NativeEvents(ProcessWatcher processWatcher, ForegroundWatcher foregroundWatcher)
        {
            this._processWatcher = processWatcher;
            this._foregroundWatcher = foregroundWatcher;
        }

        public void StartListening(String processName)
        {
            this._processName = processName;
            // Unsubscribing first lets a second StartListening call replace the earlier handlers
            // instead of attaching them twice, which would raise each callback twice.
            this.StopListening();

            // A failure here is only traced, so the process and foreground events below are still
            // subscribed.
            try
            {
                SystemEvents.PowerModeChanged += this.OnPowerModeChanged;
            }
            catch (Exception ex)
            {
                Tracer.Trace("Cannot register the SystemEvents.PowerModeChanged event!", ex);
            }

            this._processWatcher.ProcessStarted += this.OnProcessStarted;
            this._processWatcher.ProcessExited += this.OnProcessExited;
            this._foregroundWatcher.ProcessActivated += this.OnProcessActivated;
        }

        public void StopListening()
        {
            try
            {
                SystemEvents.PowerModeChanged -= this.OnPowerModeChanged;
            }
            catch (Exception ex)
            {
                Tracer.Trace("Cannot unregister the SystemEvents.PowerModeChanged event!", ex);
            }

            this._processWatcher.ProcessStarted -= this.OnProcessStarted;
            this._processWatcher.ProcessExited -= this.OnProcessExited;
            this._foregroundWatcher.ProcessActivated -= this.OnProcessActivated;
        }

        private void OnProcessStarted(Object sender, ProcessWatcherEventArgs e)
        {
            // Events with no name are dropped before the comparison.
            if (String.IsNullOrEmpty(e.ProcessName))
            {
                return;
            }

            if (e.ProcessName.EqualsNoCase(this._processName))
            {
                this.ProcessStarted?.Invoke(e.ProcessId);
            }
        }

        private void OnProcessExited(Object sender, ProcessWatcherEventArgs e)
        {
            if (String.IsNullOrEmpty(e.ProcessName))
            {
                return;
            }

            if (e.ProcessName.EqualsNoCase(this._processName))
            {
                this.ProcessExited?.Invoke(e.ProcessId);
            }
        }

        private void OnProcessActivated(Object sender, ForegroundWatcherEventArgs e)
        {
            try
            {
                // The foreground watcher supplies only an id, so the name is looked up; if the
                // lookup fails, the active state is left unchanged.
                var processName = this._processWatcher.GetProcessName(e.ProcessId);
                if (String.IsNullOrEmpty(processName))
                {
                    Tracer.Warning($"Cannot get the process name for process id {e.ProcessId}");
                    return;
                }

                // Check if we already marked the process as active/foreground
                var isMatch = processName.EqualsNoCase(this._processName);

                // A second process with the same name that takes the foreground also returns here,
                // so _activeProcessId keeps the first id.
                if (this._isProcessActive && isMatch)
                {
                    // We've already notified about this - it's still active/foreground (e.g. Space key presses in Premiere)
                    return;
                }

                // Example: process 1200 with the watched name comes to the front, so isMatch is
                // true while the state is inactive; it becomes active and ProcessActivated(1200)
                // fires. Another application then comes to the front, so isMatch is false while
                // the state is active, and ProcessDeactivated(1200) fires. Further non-matching
                // windows find both values false and do nothing.
                if (this._isProcessActive != isMatch)
                {
                    if (isMatch)
                    {
                        this._isProcessActive = true;
                        this._activeProcessId = e.ProcessId;
                        this.ProcessActivated?.Invoke(this._activeProcessId);
                    }
                    else
                    {
                        // Raised before the reset so that handlers receive the id that lost the
                        // foreground, not -1.
                        this.ProcessDeactivated?.Invoke(this._activeProcessId);
                        this._isProcessActive = false;
                        this._activeProcessId = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace("OnProcessActivated", ex);
            }
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Suspend reports false and Resume reports true; StatusChange is only traced and
            // changes no state.
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    Tracer.Trace("PowerModes.Suspend entered");
                    if (!this._isSuspending)
                    {
                        Tracer.Trace("The PowerModes.Resume notification is processed");
                        if (this.SystemPowerModeChanged != null)
                        {
                            this.SystemPowerModeChanged(false);
                        }
                        this._isSuspending = true;
                    }
                    break;
                case PowerModes.Resume:
                    Tracer.Trace("PowerModes.Resume entered");
                    if (this._isSuspending)
                    {
                        Tracer.Trace("The PowerModes.Resume notification is processed");
                        if (this.SystemPowerModeChanged != null)
                        {
                            this.SystemPowerModeChanged(true);
                        }
                        this._isSuspending = false;
                    }
                    break;
                case PowerModes.StatusChange:
                    Tracer.Trace("PowerModes.StatusChange entered");
                    break;
            }
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // The flag means only the first call, whether from Dispose or the finalizer, runs
            // StopListening; later calls do nothing.
            if (!this.isDisposed)
            {
                this.StopListening();

                this.isDisposed = true;
            }
        }

        ~NativeEvents()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose the handlers are already removed, so the finalizer is not
            // needed.
            GC.SuppressFinalize(this);
        }

        #region IDisposable Support

        private Boolean isDisposed = false;

        #endregion
    }
}
