/*
 * Keeps a key-value cache whose size can be bounded by evicting the least recently used entry. Add
 * and TryGetValue both call PopUp, which moves the key to the front of a recency list. Add uses
 * PopUp's result to decide whether a new key must push out the entry at the back of that list.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    public class IndexedCache<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Any value of zero or below leaves Keys null, so recency is not tracked and nothing is
        /// evicted.
        /// </summary>
        private readonly int Capacity = -1;
        private readonly Dictionary<TKey, TValue> Dictionary;
        /// <summary>
        /// Most recently added or read key sits at index 0, and the oldest at the end.
        /// </summary>
        private readonly List<TKey> Keys;

        public int Count { get { return this.Dictionary.Count; } }
        
        public IndexedCache() : this(-1, null){}
        public IndexedCache(int capacity) : this(capacity, null){}
        public IndexedCache(int capacity, IEqualityComparer<TKey> comparer)
        {
            this.Capacity = capacity;
            this.Dictionary = (capacity > 0) ? new Dictionary<TKey, TValue>(capacity, comparer) : new Dictionary<TKey, TValue>(comparer);
            this.Keys = (capacity > 0) ? new List<TKey>(capacity): null;
        }
        
        public void Clear()
        {
            this.Dictionary.Clear();
            this.Keys?.Clear();
        }
        
        public void Add(TKey key, TValue value)
        {
            if (this.PopUp(key))
            {
                // PopUp has already inserted the new key, so the list is one longer than the
                // dictionary and its last item is the oldest. With capacity 2 and Keys [a,b],
                // adding c gives [c,a,b] and removes b.
                if (this.Dictionary.Count == this.Capacity)
                {
                    this.Dictionary.Remove(this.Keys[this.Keys.Count - 1]);
                    this.Keys.RemoveAt(this.Keys.Count - 1);
                }
            }
            this.Dictionary[key] = value;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (this.Dictionary.TryGetValue(key, out value))
            {
                this.PopUp(key);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the key was not in the list before; a key already at the front
        /// leaves the list unchanged.
        /// </summary>
        private bool PopUp(TKey key)
        {
            if (this.Keys != null)
            {
                var existed = false;
                if (this.Keys.Count > 0)
                {
                    if (!this.Dictionary.Comparer.Equals(this.Keys[0], key))
                    {
                        var index = this.Keys.FindIndex(k => this.Dictionary.Comparer.Equals(k, key));
                        existed = index >= 0;
                        if (existed)
                        {
                            this.Keys.RemoveAt(index);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                this.Keys.Insert(0, key);
                return !existed;
            }
            return false;
        }

        #region IEnumerable
        /// <summary>
        /// Items come in the dictionary's order, not in recency order.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => this.Dictionary.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.Dictionary.GetEnumerator();
        #endregion
    }
    
    public class IndexedCacheNoCase<TValue> : IndexedCache<string, TValue>
    {
        /// <summary>
        /// The no-case comparer is used both for dictionary lookups and for recency matching.
        /// </summary>
        public IndexedCacheNoCase() : base(-1, StringExtensions.StringComparerNoCase){}
        public IndexedCacheNoCase(int capacity) : base(capacity, StringExtensions.StringComparerNoCase){}
    }
}
