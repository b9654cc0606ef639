/*
 * Collects dial turns for each action and parameter set, merges repeated turns into one pending
 * signed step count, and limits how often a background worker is woken to drain them.
 * EnqueueOrUpdate is the producer: it starts the BackgroundTask built around the constructor's
 * action and adds or merges an item while holding a lock on the list. It then either signals the
 * task at once or arms a one-shot timer whose handler signals it later. TryDequeue hands items out
 * oldest first. Stop and Dispose halt the task and timer and discard pending items.
 */
#nullable enable

namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Timers;

    public sealed class PluginAdjustmentQueue
        : IDisposable
    {
        // Inner class
        private class QueueItem
        {
            private ActionEditorActionParameters? _actionParameters;
            private Int32 _diff;

            public ActionString ActionString { get; }

            public ActionEditorActionParameters? ActionParameters
            {
                get => this._actionParameters;
                set => this._actionParameters = value;
            }

            public Int32 Diff
            {
                get => this._diff;
                set => this._diff = value;
            }

            public QueueItem(ActionString actionString, ActionEditorActionParameters? actionParameters, Int32 diff)
            {
                this.ActionString = actionString;
                this.Diff = diff;
                this.ActionParameters = actionParameters;
            }

            /// <summary>
            /// Compares with ActionString.Equals and with IsSameAs on the parameter sets;
            /// EnqueueOrUpdate uses this pair as its merge key.
            /// </summary>
            public Boolean Equals(ActionString actionString, ActionEditorActionParameters? actionParameters)
                => this.ActionString.Equals(actionString) && this.ActionParameters.IsSameAs(actionParameters);
        }

        private readonly String _pluginName;

        private readonly List<QueueItem> _queue = new List<QueueItem>();

        private readonly BackgroundTask _backgroundTask;

        private readonly Int32 _maxQueueSize;
        private readonly Int32 _minDequeueLag;
        private readonly Timer _dequeueTimer;
        /// <summary>
        /// A tick count from Environment.TickCount64, in milliseconds, before which no immediate
        /// signal is sent; it stays zero until the first throttled enqueue.
        /// </summary>
        private Int64 _nextDequeueTime;

        public PluginAdjustmentQueue(String pluginName, Action action, Int32 maxQueueSize, Int32 minDequeueLag)
        {
            this._pluginName = pluginName;
            // A size below one is raised to one, so the queue always accepts at least one item.
            this._maxQueueSize = Math.Max(maxQueueSize, 1);
            this._minDequeueLag = minDequeueLag;

            this._dequeueTimer = new Timer();
            this._dequeueTimer.Elapsed += this.OnDequeueTimerElapsed;
            // A one-shot timer: each start fires once, and EnqueueOrUpdate restarts it only when
            // it is not already running.
            this._dequeueTimer.AutoReset = false;

            this._backgroundTask = new BackgroundTask(action, $"BackgroundTask {this._pluginName}");
        }

        public void Dispose()
        {
            this.Stop();
            this._dequeueTimer.Dispose();
            this._backgroundTask.Dispose();
            this._dequeueTimer.Elapsed -= this.OnDequeueTimerElapsed;
        }

        public void Stop()
        {
            this._backgroundTask.Stop();
            this._dequeueTimer.Stop();

            lock (this._queue)
            {
                this._queue.Clear();
            }
        }

        public Int32 Count
        {
            get
            {
                lock (this._queue)
                {
                    return this._queue.Count;
                }
            }
        }

        public void EnqueueOrUpdate(ActionString actionString, ActionEditorActionParameters? actionParameters, Int32 diff)
        {
            // A null action or a zero turn changes nothing, so it is ignored.
            if (actionString is null || diff == 0)
            {
                return;
            }

            if (this._backgroundTask.IsRunning == false)
            {
                this._backgroundTask.Start();
            }

            lock (this._queue)
            {
                // Items are added only when no match exists, so each action-and-parameters pair
                // appears at most once. A match merges: +3 pending plus +2 becomes +5, and a later
                // -5 leaves a zero item that TryDequeue drops as stale.
                for (Int32 i = this._queue.Count - 1; i >= 0; i--)
                {
                    if (this._queue[i].Equals(actionString, actionParameters))
                    {
                        Tracer.Verbose($"EnqueueOrUpdate '{actionString}' Params {actionParameters?.Count} Diff +{diff}");
                        this._queue[i].Diff += diff;
                        return;
                    }
                }

                // When the queue already holds the maximum number of items, a turn that merges
                // nothing is discarded.
                if (this._queue.Count >= this._maxQueueSize)
                {
                    return;
                }

                Tracer.Verbose($"EnqueueNew '{actionString}' Params {actionParameters?.Count} Diff +{diff}");
                var queueItem = new QueueItem(actionString, actionParameters, diff);
                this._queue.Add(queueItem);
            }

            // Example with minDequeueLag 100: an enqueue at tick 1000 finds no deadline, sets one
            // at 1100 and signals. One at 1040 sees 60 ms left, starts the timer for 60 ms and
            // returns. One at 1070 finds the timer running and returns. The timer signals at 1100,
            // and an enqueue at 1150 is past the deadline, so it moves it to 1250 and signals at
            // once. A lag of zero or less signals on every enqueue.
            if (this._minDequeueLag > 0)
            {
                var currentTickCount64 = Environment.TickCount64;
                if (this._nextDequeueTime > 0)
                {
                    var timeDiff = this._nextDequeueTime - currentTickCount64;
                    if (timeDiff > 0)
                    {
                        if (!this._dequeueTimer.Enabled)
                        {
                            this._dequeueTimer.Interval = timeDiff;
                            this._dequeueTimer.Start();
                        }

                        return;
                    }
                }

                this._nextDequeueTime = (currentTickCount64 + this._minDequeueLag);
            }

            this._backgroundTask.Signal();
        }

        private void OnDequeueTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            this._dequeueTimer.Stop();
            // Sends the signal that throttled enqueues held back; the items they queued or merged
            // are still waiting.
            this._backgroundTask.Signal();
        }

        public Boolean TryDequeue(out ActionString? actionString, out ActionEditorActionParameters? actionParameters, out Int32 diff)
        {
            lock (this._queue)
            {
                // Takes the oldest item first. Items whose merged Diff reached zero are removed
                // and skipped, so a call returns either a real step or false.
                while (this._queue.Count > 0)
                {
                    var queueItem = this._queue[0];
                    this._queue.RemoveAt(0);
                    if (queueItem.Diff == 0)
                    {
                        Tracer.Verbose($"Stale '{queueItem.ActionString}' Params {queueItem.ActionParameters?.Count} Diff {queueItem.Diff}");
                        continue;
                    }
                    Tracer.Verbose($"Dequeue '{queueItem.ActionString}' Params {queueItem.ActionParameters?.Count} Diff {queueItem.Diff}");

                    actionString = queueItem.ActionString;
                    actionParameters = queueItem.ActionParameters;
                    diff = queueItem.Diff;
                    return true;
                }
            }

            // On an empty queue the outputs are null and 0 and the result is false.
            actionString = null;
            actionParameters = null;
            diff = 0;
            return false;
        }

        /// <summary>
        /// Dequeues like the three-output form but reports true only when the item had no
        /// parameters. An item that has parameters is still removed from the queue, and the result
        /// is false.
        /// </summary>
        public Boolean TryDequeue(out ActionString? actionString, out Int32 diff)
            => this.TryDequeue(out actionString, out var actionParameters, out diff) && actionParameters is null;
    }
}
