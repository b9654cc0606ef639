/*
 * Processes items one at a time on a BackgroundTask's loop thread, over a ConcurrentQueueEx that
 * also takes head insertion and replacement of matching items. Each method that adds work signals
 * the task afterwards. The loop then drains the queue through QueueThreadProc until TryDequeue
 * fails. Stop discards pending items, so a restarted queue begins empty.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    public sealed class BackgroundQueueEx<T> : IDisposable
    {
        private readonly BackgroundTask _queueTask;
        private readonly ConcurrentQueueEx<T> _queue = new ConcurrentQueueEx<T>();
        private readonly Action<T> _onQueueItemAction;
        private readonly String _name;

        public BackgroundQueueEx(Action<T> action, String name)
        {
            _onQueueItemAction = action;
            // Null becomes an empty string only for trace messages; the raw name is still passed
            // to the BackgroundTask.
            _name = name ?? "";
            _queueTask = new BackgroundTask(action: this.QueueThreadProc, name);
        }

        public void Dispose()
        {
            this.Stop();
            _queueTask.Dispose();
        }

        public void Start()
        {
            _queueTask.Start();
        }

        public void Stop()
        {
            _queueTask.Stop();
            // The queue is cleared after the task stop, so pending items are dropped rather than
            // kept for the next Start. If the stop timed out, the running drain finds the queue
            // empty after its current item and exits.
            this.Clear();
        }

        public void Clear()
        {
            _queue.Clear();
        }

        public void Enqueue(T item)
        {
            _queue.Enqueue(item);
            _queueTask.Signal();
        }

        public void RemoveAndEnqueue(T item, Predicate<T> match)
        {
            _queue.RemoveAndEnqueue(item, match);
            _queueTask.Signal();
        }

        public Boolean EnqueueEx(T item, Func<List<T>, T, Boolean> action)
        {
            // The task is signalled only when ConcurrentQueueEx reports true, and that same result
            // is returned.
            if (_queue.EnqueueEx(item, action))
            {
                _queueTask.Signal();
                return true;
            }
            return false;
        }

        public void AddToHead(T item)
        {
            _queue.AddToHead(item);
            _queueTask.Signal();
        }

        public void RemoveAndAddToHead(T item, Predicate<T> match)
        {
            _queue.RemoveAndAddToHead(item, match);
            _queueTask.Signal();
        }

        private void QueueThreadProc()
        {
            Tracer.Verbose($"Queue ({_name}) thread living");
            while (true)
            {
                if (!_queue.TryDequeue(out var item, out var current))
                {
                    Tracer.Verbose($"Queue ({_name}) thread exit");
                    break;
                }

                // current is the count TryDequeue reported along with the item, not a second read
                // of the queue.
                Tracer.Verbose($"Queue ({_name}) thread remove [still {current} items in queue]");

                try
                {
                    // An exception from the action is logged, and draining continues with the next
                    // item.
                    _onQueueItemAction?.Invoke(item);
                }
                catch (System.Exception e)
                {
                    Tracer.Warning(e, $"Queue ({_name}) thread exception");
                }
            }
        }
    }
}
