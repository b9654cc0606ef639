// Stand-in for the process notifications of the Windows native layer, which is not rebuilt here. It
// reports this machine's real processes: starts and exits come from ProcessWatcher (a process snapshot
// compared every 4 seconds), activation and deactivation from ForegroundWatcher (the foreground hook on
// Windows, elsewhere the changes a host simulates through ForegroundWindow). NativeEvents can listen to
// the same two watchers for a single process name.
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Process start, exit, activation and deactivation of the native API, with each process's id,
    /// parent id, executable path and name.
    /// </summary>
    public class NativeProcessEvents : INativeProcessEvents
    {
        /// <summary>
        /// The processes known since Start, by id, so an exit or a deactivation still carries the
        /// details of a process that is gone.
        /// </summary>
        private readonly Dictionary<Int32, NativeProcess> _processes = new Dictionary<Int32, NativeProcess>();
        /// <summary>
        /// The process in front, or 0 when none is known yet.
        /// </summary>
        private Int32 _activeProcessId;

        public ProcessWatcher ProcessWatcher { get; }

        public ForegroundWatcher ForegroundWatcher { get; }

        public event EventHandler<NativeProcessEventArgs> ProcessStarted;

        public event EventHandler<NativeProcessEventArgs> ProcessExited;

        public event EventHandler<NativeProcessEventArgs> ProcessActivated;

        public event EventHandler<NativeProcessEventArgs> ProcessDeactivated;

        public NativeProcessEvents(ProcessWatcher processWatcher, ForegroundWatcher foregroundWatcher)
        {
            this.ProcessWatcher = processWatcher;
            this.ForegroundWatcher = foregroundWatcher;
        }

        public void Start()
        {
            // Stop first so a repeated Start never subscribes twice.
            this.Stop();

            lock (this._processes)
            {
                foreach (var process in NativeApiHelpers.GetProcesses())
                {
                    this._processes[process.ProcessId] = process;
                }
                this._activeProcessId = 0;
            }

            this.ProcessWatcher.ProcessStarted += this.OnProcessStarted;
            this.ProcessWatcher.ProcessExited += this.OnProcessExited;
            this.ForegroundWatcher.ProcessActivated += this.OnProcessActivated;
            this.ProcessWatcher.Start();
            this.ForegroundWatcher.Start();
        }

        public void Stop()
        {
            this.ProcessWatcher.ProcessStarted -= this.OnProcessStarted;
            this.ProcessWatcher.ProcessExited -= this.OnProcessExited;
            this.ForegroundWatcher.ProcessActivated -= this.OnProcessActivated;
            this.ProcessWatcher.Stop();
            this.ForegroundWatcher.Stop();

            lock (this._processes)
            {
                this._processes.Clear();
            }
        }

        public NativeProcess[] GetProcesses() => NativeApiHelpers.GetProcesses();

        private void OnProcessStarted(Object sender, ProcessWatcherEventArgs e)
        {
            // Looked up afresh, since a new process may reuse the id of one that is gone.
            if (!NativeApiHelpers.TryGetProcess(e.ProcessId, out var process))
            {
                process = new NativeProcess(e.ProcessId, 0, e.ProcessName, null);
            }
            lock (this._processes)
            {
                this._processes[e.ProcessId] = process;
            }
            this.ProcessStarted?.Invoke(this, NativeProcessEvents.CreateEventArgs(process));
        }

        private void OnProcessExited(Object sender, ProcessWatcherEventArgs e)
        {
            NativeProcess process;
            lock (this._processes)
            {
                if (this._processes.Remove(e.ProcessId, out process) == false)
                {
                    process = new NativeProcess(e.ProcessId, 0, e.ProcessName, null);
                }

                // A process that exits leaves nothing in front that could be deactivated later.
                if (this._activeProcessId == e.ProcessId)
                {
                    this._activeProcessId = 0;
                }
            }
            this.ProcessExited?.Invoke(this, NativeProcessEvents.CreateEventArgs(process));
        }

        private void OnProcessActivated(Object sender, ForegroundWatcherEventArgs e)
        {
            NativeProcess deactivatedProcess = null;
            NativeProcess activatedProcess;
            lock (this._processes)
            {
                // Another window of the process already in front changes nothing.
                if (this._activeProcessId == e.ProcessId)
                {
                    return;
                }

                if (this._activeProcessId != 0)
                {
                    deactivatedProcess = this.GetProcess(this._activeProcessId);
                }
                this._activeProcessId = e.ProcessId;
                activatedProcess = this.GetProcess(e.ProcessId);
            }

            // The process that loses the front is reported before the one that gains it.
            if (deactivatedProcess != null)
            {
                this.ProcessDeactivated?.Invoke(this, NativeProcessEvents.CreateEventArgs(deactivatedProcess));
            }
            this.ProcessActivated?.Invoke(this, NativeProcessEvents.CreateEventArgs(activatedProcess));
        }

        /// <summary>
        /// The known process with this id; a process not known yet is looked up and remembered.
        /// Called under the lock.
        /// </summary>
        private NativeProcess GetProcess(Int32 processId)
        {
            if (this._processes.TryGetValue(processId, out var process))
            {
                return process;
            }

            if (!NativeApiHelpers.TryGetProcess(processId, out process))
            {
                // Gone already: only the name the process watcher knows is left.
                process = new NativeProcess(processId, 0, this.ProcessWatcher.GetProcessName(processId), null);
            }
            this._processes[processId] = process;
            return process;
        }

        private static NativeProcessEventArgs CreateEventArgs(NativeProcess process)
            => new NativeProcessEventArgs(process.ProcessId, process.ParentProcessId, process.ProcessFilePath, process.ProcessName);
    }
}
