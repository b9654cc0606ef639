/*
 * Stores bytes or UTF-8 text in files after passing them through the SimpleEncrypt byte transform,
 * and reads them back by passing the file's bytes through the same call. Every string method
 * converts to bytes and calls the byte methods, which use IoHelpers for file access. The seed
 * defaults to one fixed constant, so a file written with a custom seed must be read with that same
 * seed. Read failures show up as false or null.
 */
using System;
using System.Text;

namespace Zalbevan
{
    /// <summary>
    /// Simple encryption algorithm.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The best defense against a brute-force decryption attack would combine a secure encryption algorithm with a long key, making it virtually impossible to crack using any known technology and prohibitively expensive to try all possible keys. With enough hardware and time, one could also compromise the message, key, or both by observing the sender or receiver directly, intercepting their communications, or remotely spying on electronic emanations from their computers, pervasive computing devices, or networks in order to harvest their keystrokes, encryption keys, passwords, sensitive information, or whatever else is needed to break the code. No encryption system guarantees complete security, and even the most secure systems have various vulnerabilities, some of which have not been discovered or published.
    /// Moreover, security is only as strong as the weakest link in the chain. Bruce Schneier, author of the 1996 book Applied Cryptography, wrote: "Security is a chain; it is only as strong as its weakest link. The weakest part of any cryptographic system is the non-mathematical part. [It] cannot be reduced to zeroes and ones...". Schneier is quoting Gene Spafford.
    /// Source: <see href="https://en.wikipedia.org/wiki/Encryption"/> (30.7.2018)
    /// </para>
    /// </remarks>
    public static class SimpleEncryption
    {
        /// <summary>
        /// Seed number for simple encryption algorithm.
        /// </summary>
        private const UInt32 DefaultSeed = 1526374859;

        /// <summary>
        /// UTF-8 is used in both directions, so text round-trips regardless of the system code
        /// page.
        /// </summary>
        private static Encoding TextEncoding => Encoding.UTF8;

        public static Boolean WriteToFile(Byte[] bytes, String filePath, UInt32 seed = DefaultSeed)
        {
            var encryptedBytes = bytes.SimpleEncrypt(seed);
            return IoHelpers.WriteBinaryFile(filePath, encryptedBytes);
        }

        public static Boolean WriteToFile(String text, String filePath, UInt32 seed = DefaultSeed)
        {
            return WriteToFile(TextEncoding.GetBytes(text), filePath, seed);
        }

        public static Byte[] ReadBytesFromFile(String filePath, UInt32 seed = DefaultSeed)
        {
            // Reduces the Try form to a single value: null means the file could not be read.
            return TryReadBytesFromFile(filePath, out var bytes, seed) ? bytes : null;
        }

        public static Boolean TryReadBytesFromFile(String filePath, out Byte[] bytes, UInt32 seed = DefaultSeed)
        {
            if (IoHelpers.TryReadBinaryFile(filePath, out bytes))
            {
                // Reading applies the same SimpleEncrypt call, with the same seed, that writing
                // used.
                bytes = bytes.SimpleEncrypt(seed);
                return true;
            }

            // Resets the out value so a failed read never returns whatever the file helper left in
            // it.
            bytes = null;
            return false;
        }

        public static String ReadStringFromFile(String filePath, UInt32 seed = DefaultSeed)
        {
            return TryReadStringFromFile(filePath, out var text, seed) ? text : null;
        }

        public static Boolean TryReadStringFromFile(String filePath, out String text, UInt32 seed = DefaultSeed)
        {
            if (TryReadBytesFromFile(filePath, out var bytes, seed))
            {
                // The bytes are decoded as UTF-8 without validation, so a wrong seed gives garbled
                // text rather than a failure.
                text = TextEncoding.GetString(bytes);
                return true;
            }

            text = null;
            return false;
        }
    }
}
