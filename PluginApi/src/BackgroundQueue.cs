/*
 * Runs a caller-supplied action on each queued item, one at a time, on a BackgroundTask thread.
 * Enqueue adds to a thread-safe queue and then signals the task. The thread proc drains items
 * until the queue is empty and then returns.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;

    public sealed class BackgroundQueue<T> : IDisposable
    {
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        private readonly BackgroundTask _backgroundTask;
        private readonly Action<T> _action;
        private readonly string _ownerName;

        public BackgroundQueue(Action<T> action, String ownerName)
        {
            _action = action;
            _ownerName = ownerName;

            _backgroundTask = new BackgroundTask(QueueThreadProc, ownerName);
        }

        public void Dispose()
        {
            _backgroundTask.Dispose();
        }

        public void Start()
        {
            _backgroundTask.Start();
        }

        public void Stop()
        {
            _backgroundTask.Stop();
        }

        public bool IsEmpty() => _queue.IsEmpty;

        public Int32 Count => _queue.Count;

        public void Enqueue(T item)
        {
            _queue.Enqueue(item);
            // The item is enqueued before the signal, so a run triggered by this signal can
            // already dequeue it.
            _backgroundTask.Signal();
        }

        private void QueueThreadProc()
        {
            Tracer.Verbose($"BackgroundQueue.{_ownerName} Thread Start");

            while (true)
            {
                if (!_queue.TryDequeue(out var item))
                {
                    // Reached the end of the queue
                    Tracer.Verbose($"BackgroundQueue.{_ownerName} Thread End");
                    return;
                }

                // Logged after the dequeue, so with three items queued the first pass reports 2.
                Tracer.Verbose($"BackgroundQueue.{_ownerName} Queue Count: {_queue.Count}");

                // Each item is wrapped separately, so an exception is logged and the loop moves to
                // the next item instead of ending the run; with a null action, items are dequeued
                // and dropped.
                try
                {
                    // Got something to process
                    _action?.Invoke(item);
                }
                catch (Exception ex)
                {
                    Tracer.Warning(ex, $"BackgroundQueue.{_ownerName} invoke failed");
                }

            }
        }
    }
}
