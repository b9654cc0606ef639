/*
 * Runs a caller-supplied action on each queued item, one at a time, on a BackgroundTask's loop
 * thread. Enqueue adds the item and then signals the task. The loop calls QueueThreadProc, which
 * drains the queue until it is empty and then goes back to waiting. Stop leaves pending items
 * queued.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;

    public sealed class BackgroundQueue<T> : IDisposable
    {
        private readonly BackgroundTask _queueTask;
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        private readonly Action<T> _onQueueItemAction;
        private readonly String _name;

        public BackgroundQueue(Action<T> action, String ownerName)
        {
            _onQueueItemAction = action;
            _queueTask = new BackgroundTask(action: this.QueueThreadProc, ownerName: ownerName);
            _name = ownerName;
        }

        public void Dispose()
        {
            _queueTask.Dispose();
        }

        public void Start()
        {
            _queueTask.Start();
        }

        public void Stop()
        {
            _queueTask.Stop();
        }

        public Boolean IsEmpty()
        {
            return _queue.IsEmpty;
        }

        public Int32 Count
        {
            get
            {
                return _queue.Count;
            }
        }

        public void Enqueue(T item)
        {
            // The item goes in before the signal, so the drain that the signal wakes finds it.
            _queue.Enqueue(item);
            _queueTask.Signal();
        }

        private void QueueThreadProc()
        {
            Tracer.Verbose("Queue (" + _name + ") thread enter");
            while (true)
            {
                // Draining ends at the first empty read. An item added after that sets the signal
                // again, so the loop runs this method once more.
                if (!_queue.TryDequeue(out var item))
                {
                    Tracer.Verbose("Queue (" + _name + ") thread exit");
                    break;
                }

                Tracer.Verbose($"Queue (" + _name + $") thread remove [current queue size is {_queue.Count}]");

                try
                {
                    // A throwing action loses only that item, and the drain goes on. With a null
                    // action, items are dequeued and dropped.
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
