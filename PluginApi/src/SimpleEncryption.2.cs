namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// This class provides simple but effective helper functions for reading binary and text files with
    /// simple encryption.
    /// </summary>
    public static class SimpleEncryption
    {
        /// <summary>
        /// Default seed for every method; a file written with one seed reads back correctly only
        /// with the same seed.
        /// </summary>
        private const System.UInt32 DefaultSeed = 1526374859U;

        private static System.Text.Encoding TextEncoding => System.Text.Encoding.UTF8;

        /// <summary>
        /// Write the given bytes to the given file path with the given seed.
        /// </summary>
        /// <param name="bytes">Bytes to write to file.</param>
        /// <param name="filePath">Path to write to bytes in.</param>
        /// <param name="seed">Seed to use for the simple encryption.</param>
        /// <returns>True if successfully wrote to file, false if failed.</returns>
        public static Boolean WriteToFile(Byte[] bytes, String filePath, UInt32 seed = DefaultSeed)
        {
            return IoHelpers.WriteBinaryFile(filePath, bytes.SimpleEncrypt(seed));
        }

        /// <summary>
        /// Write the given text string to the given file path with the given seed.
        /// </summary>
        /// <param name="text">Text string to write to file.</param>
        /// <param name="filePath">Path to write to bytes in.</param>
        /// <param name="seed">Seed to use for the simple encryption.</param>
        /// <returns>True if successfully wrote to file, false if failed.</returns>
        public static Boolean WriteToFile(String text, String filePath, UInt32 seed = DefaultSeed)
        {
            // Text is stored as UTF-8 without a byte order mark. A null text throws here, before
            // any file is touched.
            return WriteToFile(TextEncoding.GetBytes(text), filePath, seed);
        }

        /// <summary>
        /// Read the given string bytes from the given file path with the given seed.
        /// </summary>
        /// <param name="filePath">Path to read from.</param>
        /// <param name="seed">Seed to use for the simple encryption.</param>
        /// <returns>The bytes read from the given file path.</returns>
        public static Byte[] ReadBytesFromFile(String filePath, UInt32 seed = DefaultSeed)
        {
            // Null means the read failed.
            return TryReadBytesFromFile(filePath, out var bytes, seed) ? bytes : null;
        }

        /// <summary>
        /// Read the given string bytes from the given file path with the given seed.
        /// </summary>
        /// <param name="filePath">Path to read from.</param>
        /// <param name="bytes">Bytes read from the file.</param>
        /// <param name="seed">Seed to use for the simple encryption.</param>
        /// <returns>True if successfully read the bytes, false if failed.</returns>
        public static Boolean TryReadBytesFromFile(String filePath, out Byte[] bytes, UInt32 seed = DefaultSeed)
        {
            if (IoHelpers.TryReadBinaryFile(filePath, out bytes))
            {
                // Decoding reuses SimpleEncrypt, which relies on applying it twice with the same
                // seed giving back the original bytes.
                bytes = bytes.SimpleEncrypt(seed);
                return true;
            }
            else
            {
                // The out value is null on failure, never a partial buffer.
                bytes = null;
                return false;
            }
        }

        /// <summary>
        /// Read the text string from the given file path with the given seed.
        /// </summary>
        /// <param name="filePath">Path to read from.</param>
        /// <param name="seed">Seed to use for the simple encryption.</param>
        /// <returns>The text string read from the given file path.</returns>
        public static String ReadStringFromFile(String filePath, UInt32 seed = DefaultSeed)
        {
            return TryReadStringFromFile(filePath, out var text, seed) ? text : null;
        }

        /// <summary>
        /// Read the text string from the given file path with the given seed.
        /// </summary>
        /// <param name="filePath">Path to read from.</param>
        /// <param name="text">Text string read from the file.</param>
        /// <param name="seed">Seed to use for the simple encryption.</param>
        /// <returns>True if successfully read the binary file, false if failed.</returns>
        public static Boolean TryReadStringFromFile(String filePath, out String text, UInt32 seed = DefaultSeed)
        {
            if (TryReadBytesFromFile(filePath, out var bytes, seed))
            {
                // Decoded as UTF-8; a wrong seed yields garbled text with replacement characters,
                // not a failure.
                text = TextEncoding.GetString(bytes);
                return true;
            }

            text = null;
            return false;
        }
    }
}
