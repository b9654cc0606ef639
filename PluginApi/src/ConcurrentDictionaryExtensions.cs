/*
 * Wraps ConcurrentDictionary operations so that a null dictionary, a null key or a missing entry
 * gives a no-op, false or a caller-given default instead of an exception. GetValueSafe is built on
 * TryGetValueSafe.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    public static class ConcurrentDictionaryExtensions
    {
        public static void AddRange<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> targetDictionary, IReadOnlyDictionary<TKey, TValue> sourceDictionary)
        {
            if ((targetDictionary == null) || (sourceDictionary == null))
            {
                return;
            }

            foreach (var kvp in sourceDictionary)
            {
                // The indexer overwrites existing keys, so source values win. Each pair is written
                // on its own, so other threads can see a partly copied range.
                targetDictionary[kvp.Key] = kvp.Value;
            }
        }

        public static Boolean Remove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key) => dictionary.TryRemove(key, out _);

        public static TValue GetValueSafe<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue) => TryGetValueSafe(dictionary, key, out var value) ? value : defaultValue;

        public static Boolean TryGetValueSafe<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, out TValue value)
        {
            value = default;
            // A null key is turned away here because ConcurrentDictionary.TryGetValue throws on a
            // null key.
            if ((dictionary == null) || (key == null))
            {
                return false;
            }

            return dictionary.TryGetValue(key, out value);
        }
    }
}
