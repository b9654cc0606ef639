/*
 * Reads one image library file. Test checks the header against the file length and against a hash
 * of the body, Read then loads a table that maps 64-bit path hashes to record offsets, and the
 * lookup methods reopen the file and seek to those offsets. Read must succeed before
 * TryGetImageBytes or GetImageEntries, because both use the stored path and table. Each record
 * holds a mask byte, a uint32 image length, the image bytes, a uint32 name length and the name
 * bytes, and both byte runs are passed through Xor with that mask byte.
 */
using System.Text;

namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    // Supports library file containing a number of images.

    public class PluginImageLibraryReader
    {
        /// <summary>
        /// The key is GetKnuthHash of a "folder/file" path, and the value is the record's absolute
        /// byte offset in the file.
        /// </summary>
        private readonly Dictionary<UInt64, UInt32> entryDictionary = new Dictionary<UInt64, UInt32>();
        /// <summary>
        /// Set only after a fully successful Read, so a failed Read leaves the earlier path (null
        /// at first) in place.
        /// </summary>
        private String libraryFilePath;

        public Boolean Read(String libraryFilePath)
        {
            try
            {
                // Test opens and closes its own FileShare.None stream before the stream below
                // opens, so the two exclusive opens never overlap.
                if (!Test(libraryFilePath))
                {
                    Tracer.Warning($"{nameof(PluginImageLibraryReader)}.{nameof(this.Read)}: Invalid library file, {libraryFilePath}.");

                    return false;
                }

                Tracer.Verbose($"Reading {libraryFilePath}.");

                this.entryDictionary.Clear();

                using (var fileStream = new FileStream(libraryFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                using (var reader = new BinaryReader(fileStream))
                {
                    // The entry count is read at offset 300, but the table is read from offset 23
                    // onward. Each entry is a uint64 hash followed by a uint32 offset, 12 bytes in
                    // all.
                    fileStream.Seek(300, SeekOrigin.Begin);

                    // Number of entries (uint32)

                    var entryCountExpected = reader.ReadUInt32();

                    Tracer.Verbose($"{entryCountExpected} images in library file.");

                    fileStream.Seek(23, SeekOrigin.Begin);

                    for (var entryCount = 0; entryCount < entryCountExpected; entryCount++)
                    {
                        var hash = reader.ReadUInt64();

                        var position = reader.ReadUInt32();

                        // Add throws on a repeated hash. The catch then makes Read return false,
                        // and libraryFilePath keeps its previous value.
                        this.entryDictionary.Add(hash, position);
                    }
                }

                this.libraryFilePath = libraryFilePath;
            }
            catch (Exception exception)
            {
                Tracer.Warning(exception, $"{nameof(PluginImageLibraryReader)}.{nameof(this.Read)}: Could not read {libraryFilePath}.");

                return false;
            }

            return true;
        }

        public Boolean TryGetImageBytes(PluginImageSize imageSize, String imageFileName, out Byte[] imageBytes)
        {
            imageBytes = null;

            var imagePath = imageSize.GetFolderName() + '\\' + imageFileName;

            try
            {
                // Every backslash becomes '/', so the key has the same form as the '/' prefix used
                // by GetImageEntries. For example, Width60 with "a.png" hashes "60x60/a.png".
                imagePath = imagePath.Replace('\\', '/');

                var hash = imagePath.GetKnuthHash();

                if (!this.entryDictionary.ContainsKey(hash))
                {
                    Tracer.Warning($"{nameof(PluginImageLibraryReader)}.{nameof(this.TryGetImageBytes)}: Not found {imageFileName} in {imageSize} from library {this.libraryFilePath} at {imagePath}.");

                    return false;
                }

                var position = this.entryDictionary[hash];

                using (var fileStream = new FileStream(this.libraryFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new BinaryReader(fileStream))
                {
                    // The mask byte and the uint32 length come first, so the image bytes begin 5
                    // bytes after position.
                    fileStream.Seek(position, SeekOrigin.Begin);

                    var xorMask = reader.ReadByte();
                    var length = (Int32)reader.ReadUInt32();

                    imageBytes = reader.ReadBytes(length);

                    imageBytes.Xor(xorMask);
                }
            }
            catch (Exception exception)
            {
                Tracer.Warning(
                    exception,
                    $"{nameof(PluginImageLibraryReader)}.{nameof(this.TryGetImageBytes)}: Could not read {imageFileName} in {imageSize} from library {this.libraryFilePath}.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null instead of false when the image is missing or the read fails.
        /// </summary>
        public Byte[] GetImageBytes(PluginImageSize imageSize, String imageFileName) =>
            this.TryGetImageBytes(imageSize, imageFileName, out var imageBytes) ? imageBytes : null;

        public List<PluginImage> GetImageEntries(PluginImageSize imageSize)
        {
            try
            {
                using (var fileStream = new FileStream(this.libraryFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new BinaryReader(fileStream))
                {
                    var result = new List<PluginImage>();

                    var libraryFileName = Path.GetFileName(this.libraryFilePath);
                    var folderName = imageSize.GetFolderName() + '/';
                    var folderNameLength = folderName.Length;

                    // Reads the stored name of every record in the table, so the cost grows with
                    // the whole library, not just with the requested folder.
                    foreach (var position in this.entryDictionary.Values)
                    {
                        fileStream.Seek(position, SeekOrigin.Begin);

                        var xorMask             = reader.ReadByte();
                        var imageLength         = (Int32)reader.ReadUInt32();

                        // Skips the 5 header bytes and the image. A record at offset 1000 with 200
                        // image bytes has its name length read at 1205.
                        fileStream.Seek(position + 5 + imageLength, SeekOrigin.Begin);

                        var imageFileNameLength = (Int32)reader.ReadUInt32();

                        var imageFileNameBytes = reader.ReadBytes(imageFileNameLength);

                        imageFileNameBytes.Xor(xorMask);

                        var imageFileName = Encoding.ASCII.GetString(imageFileNameBytes);
                        // Keeps only names under the requested size's folder and cuts that prefix
                        // off, so "50x50/icon.png" becomes "icon.png" paired with the library's
                        // file name.
                        if (!imageFileName.StartsWithNoCase(folderName))
                        {
                            continue;
                        }

                        result.Add(new PluginImage(imageFileName[folderNameLength..], libraryFileName));
                    }

                    return result;
                }
            }
            catch (Exception exception)
            {
                Tracer.Warning(exception, $"{nameof(PluginImageLibraryReader)}.{nameof(this.GetImageEntries)}: Could not read file {this.libraryFilePath}.");

                // Also returned when Read never succeeded, because opening with a null path throws
                // into this catch.
                return null;
            }
        }

        public static Boolean Test(String libraryFilePath)
        {
            try
            {
                Tracer.Verbose($"Testing file {libraryFilePath}.");

                using (var stream = new FileStream(libraryFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    var streamLength = stream.Length;

                    // Files shorter than 23 bytes are rejected before any seek.
                    if (streamLength < 23)
                    {
                        Tracer.Warning("Testing image library failed: Stream too short.");

                        return false;
                    }

                    stream.Seek(246, SeekOrigin.Begin);

                    // Hashes the stream contents from offset 246 on, before the header is read.
                    // The reader then seeks back to 0.
                    var expectedHash = stream.GetKnuthHash();

                    using (var reader = new BinaryReader(stream))
                    {
                        stream.Seek(0, SeekOrigin.Begin);

                        // The header is a uint32 at offset 0 that must equal the total file
                        // length, followed by a uint64 at offset 4 that must equal the hash above.
                        var length = reader.ReadUInt32();

                        if (length != streamLength)
                        {
                            Tracer.Warning("Testing image library failed: Invalid length.");

                            return false;
                        }

                        var hash = reader.ReadUInt64();

                        if (hash != expectedHash)
                        {
                            Tracer.Warning("Testing image library failed: Invalid hash.");

                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                // Any exception, such as a missing file or a short read, counts as a failed test.
                Tracer.Warning(exception, $"Testing image library failed, version error: {libraryFilePath}.");

                return false;
            }
        }
    }
}
