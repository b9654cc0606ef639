/*
 * Derives a one-byte key from the path and XORs file bytes with it on both read and write. Because
 * XOR is its own inverse, a file written this way reads back as the original bytes only when it is
 * opened through a path that yields the same key.
 */
namespace Zalbevan
{
    using System;
    using System.IO;

    public class XorFileStream : FileStream
    {
        /// <summary>
        /// Used only when the path is shorter than nine characters.
        /// </summary>
        private Byte Key = 0x30;

        public XorFileStream(String path, FileMode mode, FileAccess access, FileShare share)
            : base(path, mode, access, share)
        {
            // Only pure Read or pure Write access is allowed; ReadWrite throws.
            if (access != FileAccess.Read && access != FileAccess.Write)
            {
                throw new ArgumentException("Read & Write file access is not supported", nameof(access));
            }

            if (path.Length >= 9)
            {
                // The key is the ninth character from the end, upper-cased. For example,
                // "x\config.dat" has length 12, so index 3 is 'o', which becomes 'O' (0x4F).
                this.Key = (Byte)Char.ToUpper(path[path.Length - 9]);
            }
        }

        public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
        {
            var bufferIndex = offset;
            var bytesRead = base.Read(buffer, offset, count);
            for (var i = 0; i < bytesRead; i += 1)
            {
                // Only the bytes actually read are XORed, so after a short read near the end of
                // the file the rest of the buffer is left untouched.
                buffer[bufferIndex] ^= this.Key;
                bufferIndex += 1;
            }

            return bytesRead;
        }

        public override void Write(Byte[] buffer, Int32 offset, Int32 count)
        {
            var bufferIndex = offset;
            for (var i = 0; i < count; i += 1)
            {
                // The caller's buffer is XORed in place before the base write, so after Write
                // returns it holds the encoded bytes instead of the original data.
                buffer[bufferIndex] ^= this.Key;
                bufferIndex += 1;
            }

            base.Write(buffer, offset, count);
        }
    }
}
