/*
 * Stream, reader and directory helpers that log through Tracer and, apart from ReadStruct and
 * HasLinkTarget, return a fallback value (0, false or null) on error instead of throwing. The
 * directory lookups check Exists first and then stop at the first entry the lazy enumeration
 * yields, so large trees are not fully walked.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public static class IoExtensions
    {
        public static UInt64 GetKnuthHash(this Stream stream)
        {
            try
            {
                stream.CheckNullArgument(nameof(stream));

                // The hash starts from this fixed value, so an empty stream returns it unchanged.
                var hash = 14695981039346656037UL;
                Int32 readByte;
                // Reads from the current position to the end, so the stream is left at its end and
                // a second call on the same stream hashes nothing unless it is repositioned.
                while ((readByte = stream.ReadByte()) >= 0)
                {
                    // Each byte is added and then the running value is multiplied, so byte order
                    // matters: the bytes 1,2 and 2,1 produce different hashes.
                    hash += (UInt64)readByte;
                    hash *= 1099511628211UL;
                }

                return hash;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Method: GetKnuthHash Stream:[" + stream + "]");
            }

            // Reached only after an exception, such as a null stream; callers see 0 in that case.
            return 0;
        }

        public static Boolean TryReadLine(this TextReader textReader, out String line)
        {
            // Stays false when the reader is null, when ReadLine returns null at end of input, or
            // when it throws.
            var readLine = false;
            try
            {
                line = textReader?.ReadLine();
                readLine = line != null;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Method: TryReadLine");
                line = null;
            }

            return readLine;
        }

        public static Boolean HasDirectories(this DirectoryInfo directoryInfo)
        {
            try
            {
                var directoryExists = directoryInfo?.Exists;
                if (!directoryExists.GetValueOrDefault())
                {
                    return false;
                }

                // Only one MoveNext is made, so a directory with thousands of subdirectories costs
                // a single step; the using disposes the enumerator on every return.
                using var enumerator = directoryInfo.EnumerateDirectories().GetEnumerator();
                if (enumerator.MoveNext())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Method: HasDirectory DirectoryInfo:[" + directoryInfo + "]");
            }

            return false;
        }

        public static String Combine(this DirectoryInfo directoryInfo, String fileOrDirectoryName)
        {
            try
            {
                // Path.Combine returns the second argument alone when it is rooted, so passing an
                // absolute path ignores directoryInfo.
                return (directoryInfo == null) || (fileOrDirectoryName == null)
                    ? null
                    : Path.Combine(directoryInfo.FullName, fileOrDirectoryName);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Method: Combine DirectoryInfo:[" + directoryInfo + "] FileOrDirectoryName:[" + fileOrDirectoryName + "]");
                return null;
            }
        }

        public static Boolean TryGetFileInfo(this DirectoryInfo directoryInfo, String fileName, out FileInfo fileInfo)
        {
            // The name is passed on as a search mask, so wildcard characters in it still match as
            // a pattern.
            return directoryInfo.TryGetFileInfo(fileName, false, out fileInfo);
        }

        public static Boolean TryGetFileInfo(this DirectoryInfo directoryInfo, String fileNameMask, Boolean recursively, out FileInfo fileInfo)
        {
            try
            {
                var directoryExists = directoryInfo?.Exists;
                if (directoryExists.GetValueOrDefault())
                {
                    // With recursively set, subdirectories are searched too, and the first match
                    // found is returned with no further searching.
                    foreach (var foundFileInfo in directoryInfo.EnumerateFiles(fileNameMask, recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    {
                        fileInfo = foundFileInfo;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Method: TryGetFileInfo DirectoryInfo:[" + directoryInfo + "] FileNameMask:[" + fileNameMask + "] Recursively:" + recursively);
            }

            fileInfo = null;
            return false;
        }

        public static Boolean TryGetDirectoryInfo(this DirectoryInfo directoryInfo, String directoryName, out DirectoryInfo subDirectoryInfo)
        {
            return directoryInfo.TryGetDirectoryInfo(directoryName, false, out subDirectoryInfo);
        }

        public static Boolean TryGetDirectoryInfo(this DirectoryInfo directoryInfo, String directoryNameMask, Boolean recursively, out DirectoryInfo subDirectoryInfo)
        {
            try
            {
                var directoryExists = directoryInfo?.Exists;
                if (directoryExists.GetValueOrDefault())
                {
                    foreach (var foundDirectoryInfo in directoryInfo.EnumerateDirectories(directoryNameMask, recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    {
                        subDirectoryInfo = foundDirectoryInfo;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Method: TryGetDirectoryInfo DirectoryInfo:[" + directoryInfo + "] DirectoryNameMask:[" + directoryNameMask + "] Recursively:" + recursively);
            }

            subDirectoryInfo = null;
            return false;
        }

        /// <summary>
        /// Unlike the other helpers here, there is no null check or try block, so exceptions reach
        /// the caller.
        /// </summary>
        public static Boolean HasLinkTarget(this DirectoryInfo directoryInfo)
        {
            return directoryInfo.Exists && (directoryInfo.LinkTarget != null);
        }

        public static T ReadStruct<T>(this BinaryReader binaryReader) where T : unmanaged
        {
            binaryReader.CheckNullArgument(nameof(binaryReader));

            // For example, T = Int32 gives a size of 4, so four bytes are read.
            var size = Unsafe.SizeOf<T>();
            var bytes = binaryReader.ReadBytes(size);
            // A short read has still advanced the reader past the bytes it did get before the
            // exception is thrown.
            if (bytes.Length < size)
            {
                throw new EndOfStreamException($"Failed to read {size} bytes from stream to convert to type {typeof(T).Name} - Read {bytes.Length} bytes");
            }

            // The bytes are interpreted in the machine's native byte order and layout of T.
            return MemoryMarshal.Read<T>(bytes);
        }
    }
}
