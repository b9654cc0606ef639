/*
 * Processes items one at a time on a BackgroundTask's loop thread through a ConcurrentQueueUnique.
 * The queue is built with a comparison delegate that defaults to
 * ConcurrentQueueUniqueComparison.Default. Enqueue adds an item and then signals, and the loop
 * drains the queue through QueueThreadProc. Clear and Remove only take items out, so they send no
 * signal.
 */
namespace Zalbevan
{
    using System;

    public sealed class BackgroundQueueUnique<T> : IDisposable
    {
        private readonly BackgroundTask _queueTask;
        private readonly ConcurrentQueueUnique<T> _queue;
        private readonly Action<T> _onQueueItemAction;
        private readonly String _name;

        public BackgroundQueueUnique(Action<T> action, String ownerName): this(action, ownerName, ConcurrentQueueUniqueComparison.Default)
        {
        }

        public BackgroundQueueUnique(Action<T> action, String ownerName, Func<T, T, Boolean> compareAction)
        {
            _onQueueItemAction = action;
            _queueTask = new BackgroundTask(action: this.QueueThreadProc, ownerName: ownerName);
            _name = ownerName;
            // Creating the queue after the task works because QueueThreadProc cannot run before
            // Start.
            _queue = new ConcurrentQueueUnique<T>(compareAction);
        }

        public void Dispose()
        {
            // The task goes first, so its loop is asked to stop before the queue is disposed.
            _queueTask.Dispose();
            _queue.Dispose();
        }

        public void Start()
        {
            _queueTask.Start();
        }

        public void Stop()
        {
            _queueTask.Stop();
        }

        public void Enqueue(T item)
        {
            _queue.Enqueue(item);
            _queueTask.Signal();
        }

        public void Clear()
        {
            _queue.Clear();
        }

        public void Remove(Predicate<T> match)
        {
            _queue.Remove(match);
        }

        private void QueueThreadProc()
        {
            Tracer.Verbose("Queue (" + _name + ") thread enter");
            while (true)
            {
                if (!_queue.TryDequeue(out var item))
                {
                    Tracer.Verbose("Queue (" + _name + ") thread exit");
                    break;
                }

                // The logged size is a separate read after the removal, so concurrent enqueues can
                // make it differ from the size at dequeue time.
                Tracer.Verbose($"Queue (" + _name + $") thread remove [current queue size is {_queue.Count}]");

                try
                {
                    // An exception from the action is logged, and the drain continues with the
                    // next item.
                    _onQueueItemAction?.Invoke(item);
                }
                catch (System.Exception e)
                {
                    Tracer.Warning(e, "Queue (" + _name + ") thread exception");
                }
            }
        }
    }
}
