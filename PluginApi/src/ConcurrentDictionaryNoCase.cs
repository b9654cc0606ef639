/*
 * Derives a concurrent dictionary with String keys in which every constructor hands the base class
 * the same key comparer, StringExtensions.StringComparerNoCase, so all lookups, adds and updates
 * match keys through that comparer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Zalbevan
{
    public class ConcurrentDictionaryNoCase<TValue> : ConcurrentDictionary<String, TValue>
    {
        public ConcurrentDictionaryNoCase()
            : base(StringExtensions.StringComparerNoCase)
        {
        }

        public ConcurrentDictionaryNoCase(Int32 concurrencyLevel, Int32 capacity)
            : base(concurrencyLevel, capacity, StringExtensions.StringComparerNoCase)
        {
        }

        public ConcurrentDictionaryNoCase(IDictionary<String, TValue> dictionary)
            : base(dictionary, StringExtensions.StringComparerNoCase)
        {
        }
    }
}
