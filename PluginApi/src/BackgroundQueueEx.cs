/*
 * The same drain-until-empty worker as BackgroundQueue, but over a ConcurrentQueueEx that also
 * supports head insertion, replacement by predicate and conditional enqueueing. Every mutating
 * call forwards to the queue and then signals the BackgroundTask. Stop also clears pending items,
 * and Dispose stops before disposing.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    public sealed class BackgroundQueueEx<T> : IDisposable
    {
        private readonly ConcurrentQueueEx<T> _queue = new ConcurrentQueueEx<T>();
        private readonly BackgroundTask _backgroundTask;
        private readonly Action<T> _action;
        private readonly String _name;

        public BackgroundQueueEx(Action<T> action, String name)
        {
            _action = action;
            // Null becomes an empty string only for log text; the BackgroundTask still receives
            // the name as passed.
            _name = name ?? "";

            _backgroundTask = new BackgroundTask(QueueThreadProc, name);
        }

        public void Dispose()
        {
            Stop();
            _backgroundTask.Dispose();
        }

        public void Start()
        {
            _backgroundTask.Start();
        }

        public void Stop()
        {
            _backgroundTask.Stop();

            // Cleared after stopping, so items left at stop time are never processed and a later
            // Start begins with an empty queue.
            Clear();
        }

        public void Clear()
        {
            _queue.Clear();
        }

        public void Enqueue(T item)
        {
            _queue.Enqueue(item);
            _backgroundTask.Signal();
        }

        public void RemoveAndEnqueue(T item, Predicate<T> match)
        {
            _queue.RemoveAndEnqueue(item, match);
            _backgroundTask.Signal();
        }

        public Boolean EnqueueEx(T item, Func<List<T>, T, Boolean> action)
        {
            // The worker is signalled only when ConcurrentQueueEx.EnqueueEx returns true, and that
            // result goes back to the caller, so a false result leaves the worker unsignalled.
            if (_queue.EnqueueEx(item, action))
            {
                _backgroundTask.Signal();
                return true;
            }

            return false;
        }

        public void AddToHead(T item)
        {
            _queue.AddToHead(item);
            _backgroundTask.Signal();
        }

        public void RemoveAndAddToHead(T item, Predicate<T> match)
        {
            _queue.RemoveAndAddToHead(item, match);
            _backgroundTask.Signal();
        }

        private void QueueThreadProc()
        {
            Tracer.Verbose($"BackgroundQueue.{_name} Thread Start");

            while (true)
            {
                // TryDequeue returns the count together with the item, so the logged figure comes
                // from the same call rather than from a second read.
                if (!_queue.TryDequeue(out var item, out var count))
                {
                    // Reached the end of the queue
                    Tracer.Verbose($"BackgroundQueue.{_name} Thread End");
                    return;
                }

                Tracer.Verbose($"BackgroundQueue.{_name} Queue Count After Enqueue: {count}");

                // An exception from one item is logged and the loop continues with the next item.
                try
                {
                    // Got something to process
                    _action?.Invoke(item);
                }
                catch (Exception ex)
                {
                    Tracer.Warning(ex, $"BackgroundQueue.{_name} invoke failed");
                }

            }
        }
    }
}
