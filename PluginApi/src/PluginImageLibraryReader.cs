/*
 * Checks a packed image library file, indexes it, and then reads single images or lists of image
 * names from it when asked. Test compares the file's stored length and Knuth-hash checksum against
 * the file itself. Read calls Test, then fills _indices with a table that maps 64-bit name hashes
 * to byte offsets, and stores the path in _libraryFileName. TryGetImageBytes and GetImageEntries
 * need a successful Read first. On each call they reopen the file, seek to a record, read a
 * one-byte key and a length, and XOR the payload with that key. Failures are logged through Tracer
 * and returned as false or null instead of being thrown.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class PluginImageLibraryReader
    {
        /// <summary>
        /// Maps the Knuth hash of a folder-qualified image name to the byte offset of that image's
        /// record in the library file; only Read fills it.
        /// </summary>
        private readonly Dictionary<UInt64, UInt32> _indices = new Dictionary<UInt64, UInt32>();

        /// <summary>
        /// Stays unset until a Read succeeds; the lookup methods use it to reopen the file on every
        /// call.
        /// </summary>
        private String _libraryFileName;

        public Boolean Read(String libraryFilePath)
        {
            try
            {
                if (!Test(libraryFilePath))
                {
                    Tracer.Warning($"Support for the index library file '{libraryFilePath}' was disabled.");

                    return false;
                }

                Tracer.Verbose($"Trying to read and parse index library file '{libraryFilePath}'.");

                // Cleared before parsing so that a reader reused for a second file never mixes the
                // two tables.
                this._indices.Clear();

                using (var fs = new FileStream(libraryFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    using (var reader = new BinaryReader(fs))
                    {
                        // The image count is a UInt32 at byte 300. The entry table is then read in
                        // sequence starting at byte 23, with each entry an 8-byte hash followed by
                        // a 4-byte offset, so 12 bytes per image.
                        fs.Seek(offset: 300, SeekOrigin.Begin);

                        var count = reader.ReadUInt32();

                        Tracer.Verbose($"{count} images are contained in the library.");

                        fs.Seek(offset: 23, SeekOrigin.Begin);

                        for (var i = 0; i < count; i++)
                        {
                            var checksum = reader.ReadUInt64();
                            var index = reader.ReadUInt32();

                            // Dictionary.Add throws on a repeated hash, and the catch below turns
                            // that into a false result.
                            this._indices.Add(checksum, index);
                        }
                    }
                }

                // Set only after the whole table has been parsed, so a failed Read leaves the
                // earlier path in place.
                this._libraryFileName = libraryFilePath;

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"There's an issue with the index library file '{libraryFilePath}'.");

                return false;
            }
        }

        public Boolean TryGetImageBytes(PluginImageSize imageSize, String imageFileName, out Byte[] imageBytes)
        {
            imageBytes = null;

            try
            {
                // The name is hashed with its size folder and a backslash in front, e.g.
                // Width40x40 with play.png gives images40\play.png, so each size of one icon has
                // its own entry.
                var localImageFileName = imageSize.GetFolderName() + "\\" + imageFileName;

                // Character 0xE1 is replaced by 0xA1 before hashing, so names that differ only in
                // these two characters hash the same.
                localImageFileName = localImageFileName.Replace((Char)0xE1, (Char)0xA1);

                // Compute checksum and find entry in dictionary
                var checksum = StringExtensions.GetKnuthHash(localImageFileName);

                if (!this._indices.ContainsKey(checksum))
                {
                    Tracer.Warning($"Image '{imageFileName}' of size '{imageSize}' in index library file '{this._libraryFileName}' was not found as '{localImageFileName}'.");

                    return false;
                }

                // The value is the absolute byte position of the record: a key byte, a UInt32
                // payload length, then the payload.
                var imageIndex = this._indices[checksum];

                using (var fs = new FileStream(this._libraryFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var reader = new BinaryReader(fs))
                    {
                        // Seek image offset
                        fs.Seek(imageIndex, SeekOrigin.Begin);

                        // XOR obfuscation key and encoded data size
                        var key = reader.ReadByte();
                        // ReadBytes returns fewer bytes if the file ends early, so a cut-off
                        // record gives a short array instead of an exception.
                        var dataSize = (Int32)reader.ReadUInt32();

                        imageBytes = reader.ReadBytes(dataSize);

                        // Deobfuscate with XOR key
                        imageBytes.Xor(key);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"There's an issue with image '{imageFileName}' of size '{imageSize}' in index library file '{this._libraryFileName}'.");

                return false;
            }
        }

        /// <summary>
        /// Null stands for any failure; the reason appears only in the trace log.
        /// </summary>
        public Byte[] GetImageBytes(PluginImageSize imageSize, String imageFileName) => this.TryGetImageBytes(imageSize, imageFileName, out var imageBytes) ? imageBytes : null;

        /// <summary>
        /// Lists every image in one size folder by decoding the name stored in each record. Names
        /// come back without the folder prefix and tagged with the library's file name. Returns
        /// null, not an empty list, when the file cannot be read.
        /// </summary>
        public List<PluginImage> GetImageEntries(PluginImageSize imageSize)
        {
            try
            {
                var fileName = Path.GetFileName(this._libraryFileName);

                var folderName = imageSize.GetFolderName() + "\\";
                var folderNameLength = folderName.Length;

                using (var fs = new FileStream(this._libraryFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var reader = new BinaryReader(fs))
                    {
                        var images = new List<PluginImage>();

                        foreach (var offset in this._indices.Values)
                        {
                            fs.Seek(offset, SeekOrigin.Begin);

                            var key = reader.ReadByte();
                            var dataSize = (Int32)reader.ReadUInt32();

                            // Counting from the record start, the name block follows the key byte,
                            // the payload length and the payload: a UInt32 length, then ASCII bytes
                            // XORed with the same key as the image.
                            fs.Seek(offset + 5 + dataSize, SeekOrigin.Begin);

                            var size = (Int32)reader.ReadUInt32();
                            var bytes = reader.ReadBytes(size);

                            bytes.Xor(key);

                            var imageFileName = System.Text.Encoding.ASCII.GetString(bytes);

                            // With prefix images20\, the entry images20\stop.png is returned as
                            // stop.png, while images60\stop.png is skipped.
                            if (!imageFileName.StartsWithNoCase(folderName))
                            {
                                continue;
                            }

                            images.Add(new PluginImage(imageFileName.Substring(folderNameLength), fileName));
                        }

                        return images;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "There's an issue with index library file '" + this._libraryFileName + "'.");

                return null;
            }
        }

        /// <summary>
        /// The first 12 bytes must match the file: a UInt32 equal to the file length, then a UInt64
        /// equal to the Knuth hash of everything from byte 246 to the end. The file is opened with
        /// FileShare.None, so this fails while another handle holds it open.
        /// </summary>
        public static Boolean Test(String libraryFilePath)
        {
            try
            {
                Tracer.Verbose($"Trying to read checksum from index library file '{libraryFilePath}'.");

                using (var fs = new FileStream(libraryFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    var length = fs.Length;

                    // Files shorter than 23 bytes are rejected before anything is read.
                    if (length < 23)
                    {
                        Tracer.Warning("Found an index library file without checksum.");

                        return false;
                    }

                    // Calculate checksum of the library content
                    fs.Seek(offset: 246, SeekOrigin.Begin);
                    // Hashing happens before the header is read, so the seek back to byte 0 is
                    // needed wherever hashing leaves the stream.
                    var checksum = fs.GetKnuthHash();

                    using (var reader = new BinaryReader(fs))
                    {
                        // Test invalid file length
                        fs.Seek(offset: 0, SeekOrigin.Begin);

                        if (length != reader.ReadUInt32())
                        {
                            Tracer.Warning("The file length doesn't match in index library file and in calculated checksum.");

                            return false;
                        }

                        // Test invalid checksum
                        if (reader.ReadUInt64() != checksum)
                        {
                            Tracer.Warning("The file checksum doesn't match in index library file and in calculated checksum.");

                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"There's an issue with index library file '{libraryFilePath}'.");

                return false;
            }

            return true;
        }
    }
}
