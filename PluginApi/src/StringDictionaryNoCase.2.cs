/*
 * A string-to-string dictionary that keeps the base class's key handling and adds a combined hash
 * over its contents.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    public class StringDictionaryNoCase : DictionaryNoCase<String>
    {
        public StringDictionaryNoCase() : base()
        {
        }

        public StringDictionaryNoCase(Int32 capacity) : base(capacity)
        {
        }

        public StringDictionaryNoCase(IDictionary<String, String> dictionary) : base(dictionary)
        {
        }

        protected StringDictionaryNoCase(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        /// <summary>
        /// Return an arithmetic sum of Knuth hashes of all keys and values in this dictionary.
        /// </summary>
        /// <returns>Knuth hash.</returns>
        public UInt64 GetKnuthHash()
        {
            // Addition is order-independent and wraps on overflow in the default unchecked
            // context, so enumeration order doesn't change the result; an empty dictionary yields
            // zero.
            var hash = (UInt64)0;

            foreach (var key in this.Keys)
            {
                hash += key.GetKnuthHash();
            }

            // Values are summed separately from keys, so swapping a key with its value gives the
            // same hash.
            foreach (var value in this.Values)
            {
                hash += value.GetKnuthHash();
            }

            return hash;
        }
    }
}
