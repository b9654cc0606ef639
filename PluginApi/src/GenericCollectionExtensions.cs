namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static partial class GenericCollectionExtensions
    {
        public static Boolean IsNullOrEmpty<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return (dictionary == null) || (dictionary.Count == 0);
        }

        public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> targetDictionary, IReadOnlyDictionary<TKey, TValue> sourceDictionary)
        {
            if ((targetDictionary == null) || (sourceDictionary == null))
            {
                return;
            }

            foreach (var keyValuePair in sourceDictionary)
            {
                // Keys already in the target are overwritten with the source value instead of
                // throwing on duplicates.
                targetDictionary[keyValuePair.Key] = keyValuePair.Value;
            }
        }

        public static void AddRange<TValue>(this Dictionary<String, TValue> dictionary, IEnumerable<TValue> items, Func<TValue, String> keyFunction)
        {
            if ((dictionary == null) || (items == null))
            {
                return;
            }

            foreach (var item in items)
            {
                var key = keyFunction(item);
                // When two items produce the same key, the later item replaces the earlier one.
                dictionary[key] = item;
            }
        }

        public static Int32 RemoveRange<TValue>(this Dictionary<String, TValue> dictionary, List<String> keys)
        {
            var keysRemoved = 0;

            if ((dictionary != null) && (keys != null))
            {
                foreach (var key in keys)
                {
                    // Keys that are missing or repeated are not counted. Keys ["a","a"] with "a"
                    // present returns 1.
                    if (dictionary.Remove(key))
                    {
                        keysRemoved++;
                    }
                }
            }

            return keysRemoved;
        }

        public static Int32 RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, Boolean> predicate)
        {
            if (dictionary == null)
            {
                return 0;
            }

            // Matches are copied to a list first so the dictionary is not changed while it is
            // being enumerated.
            var entriesToRemove = dictionary.Where(x => predicate(x)).ToList();
            var keysRemoved = 0;
            foreach (var entry in entriesToRemove)
            {
                // This removes by key-value pair, so an entry counts only if both its key and its
                // value still match.
                if (dictionary.Remove(entry))
                {
                    keysRemoved++;
                }
            }

            return keysRemoved;
        }

        public static void Sort<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                return;
            }

            // Ordering uses the default comparer for TKey, so a key type with no ordering throws
            // here before the dictionary is cleared.
            var tempDictionary = new SortedDictionary<TKey, TValue>(dictionary);
            // Entries are cleared and re-added in ascending key order; the dictionary's own
            // comparer is kept because the same instance is refilled.
            dictionary.Clear();
            foreach (var pair in tempDictionary)
            {
                dictionary[pair.Key] = pair.Value;
            }
        }

        public static void ForEach<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<TKey, TValue> action)
        {
            try
            {
                if ((dictionary == null) || (action == null))
                {
                    return;
                }

                // Iterates over a snapshot, so the action may add or remove entries without
                // breaking the loop. Entries added during the loop are not visited.
                var keyValuePairs = dictionary.ToArray();
                for (var i = 0; i < keyValuePairs.Length; ++i)
                {
                    var keyValuePair = keyValuePairs[i];
                    Helpers.TryExecuteAction(() => action(keyValuePair.Key, keyValuePair.Value));
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Method: GenericCollectionExtensions.ForEach");
            }
        }

        public static void ForEachKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<TKey> action)
        {
            dictionary.ForEach((key, _) => action(key));
        }

        public static void ForEachValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<TValue> action)
        {
            dictionary.ForEach((_, value) => action(value));
        }

        public static Boolean ContainsKeySafe<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            // The key null check stops Dictionary from throwing on a null key. It is always true
            // for value-type keys.
            return (dictionary != null) && (key != null) && dictionary.ContainsKey(key);
        }

        public static Boolean TryGetValueSafe<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, out TValue value)
        {
            value = default;
            // Value stays default when the dictionary or key is null.
            return (dictionary != null) && (key != null) && dictionary.TryGetValue(key, out value);
        }

        public static TValue GetValueSafe<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            // A stored value equal to default is still returned in preference to defaultValue.
            return dictionary.TryGetValueSafe(key, out var value)
                ? value
                : defaultValue;
        }

        public static Boolean TryGetAnyValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, out TValue value)
        {
            value = default;
            if ((dictionary == null) || (dictionary.Count == 0))
            {
                return false;
            }

            // Which value comes back depends on the dictionary's enumeration order. The result is
            // true even when the stored value is default.
            value = dictionary.Values.FirstOrDefault();
            return true;
        }

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary)
        {
            // The copy uses the default key comparer, not the source's. A case-insensitive source
            // becomes a case-sensitive copy.
            return dictionary.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Checks if a list has been instantiated and has items.
        /// </summary>
        public static Boolean IsNullOrEmpty<T>(this List<T> list)
        {
            return (list == null) || (list.Count == 0);
        }

        /// <summary>
        /// Converts a list of items into an array, or returns an empty array if the list has not been instantiated or has no items.
        /// </summary>
        public static T[] ToArrayOrEmpty<T>(this List<T> list)
        {
            return list?.ToArray() ?? Array.Empty<T>();
        }

        /// <summary>
        /// If the item index exists in the list, insert the item at that location, otherwise append it at the end of the list.
        /// </summary>
        public static void InsertOrAdd<T>(this List<T> list, Int32 index, T item)
        {
            if (list == null)
            {
                return;
            }

            // A negative index appends instead of throwing.
            if (index < 0)
            {
                list.Add(item);
            }
            else if (index < list.Count)
            {
                list.Insert(index, item);
            }
            else
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Swaps two items in the list as long as both indexes exist in the list.
        /// </summary>
        public static void Swap<T>(this List<T> list, Int32 index1, Int32 index2)
        {
            // Indexes are not range-checked here, so an out-of-range index throws from the list
            // indexer.
            list.CheckNullArgument(nameof(list));
            var item = list[index1];
            list[index1] = list[index2];
            list[index2] = item;
        }

        /// <summary>
        /// Returns a value from the list corresponding to an index (if success is TRUE).
        /// </summary>
        public static Boolean TryGetValue<T>(this List<T> list, Int32 index, out T value)
        {
            if (list == null || index < 0 || index >= list.Count)
            {
                value = default;
                return false;
            }

            value = list[index];
            return true;
        }

        /// <summary>
        /// Returns a value from the list corresponding to an index, or the default value (if success is FALSE).
        /// </summary>
        public static T GetValue<T>(this List<T> list, Int32 index, T defaultValue)
        {
            return list.TryGetValue(index, out var value)
                ? value
                : defaultValue;
        }

        /// <summary>
        /// Checks if a string exists in a list by comparing the strings without checking for case differences (i.e. Ordinal CaseInsensitive).
        /// </summary>
        public static Boolean ContainsNoCase(this List<String> stringList, String stringToFind)
        {
            return stringList?.Contains(stringToFind, StringComparer.OrdinalIgnoreCase) ?? false;
        }

        public static Int32 RemoveNoCase(this List<String> stringList, String stringToFind)
        {
            // Returns the number of entries removed, or 0 for a null list.
            return stringList?.RemoveAll(x => x.EqualsNoCase(stringToFind)) ?? 0;
        }

        /// <summary>
        /// Gets the index of the first occurrence of a string in a list by comparing the strings without checking for case differences (i.e. Ordinal CaseInsensitive).
        /// </summary>
        /// <returns>Index of item if found, otherwise -1 if not found</returns>
        public static Int32 IndexOfNoCase(this List<String> stringList, String stringToFind)
        {
            // A null list also gives -1, the same as not found.
            return stringList?.FindIndex(x => x.EqualsNoCase(stringToFind)) ?? -1;
        }

        /// <summary>
        /// Adds a string to a list, but only if it doesn't already exist in the list by comparing the strings without checking for case differences (i.e. Ordinal CaseInsensitive).
        /// </summary>
        /// <returns>True if item is added to list, otherwise false if it already exists</returns>
        public static Boolean AddUniqueNoCase(this List<String> stringList, String stringToAdd)
        {
            if (stringList.ContainsNoCase(stringToAdd))
            {
                return false;
            }

            stringList.Add(stringToAdd);
            return true;
        }

        /// <summary>
        /// Case-sensitive counterpart of AddUniqueNoCase: "A" and "a" are different strings here.
        /// </summary>
        /// <returns>True if item is added to list, otherwise false if it already exists</returns>
        public static Boolean AddUnique(this List<String> stringList, String stringToAdd)
        {
            if (stringList.Contains(stringToAdd))
            {
                return false;
            }

            stringList.Add(stringToAdd);
            return true;
        }

        public static Int32 AddRangeUnique(this List<String> stringList, IEnumerable<String> stringsToAdd)
        {
            if (stringsToAdd == null)
            {
                return 0;
            }

            var count = 0;
            foreach (var stringToAdd in stringsToAdd)
            {
                if (stringList.AddUnique(stringToAdd))
                {
                    ++count;
                }
            }

            // Counts only strings that AddUnique reported as added.
            return count;
        }

        public static Int32 AddRangeUniqueNoCase(this List<String> stringList, IEnumerable<String> stringsToAdd)
        {
            if (stringsToAdd == null)
            {
                return 0;
            }

            var count = 0;
            foreach (var stringToAdd in stringsToAdd)
            {
                // Each string is checked against entries added earlier in the same call, so
                // ["A","a"] adds only one and returns 1.
                if (stringList.AddUniqueNoCase(stringToAdd))
                {
                    ++count;
                }
            }

            return count;
        }

        public static Boolean ContainsNoCase(this List<String> stringList, Enum enumValue)
        {
            // The enum is matched by its ToString() name. A flag combination gives comma-separated
            // names, and an undefined value gives its number.
            return stringList.ContainsNoCase(enumValue.ToString());
        }

        public static Int32 RemoveNoCase(this List<String> stringList, Enum enumValue)
        {
            return stringList.RemoveNoCase(enumValue.ToString());
        }

        public static Int32 IndexOfNoCase(this List<String> stringList, Enum enumValue)
        {
            return stringList.IndexOfNoCase(enumValue.ToString());
        }

        public static Boolean AddUniqueNoCase(this List<String> stringList, Enum enumValue)
        {
            return stringList.AddUniqueNoCase(enumValue.ToString());
        }

        public static Boolean IsEqualTo(this IEnumerable<String> list1, IEnumerable<String> list2)
        {
            // Except removes duplicates and ignores order, so this is set equality: ["a","a","b"]
            // equals ["b","a"].
            var inListOneButNotListTwo = list1.Except(list2);
            var inListTwoButNotListOne = list2.Except(list1);
            return !inListOneButNotListTwo.Any() && !inListTwoButNotListOne.Any();
        }

        public static Boolean IsEqualToNoCase(this IEnumerable<String> list1, IEnumerable<String> list2)
        {
            var inListOneButNotListTwo = list1.Except(list2, StringExtensions.StringComparerNoCase);
            var inListTwoButNotListOne = list2.Except(list1, StringExtensions.StringComparerNoCase);
            return !inListOneButNotListTwo.Any() && !inListTwoButNotListOne.Any();
        }
    }
}
