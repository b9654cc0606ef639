namespace Zalbevan
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Reports each change of the foreground window as the id of the process that owns the new
    /// foreground window. On Windows it hooks the system's foreground event on a thread of its own
    /// that pumps the hook's messages; elsewhere it reports the changes the ForegroundWindow
    /// stand-in receives.
    /// </summary>
    public class ForegroundWatcher : IDisposable
    {
        private delegate void WinEventProc(
            IntPtr hWinEventHook,
            UInt32 @event,
            IntPtr hwnd,
            Int32 idObject,
            Int32 idChild,
            UInt32 dwEventThread,
            UInt32 dwmsEventTime);

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public UInt32 message;
            public IntPtr wParam;
            public IntPtr lParam;
            public UInt32 time;
            public Int32 ptX;
            public Int32 ptY;
        }

        private const UInt32 EVENT_SYSTEM_FOREGROUND = 3;
        private const UInt32 WINEVENT_OUTOFCONTEXT = 0;
        private const UInt32 WM_QUIT = 0x0012;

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

        [DllImport("user32.dll")]
        private static extern Int32 GetMessage(out MSG lpMsg, IntPtr hWnd, UInt32 wMsgFilterMin, UInt32 wMsgFilterMax);

        [DllImport("user32.dll")]
        private static extern Boolean TranslateMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        private static extern IntPtr DispatchMessage(ref MSG lpMsg);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern Boolean PostThreadMessage(UInt32 idThread, UInt32 msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern UInt32 GetCurrentThreadId();

        /// <summary>
        /// Kept in a field so the garbage collector does not free the callback while the hook
        /// still calls it.
        /// </summary>
        private readonly WinEventProc _winEventProc;
        private Thread _hookThread;
        private UInt32 _hookThreadId;
        private Boolean _isDisposed;

        public event EventHandler<ForegroundWatcherEventArgs> ProcessActivated;

        public ForegroundWatcher()
        {
            this._winEventProc = this.OnWinEvent;
        }

        public void Start()
        {
            // Stop first so a repeated Start never hooks twice.
            this.Stop();

            if (!Helpers.IsWindows())
            {
                ForegroundWindow.Changed += this.OnForegroundWindowChanged;
                Tracer.Trace("ForegroundWatcher started.");
                return;
            }

            using (var hookStarted = new ManualResetEventSlim())
            {
                this._hookThread = new Thread(this.RunHook) { IsBackground = true, Name = "ForegroundWatcher" };
                this._hookThread.Start(hookStarted);
                // The hook thread has a message queue once it has set the hook, so Stop can post
                // WM_QUIT to it from then on.
                hookStarted.Wait();
            }
            Tracer.Trace("ForegroundWatcher started.");
        }

        public void Stop()
        {
            ForegroundWindow.Changed -= this.OnForegroundWindowChanged;

            if (this._hookThread != null)
            {
                PostThreadMessage(this._hookThreadId, WM_QUIT, IntPtr.Zero, IntPtr.Zero);
                this._hookThread.Join();
                this._hookThread = null;
                Tracer.Trace("ForegroundWatcher stopped.");
            }
        }

        private void RunHook(Object hookStarted)
        {
            this._hookThreadId = GetCurrentThreadId();
            var hook = SetWinEventHook(EVENT_SYSTEM_FOREGROUND, EVENT_SYSTEM_FOREGROUND, IntPtr.Zero, this._winEventProc, 0, 0, WINEVENT_OUTOFCONTEXT);
            ((ManualResetEventSlim)hookStarted).Set();

            if (hook == IntPtr.Zero)
            {
                Tracer.Warning("ForegroundWatcher: cannot hook the foreground window changes");
                return;
            }

            try
            {
                // An out-of-context hook calls back through this thread's message loop; WM_QUIT
                // from Stop makes GetMessage return 0 and ends it.
                while (GetMessage(out var msg, IntPtr.Zero, 0, 0) > 0)
                {
                    TranslateMessage(ref msg);
                    DispatchMessage(ref msg);
                }
            }
            finally
            {
                UnhookWinEvent(hook);
            }
        }

        private void OnWinEvent(IntPtr hWinEventHook, UInt32 @event, IntPtr hwnd, Int32 idObject, Int32 idChild, UInt32 dwEventThread, UInt32 dwmsEventTime)
        {
            try
            {
                GetWindowThreadProcessId(hwnd, out var processId);
                // A window that is gone by now has no owner; there is nothing to report.
                if (processId != 0)
                {
                    this.ProcessActivated?.Invoke(this, new ForegroundWatcherEventArgs((Int32)processId));
                }
            }
            catch (Exception ex)
            {
                // An exception must not unwind into the system's hook callback.
                Tracer.Trace("ForegroundWatcher.OnWinEvent", ex);
            }
        }

        private void OnForegroundWindowChanged(Object sender, ForegroundWatcherEventArgs e)
        {
            this.ProcessActivated?.Invoke(this, e);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    this.Stop();
                }

                this._isDisposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
