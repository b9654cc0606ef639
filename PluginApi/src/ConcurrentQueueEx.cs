/*
 * Wraps a List in a ReaderWriterLockSlim to give a thread-safe FIFO queue that can also push to
 * the front, replace matching items, or run a caller-supplied edit under the lock. Every member
 * takes the write lock, so calls are fully serialized, and items leave only from index 0 through
 * TryDequeue.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalbevan
{
    public sealed class ConcurrentQueueEx<T> : IDisposable
    {
        /// <summary>
        /// Created with NoRecursion, so a delegate passed to RemoveAndEnqueue, RemoveAndAddToHead
        /// or EnqueueEx must not call back into this queue, because entering the write lock again
        /// throws LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock;
        private readonly List<T> _queue;

        public ConcurrentQueueEx()
        {
            this._lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
            this._queue = new List<T>();
        }

        /// <summary>
        /// Disposes only the lock, so any later call on the queue fails when it tries to take the
        /// disposed lock.
        /// </summary>
        public void Dispose() => this._lock.Dispose();

        public void Clear()
        {
            try
            {
                this._lock.EnterWriteLock();
                this._queue.Clear();
            }
            finally { this._lock.ExitWriteLock(); }
        }

        public void Enqueue(T item)
        {
            try
            {
                this._lock.EnterWriteLock();
                this._queue.Add(item);
            }
            finally { this._lock.ExitWriteLock(); }
        }

        public void AddToHead(T item)
        {
            try
            {
                this._lock.EnterWriteLock();
                this._queue.Insert(0, item);
            }
            finally { this._lock.ExitWriteLock(); }
        }

        public Boolean TryDequeue(out T item)
        {
            try
            {
                this._lock.EnterWriteLock();

                if (this._queue.Count > 0)
                {
                    item = this._queue[0];
                    // RemoveAt(0) shifts every remaining element, so each dequeue costs time
                    // proportional to the queue length.
                    this._queue.RemoveAt(0);
                    return true;
                }

                item = default;
                return false;
            }
            finally { this._lock.ExitWriteLock(); }
        }

        public Boolean TryDequeue(out T item, out Int32 itemsLeft)
        {
            try
            {
                this._lock.EnterWriteLock();

                if (this._queue.Count > 0)
                {
                    item = this._queue[0];
                    this._queue.RemoveAt(0);
                    // Counted after the removal: with three items queued, a successful call
                    // reports 2.
                    itemsLeft = this._queue.Count;
                    return true;
                }

                item = default;
                itemsLeft = 0;
                return false;
            }
            finally { this._lock.ExitWriteLock(); }
        }

        public void RemoveAndEnqueue(T item, Predicate<T> match)
        {
            try
            {
                this._lock.EnterWriteLock();
                // Removes every item the predicate matches before appending, so a newer item
                // replaces older equivalents and sits at the tail.
                this._queue.RemoveAll(match);
                this._queue.Add(item);
            }
            finally { this._lock.ExitWriteLock(); }
        }

        public void RemoveAndAddToHead(T item, Predicate<T> match)
        {
            try
            {
                this._lock.EnterWriteLock();
                this._queue.RemoveAll(match);
                this._queue.Insert(0, item);
            }
            finally { this._lock.ExitWriteLock(); }
        }

        public Boolean EnqueueEx(T item, Func<List<T>, T, Boolean> action)
        {
            try
            {
                this._lock.EnterWriteLock();
                // The action gets the live list and the item while the write lock is held and may
                // change the list freely; a null action counts as false. The result is true only
                // if the action returned true and the list is not empty afterwards.
                if (action?.Invoke(this._queue, item) == true)
                {
                    return this._queue.Count > 0;
                }
                else
                {
                    return false;
                }
            }
            finally { this._lock.ExitWriteLock(); }
        }
    }
}
