/*
 * Builds a binary dictionary file of byte keys and values and can check a finished one. Add
 * appends each record at the writer's current position, XOR-masking its value and key with a
 * per-record byte, and remembers the record's offset under the key's 64-bit hash in a sorted map.
 * Close then appends that map as a table of 12-byte entries sorted by hash, fills in the item
 * count and table offset, and reopens the file to stamp its length and a hash of everything from
 * offset 16 on into the first 12 bytes. Adds must come before Close, which disposes the writer
 * they use.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    // Write-only dictionary file manager for writing fast dictionary files.
    public sealed class FastDictionaryFileManager : IDisposable
    {
        // Signature bytes in the file header
        private const Byte Signature1 = 0xFA;
        /// <summary>
        /// Test expects Signature1 at byte 12 and this byte at byte 13, after the UInt32 file
        /// length at 0 and the UInt64 hash at 4.
        /// </summary>
        private const Byte Signature2 = 0xC0;

        // Version major and minor
        private const Byte VersionMajor = 0x01;
        /// <summary>
        /// Test logs the bytes at 14 and 15 as the version, major first; the item count at 16 and
        /// the table offset at 20 follow, and records start at 24.
        /// </summary>
        private const Byte VersionMinor = 0x00;

        /// <summary>
        /// Maps each key's 64-bit hash to the 32-bit file offset of its record; because it is
        /// sorted, enumerating it in Close yields the ascending table the reader binary-searches. A
        /// repeated hash replaces the earlier offset, so its Count is the number of distinct
        /// hashes.
        /// </summary>
        private readonly SortedDictionary<UInt64, UInt32> _offsets = new SortedDictionary<UInt64, UInt32>();
        private readonly Random _random = new Random();

        /// <summary>
        /// Close reopens the file at this path twice, first to hash it and then to write the
        /// header.
        /// </summary>
        private String _filePath;
        private FileStream _fileStream;
        private BinaryWriter _binaryWriter;

        /// <summary>
        /// Meant as the last call: it appends the hash table after the last record, disposes the
        /// writer and stream, then stamps length and hash. Returns false and logs the exception if
        /// any step throws; an Add after it fails because the writer is null.
        /// </summary>
        public Boolean Close()
        {
            try
            {
                Tracer.Verbose($"FastDictionaryFileManager.Close: {_filePath}");

                // Write the hash table offset and the item count into the header
                var hashTableOffset = this._binaryWriter.BaseStream.Position;
                this._binaryWriter.Seek(20, SeekOrigin.Begin);
                this._binaryWriter.Write((UInt32)hashTableOffset);
                this._binaryWriter.Seek(16, SeekOrigin.Begin);
                this._binaryWriter.Write((UInt32)this._offsets.Count);

                // Write the hash table
                this._binaryWriter.Seek((Int32)hashTableOffset, SeekOrigin.Begin);
                foreach (var item in this._offsets)
                {
                    this._binaryWriter.Write(item.Key);
                    this._binaryWriter.Write(item.Value);
                }
                this._binaryWriter.Flush();

                // Close the *.dict file
                this._fileStream.Flush();
                // Writer and stream are released so the file can be reopened with FileShare.None
                // for hashing.
                this._binaryWriter.Dispose();
                this._binaryWriter = null;
                this._fileStream.Dispose();
                this._fileStream = null;

                // Calculate 64-bit Knuth hash *.dict file and write it into the header
                UInt64 hashValue = 0;
                using (var readStream = new FileStream(this._filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // Hashing from offset 16 leaves out the length and hash slots at 0 to 11 and
                    // the signature and version bytes, so writing those slots afterwards does not
                    // change the hash; Test hashes the same range.
                    readStream.Seek(16, SeekOrigin.Begin);
                    hashValue = readStream.GetKnuthHash();
                }

                // Open the *.dict file for writing, write length and hash value
                using var writeStream = new FileStream(this._filePath, FileMode.Open, FileAccess.Write, FileShare.None);
                // Length is taken after the table is written and stored at offset 0, followed by
                // the hash at 4.
                var length = writeStream.Length;
                using var headerWriter = new BinaryWriter(writeStream);
                headerWriter.Seek(0, SeekOrigin.Begin);
                headerWriter.Write((UInt32)length);
                headerWriter.Write(hashValue); // Knuth 64-bit hash

                Tracer.Verbose("FastDictionaryFileManager.Close: Success");
                return true;
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileManager.Close");
                return false;
            }
        }

        /// <summary>
        /// Appends one record: mask byte, UInt32 value length, masked value bytes, UInt32 key
        /// length, masked key bytes. A null value is written with length 0 and no bytes, so it
        /// reads back as an empty array.
        /// </summary>
        public Boolean Add(Byte[] key, Byte[] value)
        {
            try
            {
                key.CheckNullArgument(nameof(key));
                // A colliding hash is only logged; the assignment below points the table at the
                // newer record while the older one stays in the file.
                if (this._offsets.ContainsKey(key.GetKnuthHash()))
                {
                    Tracer.Warning("FastDictionaryFileManager.Add: Found 64-bit hash collision");
                }
                this._offsets[key.GetKnuthHash()] = (UInt32)this._binaryWriter.BaseStream.Position;

                // Create random byte in range 0x40...0x7F
                Byte xorByte = 0x00;
                // Starting at 0 makes the loop run at least once. Masking with 0x7F clears bit 7,
                // so a byte passes only with bit 6 set and at least one of bits 2 to 4 set: 0x25
                // fails (bit 6 clear), 0x61 fails (bits 2 to 4 clear), 0x65 is kept.
                while ((xorByte & 0b_0000_0000_1100_0000) == 0 || (xorByte & 0b_0000_0000_0001_1100) == 0)
                {
                    xorByte = (Byte)(this._random.Next() & 0b_0000_0000_0111_1111);
                }
                this._binaryWriter.Write(xorByte);

                // The length precedes the value so GetKeys can skip over it and a lookup can read
                // exactly that many bytes.
                this._binaryWriter.Write((UInt32)(value?.Length ?? 0));
                if (value != null)
                {
                    value.Xor(xorByte);
                    this._binaryWriter.Write(value);
                }

                // Lookups go through the hash table alone; these masked key bytes are read back
                // only by GetKeys.
                key.Xor(xorByte);
                this._binaryWriter.Write((UInt32)(key?.Length ?? 0));
                this._binaryWriter.Write(key);

                return true;
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileManager.Add");
                return false;
            }
        }

        /// <summary>
        /// The key is encoded as UTF-8 before delegating, so the stored hash and key bytes are
        /// those of the encoding.
        /// </summary>
        public Boolean Add(String key, Byte[] value)
        {
            try
            {
                key.CheckNullOrEmptyArgument(nameof(key));
                var bytes = System.Text.Encoding.UTF8.GetBytes(key);
                return this.Add(bytes, value);
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileManager.Add");
                return false;
            }
        }

        /// <summary>
        /// A null value stays null rather than being encoded, so it is stored with length 0.
        /// </summary>
        public Boolean Add(String key, String value)
        {
            try
            {
                var bytes = value == null ? null : System.Text.Encoding.UTF8.GetBytes(value);
                return this.Add(key, bytes);
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileManager.Add");
                return false;
            }
        }

        /// <summary>
        /// Checks a finished file without the writer: at least the 24-byte header, the signature at
        /// 12, a stored length equal to the real size, and a stored hash equal to a fresh hash from
        /// offset 16. Returns false at the first mismatch or on any exception; the item count is
        /// only logged.
        /// </summary>
        public static Boolean Test(String dictionaryFilePath)
        {
            try
            {
                Tracer.Verbose($"FastDictionaryFileManager.Test: {dictionaryFilePath}");

                using var fileStream = new FileStream(dictionaryFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                var fileSize = fileStream.Length;
                if (fileSize < 24)
                {
                    Tracer.Error("FastDictionaryFileManager.Test: File to small");
                    return false;
                }

                fileStream.Seek(12, SeekOrigin.Begin);
                if (Signature1 != fileStream.ReadByte()
                    || Signature2 != fileStream.ReadByte())
                {
                    Tracer.Error("FastDictionaryFileManager.Test: Invalid signature bytes");
                    return false;
                }

                Tracer.Verbose("FastDictionaryFileManager.Test: Signature bytes OK");
                Tracer.Verbose($"FastDictionaryFileManager.Test: Version {fileStream.ReadByte()}.{fileStream.ReadByte()}");
                fileStream.Seek(16, SeekOrigin.Begin);

                // Hashed from offset 16, the range Close hashes, before the header fields are read
                // back from offset 0.
                var computedHash = fileStream.GetKnuthHash();

                using var binaryReader = new BinaryReader(fileStream);
                fileStream.Seek(0, SeekOrigin.Begin);
                var fileLength = (Int64)binaryReader.ReadUInt32();
                if (fileLength != fileSize)
                {
                    Tracer.Error($"FastDictionaryFileManager.Test: Mismatching file length");
                    return false;
                }

                var storedHash = binaryReader.ReadUInt64();
                if (computedHash != storedHash)
                {
                    Tracer.Error($"FastDictionaryFileManager.Test: Mismatching 64-bit hash");
                    return false;
                }

                Tracer.Verbose("FastDictionaryFileManager.Test: File length and 64-bit hash OK");

                fileStream.Seek(16, SeekOrigin.Begin);
                var count = binaryReader.ReadUInt32();
                Tracer.Verbose($"{count} items.");

                Tracer.Verbose("FastDictionaryFileManager.Test: File looks OK :-)");
                return true;
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileManager.Test");
                return false;
            }
        }

        /// <summary>
        /// Releases the writer and stream without writing the hash table, count or stamped header,
        /// so Close must come first for a file that Test accepts; after Close both fields are
        /// already null.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Tracer.Verbose("FastDictionaryFileManager.Dispose: " + this._filePath);
                this._binaryWriter?.Dispose();
                this._binaryWriter = null;
                this._fileStream?.Dispose();
                this._fileStream = null;
                this._filePath = null;
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileManager.Dispose");
            }
        }
    }
}
