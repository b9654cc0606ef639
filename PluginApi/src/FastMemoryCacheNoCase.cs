namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// A very fast cache that is using <see cref="StringExtensions.StringComparerNoCase"/>.
    /// </summary>
    public class FastMemoryCacheNoCase<TValue> : FastMemoryCache<String, TValue>
    {
        /// <summary>
        /// Creates a new <see cref="FastMemoryCache{TKey, TValue}"/>.
        /// </summary>
        /// <param name="maxNumberOfItems">The maximum number of items in the cache. If the max it's exceeded the oldest added items get removed.</param>
        public FastMemoryCacheNoCase(Int32 maxNumberOfItems) : base(maxNumberOfItems)
        {
        }

        /// <summary>
        /// Gets a new <see cref="ConcurrentDictionary{TKey, TValue}"/> using <see cref="StringExtensions.StringComparerNoCase"/>.
        /// </summary>
        /// <param name="maxNumberOfItems">The expected number of items that should be added to the dictionary.</param>
        /// <returns>A new <see cref="ConcurrentDictionary{TKey, TValue}"/> that will be used to store the items.</returns>
        protected override ConcurrentDictionary<String, TValue> GetDictionary(Int32 maxNumberOfItems) => new ConcurrentDictionary<String, TValue>(-1, maxNumberOfItems, StringExtensions.StringComparerNoCase);
    }
}
