/*
 * Collects adjustment steps per action string and parameter set for a background task that runs
 * the supplied delegate and takes records with TryDequeue. EnqueueOrUpdate adds a step to a
 * matching pending record by summing diffs, or appends a new record if the size cap allows. It
 * then signals the task at once or, when a minimum lag is set, leaves a one-shot timer to signal
 * later. Records leave in arrival order, and records whose sum is zero are discarded then. The
 * list is guarded by locking on itself; the throttling timestamp is not.
 */
using System;
using System.Collections.Generic;

namespace Zalbevan
{
    public sealed class PluginAdjustmentQueue : IDisposable
    {
        private class CadRecord
        {
            private readonly ActionString _actionString;
            private ActionEditorActionParameters _actionParameters;
            private Int32 _diff;

            public ActionString ActionString => this._actionString;

            public ActionEditorActionParameters ActionParameters {
                get => this._actionParameters;
                set => this._actionParameters = value;
            }

            public Int32 Diff {
                get => this._diff;
                set => this._diff = value;
            }

            public CadRecord(ActionString actionString, ActionEditorActionParameters pluginParameters, Int32 diff)
            {
                this._actionString = actionString;
                this.ActionParameters = pluginParameters;
                this.Diff = diff;
            }

            public Boolean Equals(ActionString actionString, ActionEditorActionParameters actionParameters)
            {
                return this.ActionString.Equals(actionString) && ActionParameters.IsSameAs(actionParameters);
            }
        }

        private readonly String _pluginName;

        private readonly List<CadRecord> _queue = new List<CadRecord>();
        private readonly BackgroundTask _backgroundTask;
        private readonly Int32 _maxQueueSize;
        private readonly Int32 _minDequeueLag;  // [ms]
        private readonly System.Timers.Timer _timer;

        /// <summary>
        /// Tick count in milliseconds before which no immediate signal is given. 0 means nothing
        /// has been throttled yet, so the first enqueue signals at once.
        /// </summary>
        private Int64 _nextDequeue;

        public PluginAdjustmentQueue(String pluginName, Action action, Int32 maxQueueSize, Int32 minDequeueLag)
        {
            this._pluginName = pluginName;
            // A size of zero or less is raised to 1.
            this._maxQueueSize = Math.Max(maxQueueSize, 1);
            this._backgroundTask = new BackgroundTask(action, "AdjustmentQueue" + this._pluginName);
            this._minDequeueLag = minDequeueLag;
            // With AutoReset false the timer fires once per Start, and Enabled stays true only
            // while a wait is pending.
            this._timer = new System.Timers.Timer {
                AutoReset = false,
            };
            this._timer.Elapsed += this.OnDequeueTimerElapsed;
        }

        public void Dispose()
        {
            this.Stop();
            this._backgroundTask.Dispose();
            this._timer.Elapsed -= this.OnDequeueTimerElapsed;
            this._timer.Dispose();
        }

        public void Stop()
        {
            this._backgroundTask.Stop();
            this._timer.Stop();
            lock (this._queue) {
                this._queue.Clear();
            }
        }

        public Int32 Count {
            get {
                lock (this._queue) {
                    return this._queue.Count;
                }
            }
        }

        public void EnqueueOrUpdate(ActionString actionString, ActionEditorActionParameters actionParameters, Int32 diff)
        {
            // A null action or a zero step is ignored and does not start the task.
            if (actionString == null || diff == 0) {
                return;
            }

            if (this._backgroundTask.IsRunning == false) {
                this._backgroundTask.Start();
            }

            lock (this._queue) {
                // Searching from the newest record back merges a repeated step into its existing
                // entry. For example, +3 then -3 for the same action leaves a record with diff 0,
                // which TryDequeue later discards.
                for (var diffIndex = this._queue.Count - 1; diffIndex >= 0; diffIndex--) {
                    if (this._queue[diffIndex].Equals(actionString, actionParameters)) {
                        Tracer.Verbose($"EnqueueOrUpdate accumulate diff {actionString} {actionParameters?.Count} += {diff}");
                        this._queue[diffIndex].Diff += diff;
                        return;
                    }
                }
                // When the queue is full, a turn that merged into no record is dropped.
                if (this._queue.Count >= this._maxQueueSize) {
                    return;
                }
                Tracer.Verbose($"EnqueueOrUpdate insert new {actionString} {actionParameters?.Count} += {diff}");
                this._queue.Add(new CadRecord(actionString, actionParameters, diff));
            }

            // With a 50 ms lag: an enqueue at tick 1000 sets the next time to 1050 and signals.
            // One at 1020 sees 30 ms left, starts the timer for 30 ms and returns. One at 1030
            // finds the timer running and returns. The timer signals at 1050.
            if (this._minDequeueLag > 0) {
                var now = Environment.TickCount64;
                if (this._nextDequeue > 0) {
                    var lag = this._nextDequeue - now;
                    if (lag > 0) {
                        if (this._timer.Enabled == false) {
                            this._timer.Interval = lag;
                            this._timer.Start();
                        }

                        // wait for timer
                        return;
                    }
                }
                this._nextDequeue = now + this._minDequeueLag;
            }
            this._backgroundTask.Signal();
        }

        /// <summary>
        /// Runs on a thread-pool thread. It does not move the next-dequeue time, so the first
        /// enqueue after it signals at once.
        /// </summary>
        private void OnDequeueTimerElapsed(Object _, System.Timers.ElapsedEventArgs __)
        {
            this._timer.Stop();
            this._backgroundTask.Signal();
        }

        /// <summary>
        /// Removes records from the front until one has a nonzero diff. If none remain, it returns
        /// false with null outputs and a diff of 0.
        /// </summary>
        public Boolean TryDequeue(out ActionString actionString, out ActionEditorActionParameters actionParameters, out Int32 diff)
        {
            lock (this._queue) {
                while (this._queue.Count > 0) {
                    var cadRecord = this._queue[0];
                    this._queue.RemoveAt(0);
                    if (cadRecord.Diff == 0) {
                        Tracer.Verbose($"TryDequeue removes zero diff {cadRecord.ActionString} {cadRecord.ActionParameters?.Count} += {cadRecord.Diff}");
                    }
                    else {
                        Tracer.Verbose($"TryDequeue returns {cadRecord.ActionString} {cadRecord.ActionParameters?.Count} += {cadRecord.Diff}");
                        actionString = cadRecord.ActionString;
                        actionParameters = cadRecord.ActionParameters;
                        diff = cadRecord.Diff;
                        return true;
                    }
                }
            }
            actionString = null;
            actionParameters = null;
            diff = 0;
            return false;
        }

        /// <summary>
        /// Returns true only for a record without parameters. A record with parameters is still
        /// removed and its values are placed in the outputs, but the result is false.
        /// </summary>
        public Boolean TryDequeue(out ActionString actionString, out Int32 diff)
        {
            if (this.TryDequeue(out actionString, out var actionParameters, out diff)) {
                return actionParameters == null;
            }
            return false;
        }
    }
}
