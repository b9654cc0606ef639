/*
 * Adds a content hash to a string dictionary by summing the GetKnuthHash of every key and every
 * value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalbevan
{
    [Serializable]
    public class StringDictionaryNoCase : DictionaryNoCase<String>
    {
        public StringDictionaryNoCase()
        { }

        public StringDictionaryNoCase(Int32 capacity) : base(capacity)
        {
        }

        public StringDictionaryNoCase(IDictionary<String, String> dictionary) : base(dictionary)
        { }

        protected StringDictionaryNoCase(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        { }

        public UInt64 GetKnuthHash()
        {
            UInt64 hash = 0;
            foreach (var key in this.Keys)
            {
                // Addition does not depend on order, so enumeration order does not change the
                // result; the unsigned total wraps on overflow unless checked arithmetic is
                // enabled.
                hash += key.GetKnuthHash();
            }
            foreach (var value in this.Values)
            {
                hash += value.GetKnuthHash();
            }
            return hash;
        }
    }
}
