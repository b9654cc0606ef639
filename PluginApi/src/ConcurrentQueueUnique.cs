/*
 * Keeps a thread-safe FIFO queue holding at most one copy of each item, with sameness decided by a
 * comparison delegate fixed at construction. Enqueue first strips every queued item the delegate
 * matches and then appends, so re-adding an item moves it to the tail. Every member, reads
 * included, takes the write lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalbevan
{
    public sealed class ConcurrentQueueUnique<T> : IDisposable
    {
        private readonly ReaderWriterLockSlim _lock;
        private readonly List<T> _queue;
        private readonly Func<T, T, Boolean> _compareAction;

        /// <summary>
        /// Uses ConcurrentQueueUniqueComparison.Default, which compares items with Equals.
        /// </summary>
        public ConcurrentQueueUnique()
            : this(ConcurrentQueueUniqueComparison.Default)
        {
        }

        public ConcurrentQueueUnique(Func<T, T, Boolean> compareAction)
        {
            this._lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
            this._queue = new List<T>();
            this._compareAction = compareAction.CheckNullArgument(nameof(compareAction));
        }

        public void Dispose()
        {
            this.Clear();
            this._lock.Dispose();
        }

        public Int32 Count
        {
            get
            {
                try
                {
                    this._lock.EnterWriteLock();
                    return this._queue.Count;
                }
                finally { this._lock.ExitWriteLock(); }
            }
        }

        /// <summary>
        /// Reads Count through its own lock acquisition, so the answer can be stale by the time the
        /// caller acts on it.
        /// </summary>
        public Boolean IsEmpty => this.Count == 0;

        public void Clear()
        {
            try
            {
                this._lock.EnterWriteLock();
                this._queue.Clear();
            }
            finally { this._lock.ExitWriteLock(); }
        }

        public void Remove(Predicate<T> match)
        {
            try
            {
                this._lock.EnterWriteLock();
                this._queue.RemoveAll(match);
            }
            finally { this._lock.ExitWriteLock(); }
        }

        public void Enqueue(T item)
        {
            try
            {
                this._lock.EnterWriteLock();
                // Example with the default comparison: queue [A, B, C], Enqueue(B) removes B and
                // leaves [A, C, B].
                this.RemoveAll(item);
                this._queue.Add(item);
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
                    this._queue.RemoveAt(0);
                    return true;
                }

                item = default;
                return false;
            }
            finally { this._lock.ExitWriteLock(); }
        }

        private void RemoveAll(T item)
        {
            // Each RemoveItem call rescans from the start and removes one match, so the loop ends
            // only when no match remains.
            while (this.RemoveItem(item))
            {
                // loop
            }
        }

        private Boolean RemoveItem(T item)
        {
            for (var q = 0; q < this._queue.Count; q++)
            {
                // The new item is passed as the first argument and the queued item as the second.
                if (this._compareAction(item, this._queue[q]))
                {
                    this._queue.RemoveAt(q);
                    return true;
                }
            }

            return false;
        }
    }

    public static class ConcurrentQueueUniqueComparison
    {
        /// <summary>
        /// Calls Equals on the incoming item, so enqueuing a null reference into a non-empty queue
        /// throws NullReferenceException.
        /// </summary>
        public static Boolean Default<T>(T item1, T item2) => item1.Equals(item2);
    }
}
