/*
 * Extension methods on Byte[]. GetKnuthHash runs the stream hash of IoExtensions over the bytes,
 * so a byte array and a stream with the same content hash alike; the web-socket messages carry
 * this value. Xor changes the array in place, SimpleEncrypt returns a new array.
 */
namespace Zalbevan
{
    using System;
    using System.IO;

    /// <summary>
    /// Hashing, Base64 and the two byte scramblers used for plugin files.
    /// </summary>
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// The same hash as IoExtensions.GetKnuthHash(Stream). A null array gives 0, as a null
        /// stream does.
        /// </summary>
        public static UInt64 GetKnuthHash(this Byte[] bytes)
        {
            using (var stream = bytes is null ? null : new MemoryStream(bytes, false))
            {
                return stream.GetKnuthHash();
            }
        }

        /// <summary>
        /// A null array gives null.
        /// </summary>
        public static String ToBase64String(this Byte[] bytes) => bytes is null ? null : Convert.ToBase64String(bytes);

        /// <summary>
        /// XORs every byte with the key, in place. Applying the same key again restores the bytes.
        /// </summary>
        public static void Xor(this Byte[] bytes, Byte key)
        {
            if (bytes is null)
            {
                return;
            }

            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= key;
            }
        }

        /// <summary>
        /// XORs the bytes with a key stream drawn from a linear congruential generator started at
        /// the seed, and returns the result as a new array. The transform is its own inverse:
        /// calling it again with the same seed gives the original bytes back. A null array gives
        /// null.
        /// </summary>
        public static Byte[] SimpleEncrypt(this Byte[] bytes, UInt32 seed)
        {
            if (bytes is null)
            {
                return null;
            }

            var result = new Byte[bytes.Length];
            var state = seed;
            for (var i = 0; i < bytes.Length; i++)
            {
                // The multiplier and increment of the common 32-bit generator; the high byte of
                // each state is the best mixed one.
                state = unchecked((state * 1664525U) + 1013904223U);
                result[i] = (Byte)(bytes[i] ^ (Byte)(state >> 24));
            }

            return result;
        }
    }
}
