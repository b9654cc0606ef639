/*
 * Keeps key/value pairs in a ConcurrentDictionary bounded to a set item count, evicting in the
 * order keys were first added. A queue records each new key as AddOrUpdate inserts it. When the
 * queue is full, AddOrUpdate dequeues and deletes the oldest keys before inserting. Every
 * operation except Count and enumeration runs under one semaphore, so the dictionary and the queue
 * change together.
 */
namespace Zalbevan
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// A very fast cache that is using a dictionary for storing items.
    /// </summary>
    public class FastMemoryCache<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Static, so one semaphore is shared by every cache instance with the same TKey and
        /// TValue, and operations on different such caches wait on each other.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        private readonly ConcurrentDictionary<TKey, TValue> _cache;
        private readonly Int32 _maxNumberOfItems;

        /// <summary>
        /// Holds keys in the order they were first inserted; updating an existing key does not move
        /// it.
        /// </summary>
        private readonly ConcurrentQueue<TKey> _queue = new ConcurrentQueue<TKey>();

        /// <summary>
        /// Creates a new <see cref="FastMemoryCache{TKey, TValue}"/>.
        /// </summary>
        /// <param name="maxNumberOfItems">The maximum number of items in the cache. If the max it's exceeded the oldest added items get removed.</param>
        public FastMemoryCache(Int32 maxNumberOfItems)
        {
            // Called from the constructor before _maxNumberOfItems is assigned, so an override
            // must depend only on its parameter.
            this._cache = this.GetDictionary(maxNumberOfItems);
            this._maxNumberOfItems = maxNumberOfItems;
        }

        /// <summary>
        /// Gets a new <see cref="ConcurrentDictionary{TKey, TValue}"/>. Override to use a different comparer by default.
        /// </summary>
        /// <param name="maxNumberOfItems">The expected number of items that should be added to the dictionary.</param>
        /// <returns>A new <see cref="ConcurrentDictionary{TKey, TValue}"/> that will be used to store the items.</returns>
        protected virtual ConcurrentDictionary<TKey, TValue> GetDictionary(Int32 maxNumberOfItems) => new ConcurrentDictionary<TKey, TValue>(-1, maxNumberOfItems);

        /// <summary>
        /// Gets the number of items in the cache.
        /// </summary>
        public Int32 Count => this._cache.Count;

        /// <summary>
        /// Clears the cache by removing all the items.
        /// </summary>
        public void Clear()
        {
            _semaphore.Wait();
            try
            {
                this._cache.Clear();
                // Both are emptied under the lock, so the queue count starts again from zero
                // together with the dictionary.
                this._queue.Clear();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Tries to get the value with the specified key.
        /// </summary>
        public Boolean TryGetValue(TKey key, out TValue value)
        {
            _semaphore.Wait();

            try
            {
                return this._cache.TryGetValue(key, out value);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Adds or updates the specified key with the specified value.
        /// If the cache has reached max items the first added key and value is removed.
        /// </summary>
        public void AddOrUpdate(TKey key, TValue value)
        {
            _semaphore.Wait();

            try
            {
                // Only a key not yet present can push the cache past its limit; an update of an
                // existing key replaces the value without evicting anything.
                var isNewKey = !this._cache.ContainsKey(key);

                // Check if the cache has reached max items and then remove the oldest added keys
                while (isNewKey && this._queue.Count >= this._maxNumberOfItems)
                {
                    if (!this._queue.TryDequeue(out var oldestKey))
                    {
                        break;
                    }

                    this._cache.TryRemove(oldestKey, out _);
                }

                // The add factory returns the passed argument and the update factory returns the
                // new value, so value is stored either way without a captured closure.
                this._cache.AddOrUpdate(key, (_, v) => v, (k, v, nv) => nv, value);

                if (isNewKey)
                {
                    this._queue.Enqueue(key);
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Removes the value with the specified key.
        /// </summary>
        public Boolean Remove(TKey key) => this.Remove(key, out _);

        /// <summary>
        /// Removes the value with the specified key.
        /// </summary>
        public Boolean Remove(TKey key, out TValue value)
        {
            _semaphore.Wait();

            try
            {
                var removed = this._cache.TryRemove(key, out value);

                if (removed)
                {
                    // Drops the removed key from the queue, keeping the order of the other keys.
                    var count = this._queue.Count;
                    for (var i = 0; i < count && this._queue.TryDequeue(out var queuedKey); i++)
                    {
                        if (this._cache.ContainsKey(queuedKey))
                        {
                            this._queue.Enqueue(queuedKey);
                        }
                    }
                }

                return removed;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Reads the ConcurrentDictionary directly without the semaphore; its enumerator
            // tolerates concurrent writes but may or may not show them.
            foreach (var entry in this._cache)
            {
                yield return new KeyValuePair<TKey, TValue>(entry.Key, entry.Value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
