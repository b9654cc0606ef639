/*
 * Keeps at most a fixed number of entries in a concurrent dictionary, with a queue recording each
 * key's insertion order so AddOrUpdate can drop the oldest keys before inserting. Lookups,
 * removals, clears and inserts all hold one semaphore, so the dictionary and queue change
 * together. Enumeration reads the dictionary without it. A subclass can supply the dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Zalbevan
{
    // Optimized version of System.Runtime.Caching MemoryCache class
    public class FastMemoryCache<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Static, so one semaphore is shared by every cache of the same closed generic type, and
        /// calls on separate caches of that type wait on each other.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        private readonly ConcurrentDictionary<TKey, TValue> _dictionary;
        /// <summary>
        /// Holds each key once, in first-insertion order; updates never move a key, so eviction
        /// follows insertion age, not last use.
        /// </summary>
        private readonly ConcurrentQueue<TKey> _keys = new ConcurrentQueue<TKey>();
        private readonly int _maximumNumberOfItems;

        public FastMemoryCache(int maxNumberOfItems)
        {
            // This virtual call runs before a derived constructor body, so an override must not
            // rely on derived-class fields.
            this._dictionary = this.GetDictionary(maxNumberOfItems);
            this._maximumNumberOfItems = maxNumberOfItems;
        }

		protected virtual ConcurrentDictionary<TKey, TValue> GetDictionary(Int32 maxNumberOfItems)
        {
            // -1 selects the default concurrency level; the item limit only sets initial capacity.
            return new ConcurrentDictionary<TKey, TValue>(-1, maxNumberOfItems);
        }

        public Int32 Count => this._dictionary.Count;

        public void Clear()
        {
            _semaphore.Wait();
            try
            {
                this._dictionary.Clear();
                this._keys.Clear();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public Boolean TryGetValue(TKey key, out TValue value)
        {
            _semaphore.Wait();
            try
            {
                return this._dictionary.TryGetValue(key, out value);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public void AddOrUpdate(TKey key, TValue value)
        {
            _semaphore.Wait();
            try
            {
                // Runs before the key is checked. With a limit of 3 and a, b, c queued, adding d
                // and updating b both dequeue a and drop its entry.
                while (this._keys.Count >= this._maximumNumberOfItems)
                {
                    if (this._keys.TryDequeue(out var keyToRemove))
                    {
                        this._dictionary.TryRemove(keyToRemove, out _);
                    }
                }

                // Checked before the insert so only a key not yet present is queued.
                var isNewKey = !this._dictionary.ContainsKey(key);

                this._dictionary.AddOrUpdate(key, (k, v) => v, (k, v1, v2) => v2, value);

                if (isNewKey)
                {
                    this._keys.Enqueue(key);
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public Boolean Remove(TKey key)
        {
            return this.Remove(key, out _);
        }

        public Boolean Remove(TKey key, out TValue value)
        {
            _semaphore.Wait();
            try
            {
                var removed = this._dictionary.TryRemove(key, out value);

                if (removed)
                {
                    // Drops the removed key from the queue, keeping the order of the other keys.
                    var count = this._keys.Count;
                    for (var i = 0; i < count && this._keys.TryDequeue(out var queuedKey); i++)
                    {
                        if (this._dictionary.ContainsKey(queuedKey))
                        {
                            this._keys.Enqueue(queuedKey);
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

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (var item in this._dictionary)
            {
                yield return new KeyValuePair<TKey, TValue>(item.Key, item.Value);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public class FastMemoryCacheNoCase<TValue> : FastMemoryCache<string, TValue>
    {
        public FastMemoryCacheNoCase(Int32 maxNumberOfItems) : base(maxNumberOfItems)
        {
        }

        protected override ConcurrentDictionary<String, TValue> GetDictionary(Int32 maxNumberOfItems)
        {
            // Keys are matched through StringExtensions.StringComparerNoCase, and the queue keeps
            // each key in the spelling first added.
            return new ConcurrentDictionary<String, TValue>(-1, maxNumberOfItems, StringExtensions.StringComparerNoCase);
        }
    }
}
