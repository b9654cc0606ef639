namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Timers;

    /// <summary>
    /// Payload for ProcessStarted and ProcessExited; ProcessName is the executable file name
    /// without its extension.
    /// </summary>
    public class ProcessWatcherEventArgs : EventArgs
    {
        public Int32 ProcessId { get; }

        public String ProcessName { get; }

        public ProcessWatcherEventArgs(Int32 processId, String processName)
        {
            this.ProcessId = processId;
            this.ProcessName = processName;
        }
    }

    public partial class ProcessWatcher : IDisposable
    {
        /// <summary>
        /// Fires UpdateProcessList every 4000 ms on a thread-pool thread, so the process map is
        /// shared across threads and guarded by locking _processes.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// Events are raised from this queue rather than from the timer thread, so handlers never
        /// run while the _processes lock is held.
        /// </summary>
        private readonly BackgroundQueue<ProcessWatcherQueueItem> _sender;
        /// <summary>
        /// Maps process id to name. A process id missing on the next poll counts as exited, so a
        /// reused id that shows up again between polls is not reported as a restart.
        /// </summary>
        private readonly Dictionary<Int32, String> _processes = new Dictionary<Int32, String>();

        // caches for UpdateProcessList()
        private readonly List<Int32> _processIds = new List<Int32>();
        private readonly List<Int32> _processIdsToRemove = new List<Int32>();

        public event EventHandler<ProcessWatcherEventArgs> ProcessStarted;
        public event EventHandler<ProcessWatcherEventArgs> ProcessExited;
        private Boolean _isDisposed;

        public ProcessWatcher()
        {
            this._timer = new Timer();
            // The handler is passed in at construction, so ProcessStarted and ProcessExited fire
            // on the queue's thread, not the caller's.
            this._sender = new BackgroundQueue<ProcessWatcherQueueItem>(this.SendEvent, "ProcessWatcher");
            this._timer.AutoReset = true;
            this._timer.Interval = 4000;
            this._timer.Elapsed += (s, e) => this.UpdateProcessList();
        }

        public void Start()
        {
            // Stop first so a repeated Start clears the map and rebuilds it instead of reporting
            // already-running programs again.
            this.Stop();
            try
            {
                // Seed the map without queueing events; otherwise every program running at start
                // would be reported as newly started.
                this.UpdateProcessList(true);
                this._sender.Start();
                this._timer.Start();
                Tracer.Trace("ProcessWatcher started.");
            }
            catch (Exception e)
            {
                Tracer.Warning(e, "ProcessWatcher failed at {0}");
            }
        }

        public void Stop()
        {
            try
            {
                this._sender.Stop();
                this._timer.Stop();
                // The timer callback may still be running after Stop, so clearing must take the
                // same lock.
                lock (this._processes)
                {
                    this._processes.Clear();
                }
                Tracer.Trace("ProcessWatcher stopped.");
            }
            catch (Exception e)
            {
                Tracer.Warning(e, "ProcessWatcher.Stop() failed at {0}");
            }
        }

        /// <summary>
        /// Returns null when the id is unknown even after a fresh scan, or when the lookup fails.
        /// </summary>
        public String GetProcessName(Int32 processId)
        {
            lock (this._processes)
            {
                try
                {
                    // An unknown id triggers a full rescan under the lock; the Monitor lock is
                    // reentrant, so UpdateProcessList can lock again on this thread.
                    if (!this._processes.ContainsKey(processId))
                    {
                        this.UpdateProcessList();
                    }
                    return this._processes.TryGetValue(processId, out var processName) ? processName : null;
                }
                catch (Exception e)
                {
                    Tracer.Warning(e, "ProcessWatcher.GetProcessName() failed at {0}");
                    return null;
                }
            }
        }

        private void SendEvent(ProcessWatcherQueueItem item)
        {
            if (item.IsStarted)
            {
                this.ProcessStarted?.Invoke(this, new ProcessWatcherEventArgs(item.ProcessId, item.ProcessName));
            }
            else
            {
                this.ProcessExited?.Invoke(this, new ProcessWatcherEventArgs(item.ProcessId, item.ProcessName));
            }
        }

        /// <summary>
        /// Only managed cleanup happens here; a second call does nothing.
        /// </summary>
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
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private class ProcessWatcherQueueItem
        {
            public Int32 ProcessId { get; }
            public String ProcessName { get; }
            public Boolean IsStarted { get; }

            public ProcessWatcherQueueItem(Int32 processId, String processName, Boolean isStarted)
            {
                this.ProcessId = processId;
                this.ProcessName = processName;
                this.IsStarted = isStarted;
            }
        }
    }
}
