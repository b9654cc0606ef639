/*
 * Looks up values in a file written by FastDictionaryFileManager. Open validates the file with
 * FastDictionaryFileManager.Test, then keeps one stream open and reads the item count and
 * hash-table offset from the header. Lookups hash the key, binary-search the sorted 12-byte table
 * entries, then jump to the record and unmask its value; GetKeys instead walks the records in file
 * order. Every read moves the same stream position, so each runs under a lock on the BinaryReader,
 * and lookups work only after Open has returned true.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    // Read-only dictionary file reader for reading fast dictionary files.
    public sealed class FastDictionaryFileReader : IDisposable
    {
        /// <summary>
        /// Set only when Open succeeded with a nonzero count; the lookups return false while it is
        /// false.
        /// </summary>
        private Boolean _isOpen;
        private FileStream _fileStream;   // File stream for reading fastdict file
        private BinaryReader _binaryReader; // Binary file reader
        /// <summary>
        /// Where the hash table starts, read from header offset 20.
        /// </summary>
        private UInt32 _hashTableOffset;
        /// <summary>
        /// Number of table entries, read from header offset 16.
        /// </summary>
        public UInt32 Count { get; private set; }

        /// <summary>
        /// The file is opened twice in turn: Test opens and closes it to validate, then it is
        /// reopened here and held until Close. A file with no entries is closed and false returned,
        /// which also keeps Count - 1 in the lookups from wrapping around.
        /// </summary>
        public Boolean Open(String dictionaryFilePath)
        {
            try
            {
                Tracer.Verbose($"FastDictionaryFileReader.Open: {dictionaryFilePath}");

                if (!FastDictionaryFileManager.Test(dictionaryFilePath))
                {
                    Tracer.Error($"FastDictionaryFileReader.Open: !FastDictionaryFileManager.Test");
                    return false;
                }

                Tracer.Verbose("FastDictionaryFileReader.Open: Test OK");

                this._fileStream = new FileStream(dictionaryFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                this._binaryReader = new BinaryReader(this._fileStream);
                this._fileStream.Seek(16, SeekOrigin.Begin);
                this.Count = this._binaryReader.ReadUInt32();
                this._hashTableOffset = this._binaryReader.ReadUInt32();
                if (this.Count == 0)
                {
                    Tracer.Verbose($"FastDictionaryFileReader.Open: Count == 0");
                    this.Close();
                    return false;
                }
                this._isOpen = true;
                Tracer.Verbose("FastDictionaryFileReader.Open: Success");
                return true;
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileReader.Open");
                return false;
            }
        }

        /// <summary>
        /// Can run more than once, because each field is null-checked and cleared.
        /// </summary>
        public Boolean Close()
        {
            try
            {
                Tracer.Verbose($"FastDictionaryFileReader.Close");

                this._binaryReader?.Dispose();
                this._binaryReader = null;
                this._fileStream?.Dispose();
                this._fileStream = null;
                this._isOpen = false;

                Tracer.Verbose($"FastDictionaryFileReader.Close: Success");
                return true;
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileReader.Close");
                return false;
            }
        }

        /// <summary>
        /// Searches the whole table, indices 0 to Count - 1; gives false and a null value when the
        /// reader is not open, the hash is absent or an exception is logged.
        /// </summary>
        public Boolean TryGetValue(Byte[] key, out Byte[] value)
        {
            try
            {
                if (this._isOpen)
                {
                    return this.FindWithBinarySearch(key.GetKnuthHash(), 0, this.Count - 1, out value);
                }
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileReader.TryGetValue");
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Same search as the byte overload, with the hash taken by the string overload of
        /// GetKnuthHash.
        /// </summary>
        public Boolean TryGetValue(String key, out Byte[] value)
        {
            try
            {
                if (this._isOpen)
                {
                    return this.FindWithBinarySearch(key.GetKnuthHash(), 0, this.Count - 1, out value);
                }
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileReader.TryGetValue");
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Found bytes are decoded as UTF-8; a stored empty or null value gives an empty string.
        /// </summary>
        public Boolean TryGetString(String key, out String value)
        {
            try
            {
                if (this.TryGetValue(key, out var bytes))
                {
                    value = System.Text.Encoding.UTF8.GetString(bytes);
                    return true;
                }
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileReader.TryGetValue");
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Recursive binary search over table entries first to last inclusive, matching on the
        /// 64-bit hash alone: the stored key bytes are never compared. The lock is taken again on
        /// each recursive call, which Monitor allows for the thread already holding it.
        /// </summary>
        private Boolean FindWithBinarySearch(UInt64 hashValue, UInt32 first, UInt32 last, out Byte[] value)
        {
            lock (this._binaryReader)
            {
                // The Count checks also catch middle - 1 wrapping: with Count 2 and a hash below
                // entry 0, middle is (0 + 1) / 2 = 0, the next call gets last = UInt32.MaxValue,
                // and last >= Count ends it.
                if (first > last || first >= this.Count || last >= this.Count)
                {
                    value = null;
                    return false;
                }
                var middle = (first + last) / 2;
                // Entry middle sits at the table offset plus middle * 12; with the table at 1000,
                // entry 2 is read at 1024.
                this._fileStream.Seek(_hashTableOffset + middle * 12, SeekOrigin.Begin);
                var foundHash = this._binaryReader.ReadUInt64();
                var valueOffset = this._binaryReader.ReadUInt32();
                if (hashValue == foundHash)
                {
                    // At the record: mask byte, then value length, then the masked value.
                    this._fileStream.Seek(valueOffset, SeekOrigin.Begin);
                    var xorByte = this._binaryReader.ReadByte();
                    var valueLength = this._binaryReader.ReadUInt32();
                    // Length 0, written for both null and empty values, yields an empty array, so
                    // a found key never gives a null value.
                    if (valueLength == 0)
                    {
                        value = Array.Empty<Byte>();
                    }
                    else
                    {
                        value = this._binaryReader.ReadBytes((Int32)valueLength);
                        value.Xor(xorByte);
                    }
                    return true;
                }
                // The one remaining entry did not match.
                if (first == last)
                {
                    value = null;
                    return false;
                }
                return hashValue < foundHash
                    ? this.FindWithBinarySearch(hashValue, first, middle - 1, out value)
                    : this.FindWithBinarySearch(hashValue, middle + 1, last, out value);
            }
        }

        /// <summary>
        /// Appends to the caller's list; when the reader is not open, locking on the null reader
        /// throws ArgumentNullException, which is logged.
        /// </summary>
        public void GetKeys(List<Byte[]> keys)
        {
            try
            {
                this.GetKeys((a) => keys.Add(a));
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileReader.GetKeys");
            }
        }

        /// <summary>
        /// Each key is decoded as UTF-8 before being added.
        /// </summary>
        public void GetKeys(List<String> keys)
        {
            try
            {
                this.GetKeys((a) => keys.Add(System.Text.Encoding.UTF8.GetString(a)));
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, "FastDictionaryFileReader.GetKeys");
            }
        }

        /// <summary>
        /// Reads records one after another from offset 24, the end of the header, assuming they lie
        /// back to back in write order; for Count records it skips each value by its length and
        /// unmasks each key with that record's mask byte. Keys therefore come out in insertion
        /// order, not hash order.
        /// </summary>
        private void GetKeys(Action<Byte[]> action)
        {
            lock (this._binaryReader)
            {
                // Very dirty, but fast!
                this._fileStream.Seek(24, SeekOrigin.Begin);
                var recordIndex = 0;
                while (recordIndex < this.Count)
                {
                    var xorByte = this._binaryReader.ReadByte();
                    var valueLength = this._binaryReader.ReadUInt32();
                    this._fileStream.Seek(valueLength, SeekOrigin.Current);
                    var keyLength = this._binaryReader.ReadUInt32();
                    var keyBytes = this._binaryReader.ReadBytes((Int32)keyLength);
                    keyBytes.Xor(xorByte);
                    action(keyBytes);
                    recordIndex++;
                }
            }
        }

        /// <summary>
        /// Same as Close.
        /// </summary>
        public void Dispose() => this.Close();
    }
}
