/*
 * Holds values under string keys that match regardless of case, since every public constructor
 * hands StringExtensions.StringComparerNoCase to the base Dictionary. GetValue reads a key with a
 * fallback. UpdateValues makes the key set match a supplied value sequence and calls
 * caller-supplied actions on each value it adds or removes.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Extensions to the Dictionary class.
    /// </summary>
    [Serializable]
    public class DictionaryNoCase<TValue> : Dictionary<String, TValue>
    {
        /// <summary>
        /// Default constructor using the StringComparerNoCase.
        /// </summary>
        public DictionaryNoCase() : base(StringExtensions.StringComparerNoCase)
        {
        }

        /// <summary>
        /// Protected constructor for deserialization.
        /// </summary>
        protected DictionaryNoCase(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        /// <summary>
        /// Initializes the dictionary that is empty and has the specified initial capacity using the StringComparerNoCase. 
        /// </summary>
        /// <param name="capacity">Capacity.</param>
        public DictionaryNoCase(Int32 capacity) : base(capacity, StringExtensions.StringComparerNoCase)
        {
        }

        /// <summary>
        /// Initializes the dictionary using the specified Dictionary and using the StringComparerNoCase.
        /// </summary>
        /// <param name="dictionary">Dictionary.</param>
        public DictionaryNoCase(IDictionary<String, TValue> dictionary) : base(dictionary, StringExtensions.StringComparerNoCase)
        {
        }

        /// <summary>
        /// Gets the value associated with the specified key or a default value if the key wasn't found.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Returns default value if the key isn't found.</returns>
        public TValue GetValue(String key, TValue defaultValue = default(TValue)) => this.TryGetValue(key, out var value) ? value : defaultValue;

        /// <summary>
        /// Updates an IEnumerable of values to the Dictionary.<br />
        /// First all new values are added to the Dictionary with add action. Then all keys that don't exist in the update values are removed together with remove action.
        /// Updating existing values is not handled, because the Dictionary can't have any extra values compared to update values.
        /// </summary>
        /// <param name="values">Values to update.</param>
        /// <param name="keyFunc">Function to get the key from the value.</param>
        /// <param name="addAction">Action to perform when adding a new value. Usually subscribe to Value's changed event.</param>
        /// <param name="removeAction">Action to perform when removing a value. Usually unsubscribe from Value's changed event.</param>
        public void UpdateValues(IEnumerable<TValue> values, Func<TValue, String> keyFunc, Action<TValue> addAction, Action<TValue> removeAction)
        {
            // Both arguments are checked before any entry changes; addAction and removeAction may
            // be null and are then skipped.
            values.CheckNullArgument(nameof(values));
            keyFunc.CheckNullArgument(nameof(keyFunc));

            foreach (var value in values)
            {
                var key = keyFunc(value);

                // A key already present, in any casing, keeps its stored value and key spelling
                // and gets no addAction; a key repeated within values is likewise added only once.
                if (this.ContainsKey(key))
                {
                    continue;
                }

                this[key] = value;

                if (addAction == null)
                {
                    continue;
                }

                addAction(value);
            }

            // Keys to drop are collected first and removed in a second pass. values is enumerated
            // again once per stored key, with keyFunc run again each time, so it must be a
            // sequence that can be read more than once. Example: with stored "a" and "B" and
            // values keyed "A" and "c", "c" is added and "B" is removed, leaving "a" with its old
            // value plus "c".
            var removeKeys = new List<String>();
            foreach (var key in this.Keys)
            {
                if (!values.Any(a => keyFunc(a).EqualsNoCase(key)))
                {
                    removeKeys.Add(key);
                }
            }

            foreach (var key in removeKeys)
            {
                // The value is read before removal so removeAction receives the stored instance; a
                // key no longer found is skipped.
                if (!this.TryGetValueSafe<String, TValue>(key, out var value))
                {
                    continue;
                }

                this.Remove(key);

                if (removeAction != null)
                {
                    removeAction(value);
                }
            }
        }
    }
}
