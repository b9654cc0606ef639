/*
 * Wraps a string-keyed Dictionary whose constructors all pass
 * StringExtensions.StringComparerNoCase, apart from the serialization constructor. GetValue falls
 * back to a default value. UpdateValues brings the dictionary in line with a given sequence of
 * items.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A dictionary (hash map) that compares the keys using a case-insensitive IEqualityComparer implementation.
    /// </summary>
    /// <typeparam name="TValue">Value type.</typeparam>
    [Serializable]
    public class DictionaryNoCase<TValue> : Dictionary<String, TValue>
    {
        public DictionaryNoCase()
            : base(StringExtensions.StringComparerNoCase)
        { }

        public DictionaryNoCase(Int32 capacity)
            : base(capacity, StringExtensions.StringComparerNoCase)
        { }

        public DictionaryNoCase(IDictionary<String, TValue> dictionary)
            : base(dictionary, StringExtensions.StringComparerNoCase)
        { }

        protected DictionaryNoCase(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        { }

        public TValue GetValue(String key, TValue defaultValue = default)
        {
            return this.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Adds each item whose key is missing and calls addAction for it; items whose key already
        /// exists are not replaced, so among duplicate keys the first item wins. Then it removes
        /// every key that no item produces and calls removeAction for each. For example, keys {a,
        /// b} synced with items keyed {b, c} add c and remove a. The values sequence is enumerated
        /// once for each stored key, and keyFunc runs again each time.
        /// </summary>
        public void UpdateValues(IEnumerable<TValue> values, Func<TValue, String> keyFunc, Action<TValue> addAction, Action<TValue> removeAction)
        {
            values.CheckNullArgument(nameof(values));
            keyFunc.CheckNullArgument(nameof(keyFunc));

            String key;
            foreach (var item in values)
            {
                key = keyFunc(item);

                if (this.ContainsKey(key))
                {
                    continue;
                }

                this[key] = item;
                addAction?.Invoke(item);
            }

            // Keys are collected first because removing them while enumerating Keys would throw.
            var keysToRemove = new List<String>();
            foreach (var k in this.Keys)
            {
                var found = values.Any(v => keyFunc(v).EqualsNoCase(k));
                if (!found)
                {
                    keysToRemove.Add(k);
                }
            }

            foreach (var k in keysToRemove)
            {
                TValue item;
                if (this.TryGetValueSafe(k, out item))
                {
                    this.Remove(k);
                    removeAction?.Invoke(item);
                }
            }
        }
    }
}
