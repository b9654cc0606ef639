/*
 * Runs a caller-supplied action on each queued item, one at a time, on the thread of a
 * BackgroundTask. Enqueue puts the item into a ConcurrentQueueUnique built with the given
 * comparison and then signals the task. The task's loop calls QueueThreadProc, which drains the
 * queue until it is empty and returns, and the task then waits for the next signal. Items queued
 * before Start stay in the queue and leave the wait event set, so they are handled once Start
 * runs. Dispose stops the task before the queue is disposed.
 */
using System;
using System.Collections.Concurrent;

namespace Zalbevan
{
    /// <summary>
    /// Process the items on a background thread.
    /// The background thread runs continuously until you call Stop(). 
    /// </summary>
    public sealed class BackgroundQueueUnique<T> : IDisposable
    {
        private readonly BackgroundTask _queueBackgroundTask;
        /// <summary>
        /// Shared between callers of Enqueue, Clear and Remove and the background thread that
        /// dequeues.
        /// </summary>
        private readonly ConcurrentQueueUnique<T> _queue;
        private readonly Action<T> _queueAction;
        private readonly String _queueOwnerName;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundQueueUnique{T}" /> class.
        /// </summary>
        /// <param name="action">Action to work on items</param>
        /// <param name="ownerName">Parameter as used on BackgroundTask</param>
        public BackgroundQueueUnique(Action<T> action, String ownerName)
            : this(action, ownerName, ConcurrentQueueUniqueComparison.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundQueueUnique{T}" /> class.
        /// </summary>
        /// <param name="action">Action to work on items</param>
        /// <param name="ownerName">Parameter as used on BackgroundTask</param>
        /// <param name="compareAction">comparisment function</param>
        public BackgroundQueueUnique(Action<T> action, String ownerName, Func<T, T, Boolean> compareAction)
        {
            this._queueAction = action;
            this._queue = new ConcurrentQueueUnique<T>(compareAction);
            this._queueOwnerName = ownerName;
            // The task is built with one waiting event and wraps QueueThreadProc, so every signal
            // leads to one full pass over the queue.
            this._queueBackgroundTask = new BackgroundTask(this.QueueThreadProc, ownerName);
        }

        /// <summary>
        /// Releases allocated resources.
        /// </summary>
        public void Dispose()
        {
            this._queueBackgroundTask.Dispose();
            this._queue.Dispose();
        }

        /// <summary>
        /// Starts the queue processing.
        /// </summary>
        public void Start() => this._queueBackgroundTask.Start();

        /// <summary>
        /// Stops the queue processing.
        /// </summary>
        public void Stop() => this._queueBackgroundTask.Stop();

        /// <summary>
        /// Adds items to queue so that it will be processed sequentially in a background thread.
        /// </summary>
        public void Enqueue(T item)
        {
            // Queue first, then signal. In the reverse order the woken pass could find the queue
            // empty and stop before the item arrives, and the item would then wait for the next
            // Enqueue.
            this._queue.Enqueue(item);
            this._queueBackgroundTask.Signal();
        }

        /// <summary>
        /// Clears the queue.
        /// </summary>
        public void Clear() => this._queue.Clear();

        /// <summary>
        /// Removes the items that match the predicate from the queue.
        /// </summary>
        public void Remove(Predicate<T> match) => this._queue.Remove(match);

        /// <summary>
        /// Thread procedure which processes queued items.
        /// </summary>
        private void QueueThreadProc()
        {
            Tracer.Verbose($@"Starting QueueThreadProc. Name:""{this._queueOwnerName}""");

            while (true)
            {
                // An empty queue ends this pass only; the BackgroundTask loop keeps running and
                // calls this method again after the next signal.
                if (!this._queue.TryDequeue(out var item))
                {
                    Tracer.Verbose($@"Stopping QueueThreadProc. Name:""{this._queueOwnerName}""");
                    break;
                }

                // Count is read after the dequeue, so it shows the items still waiting behind the
                // current one.
                Tracer.Verbose($@"Loop: Owner=""{this._queueOwnerName}"" NumItems={this._queue.Count} Start");

                try
                {
                    // An exception from the action is logged and the loop goes on with the next
                    // item, so one failing item does not stop the queue.
                    this._queueAction?.Invoke(item);
                }
                catch (Exception exc)
                {
                    Tracer.Warning(exc, $@"Exception in QueueThreadProc. Name:""{this._queueOwnerName}""");
                }
            }
        }
    }
}
