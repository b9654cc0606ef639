/*
 * Null-tolerant helpers for ConcurrentDictionary: bulk copy, removal that discards the removed
 * value, and lookups that fall back to a default. GetValueSafe goes through TryGetValueSafe, so
 * both treat a null dictionary or null key as a miss rather than throwing.
 */
namespace Zalbevan
{
    using global::System;
    using global::System.Collections.Concurrent;
    using global::System.Collections.Generic;
    
    public static class ConcurrentDictionaryExtensions
    {
        /// <summary>
        /// If either dictionary is null, nothing happens; otherwise each source pair is written
        /// through the indexer, so an existing key is overwritten with the source value.
        /// </summary>
        public static void AddRange<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> targetDictionary, IReadOnlyDictionary<TKey, TValue> sourceDictionary)
        {
            if (targetDictionary is null || sourceDictionary is null)
            {
                return;
            }
            
            foreach (KeyValuePair<TKey, TValue> sourceItem in sourceDictionary)
            {
                targetDictionary[sourceItem.Key] = sourceItem.Value;
            }
        }
        
        public static Boolean Remove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryRemove(key, out _);
        }
        
        /// <summary>
        /// Returns defaultValue whenever TryGetValueSafe reports a miss, including a null
        /// dictionary or key.
        /// </summary>
        public static TValue GetValueSafe<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValueSafe(key, out var value) ? value : defaultValue;
        }
        
        public static Boolean TryGetValueSafe<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, out TValue value)
        {
            // Assigned first so the out value is default when the checks below stop early.
            value = default;
            // The null checks run before TryGetValue, so a null key yields false instead of the
            // exception TryGetValue throws for null keys.
            return !(dictionary is null || key is null) && dictionary.TryGetValue(key, out value);
        }
    }
}
