namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// The plugin's description of the desktop application it controls. A plugin assembly holds
    /// one concrete subclass; PluginLoader creates it and calls InternalLoad, after which it
    /// follows the application's processes through the native process events (start, exit,
    /// activation) and raises ClientApplicationChanged when the application starts, stops, or
    /// gains or loses the focus. Subclasses name the application's processes by overriding
    /// GetProcessName (Windows), GetBundleName (macOS) or GetProcessNames.
    /// </summary>
    public abstract class ClientApplication : IDisposable
    {
        private readonly Object _syncRoot = new Object();

        /// <summary>
        /// The running processes of the application, by process id.
        /// </summary>
        private readonly Dictionary<Int32, String> _runningProcesses = new Dictionary<Int32, String>();

        /// <summary>
        /// The id of the application's process that has the focus, 0 when none has.
        /// </summary>
        private Int32 _activeProcessId;

        private INativeProcessEvents _nativeProcessEvents;

        private Boolean _disposed;

        /// <summary>
        /// Raised, on a thread-pool task, when a process of the application starts or exits, or
        /// gains or loses the focus.
        /// </summary>
        public event EventHandler<ClientApplicationChangedEventArgs> ClientApplicationChanged;

        /// <summary>
        /// The plugin that uses this application; set by InternalLoad.
        /// </summary>
        protected Plugin Plugin { get; private set; }

        protected INativeApi NativeApi { get; private set; }

        /// <summary>
        /// Called by PluginLoader through reflection, after the plugin's own InternalLoad. When the
        /// native API offers process events, the processes that run now are taken as the starting
        /// state and the events keep it current; otherwise the process state is asked for on each
        /// call.
        /// </summary>
        private void InternalLoad(Plugin plugin, INativeApi nativeApi)
        {
            this.Plugin = plugin;
            this.NativeApi = nativeApi;

            this._nativeProcessEvents = nativeApi?.GetNativeProcessEvents();
            if (this._nativeProcessEvents == null)
            {
                return;
            }

            this._nativeProcessEvents.ProcessStarted += this.OnProcessStarted;
            this._nativeProcessEvents.ProcessExited += this.OnProcessExited;
            this._nativeProcessEvents.ProcessActivated += this.OnProcessActivated;
            this._nativeProcessEvents.ProcessDeactivated += this.OnProcessDeactivated;

            foreach (var process in this._nativeProcessEvents.GetProcesses() ?? Array.Empty<NativeProcess>())
            {
                if (this.IsApplicationProcess(process.ProcessName, process.ProcessFilePath))
                {
                    lock (this._syncRoot)
                    {
                        this._runningProcesses[process.ProcessId] = process.ProcessName;
                    }
                }
            }
        }

        /// <summary>
        /// The process name of the application on Windows (for example "editor.exe"); null when
        /// the subclass names none.
        /// </summary>
        protected virtual String GetProcessName() => null;

        /// <summary>
        /// The bundle name of the application on macOS; null when the subclass names none.
        /// </summary>
        protected virtual String GetBundleName() => null;

        /// <summary>
        /// All process names of the application on this platform. By default the one from
        /// GetProcessName on Windows and from GetBundleName elsewhere.
        /// </summary>
        protected virtual String[] GetProcessNames()
        {
            var name = Helpers.IsWindows() ? this.GetProcessName() : this.GetBundleName();
            return String.IsNullOrEmpty(name) ? Array.Empty<String>() : new[] { name };
        }

        /// <summary>
        /// True when a process of the application runs.
        /// </summary>
        public virtual Boolean IsRunning()
        {
            if (this._nativeProcessEvents == null)
            {
                return this.GetRunningAndSupportedProcessNames().Length > 0;
            }

            lock (this._syncRoot)
            {
                return this._runningProcesses.Count > 0;
            }
        }

        /// <summary>
        /// True when a process of the application has the focus. Known only through the native
        /// process events; without them this is false.
        /// </summary>
        public virtual Boolean IsActive()
        {
            lock (this._syncRoot)
            {
                return this._activeProcessId != 0 && this._runningProcesses.ContainsKey(this._activeProcessId);
            }
        }

        /// <summary>
        /// A running application is installed; whether a stopped one is, only a subclass can tell,
        /// so the base reports Unknown then.
        /// </summary>
        public virtual ClientApplicationStatus GetApplicationStatus()
            => this.IsRunning() ? ClientApplicationStatus.Installed : ClientApplicationStatus.Unknown;

        /// <summary>
        /// The names of the application's processes that run now, each once; these are the
        /// processes to close before the plugin is installed or removed.
        /// </summary>
        public String[] GetRunningAndSupportedProcessNames()
        {
            if (this._nativeProcessEvents != null)
            {
                return (this._nativeProcessEvents.GetProcesses() ?? Array.Empty<NativeProcess>())
                    .Where(process => this.IsApplicationProcess(process.ProcessName, process.ProcessFilePath))
                    .Select(process => process.ProcessName)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();
            }

            // Without process events each name is asked for through the native methods, which
            // give 0 for a process that does not run.
            var nativeMethods = this.NativeApi?.GetNativeMethods();
            if (nativeMethods == null)
            {
                return Array.Empty<String>();
            }

            return this.GetProcessNames()
                .Where(name => !String.IsNullOrEmpty(name) && nativeMethods.GetProcessId(name) > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        /// <summary>
        /// A process belongs to the application when its name, or the file name of its path, equals
        /// one of GetProcessNames, ignoring case and an ".exe" or ".app" extension on either side.
        /// </summary>
        protected virtual Boolean IsApplicationProcess(String processName, String processFilePath)
        {
            var processNames = this.GetProcessNames();
            if (processNames == null || processNames.Length == 0)
            {
                return false;
            }

            var candidates = new[] { processName, String.IsNullOrEmpty(processFilePath) ? null : Path.GetFileName(processFilePath) };
            return candidates.Any(candidate => !String.IsNullOrEmpty(candidate) &&
                                               processNames.Any(name => RemoveExtension(name).EqualsNoCase(RemoveExtension(candidate))));

            static String RemoveExtension(String name) => name.EndsWithNoCase(".exe") ? name.TrimEndNoCase(".exe") : name.TrimEndNoCase(".app");
        }

        private void OnProcessStarted(Object sender, NativeProcessEventArgs e)
        {
            if (!this.IsApplicationProcess(e.ProcessName, e.ProcessFilePath))
            {
                return;
            }

            lock (this._syncRoot)
            {
                this._runningProcesses[e.ProcessId] = e.ProcessName;
            }

            this.RaiseClientApplicationChanged(e.ProcessId, e.ProcessName);
        }

        private void OnProcessExited(Object sender, NativeProcessEventArgs e)
        {
            lock (this._syncRoot)
            {
                if (!this._runningProcesses.Remove(e.ProcessId))
                {
                    return;
                }

                if (this._activeProcessId == e.ProcessId)
                {
                    this._activeProcessId = 0;
                }
            }

            this.RaiseClientApplicationChanged(e.ProcessId, e.ProcessName);
        }

        private void OnProcessActivated(Object sender, NativeProcessEventArgs e)
        {
            var isApplicationProcess = this.IsApplicationProcess(e.ProcessName, e.ProcessFilePath);
            Boolean changed;
            lock (this._syncRoot)
            {
                // Another process taking the focus takes it away from the application.
                var wasActive = this._activeProcessId != 0;
                if (isApplicationProcess)
                {
                    // A process that started before the events were followed is learnt here.
                    this._runningProcesses[e.ProcessId] = e.ProcessName;
                    changed = this._activeProcessId != e.ProcessId;
                    this._activeProcessId = e.ProcessId;
                }
                else
                {
                    changed = wasActive;
                    this._activeProcessId = 0;
                }
            }

            if (changed)
            {
                this.RaiseClientApplicationChanged(e.ProcessId, e.ProcessName);
            }
        }

        private void OnProcessDeactivated(Object sender, NativeProcessEventArgs e)
        {
            lock (this._syncRoot)
            {
                if (this._activeProcessId == 0 || this._activeProcessId != e.ProcessId)
                {
                    return;
                }

                this._activeProcessId = 0;
            }

            this.RaiseClientApplicationChanged(e.ProcessId, e.ProcessName);
        }

        private void RaiseClientApplicationChanged(Int32 processId, String processName)
        {
            var eventArgs = new ClientApplicationChangedEventArgs(this, this.IsRunning(), this.IsActive(), processId, processName);
            Helpers.BeginInvoke(this.ClientApplicationChanged, this, eventArgs);
        }

        /// <summary>
        /// Stops following the native process events.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing && this._nativeProcessEvents != null)
            {
                this._nativeProcessEvents.ProcessStarted -= this.OnProcessStarted;
                this._nativeProcessEvents.ProcessExited -= this.OnProcessExited;
                this._nativeProcessEvents.ProcessActivated -= this.OnProcessActivated;
                this._nativeProcessEvents.ProcessDeactivated -= this.OnProcessDeactivated;
                this._nativeProcessEvents = null;

                lock (this._syncRoot)
                {
                    this._runningProcesses.Clear();
                    this._activeProcessId = 0;
                }
            }

            this._disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
