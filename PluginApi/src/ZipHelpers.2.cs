namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    /// <summary>
    /// Contains helper methods for working with zip files.
    /// </summary>
    public static class ZipHelpers
    {
        #region Public methods

        /// <summary>
        /// Extracts all files in the specified zip file to an existing directory.
        /// </summary>
        /// <param name="zipFilePath">The path to the zip file to extract.</param>
        /// <param name="directoryPath">The path to the directory to extract the files to.</param>
        /// <returns><see langword="true" /> when successfull, <see langword="false" /> when not.</returns>
        public static Boolean ExtractToDirectory(String zipFilePath, String directoryPath)
        {
            // Every public method logs exceptions and reports failure through its return value
            // instead of throwing.
            var result = false;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                directoryPath.CheckNullOrEmptyArgument(nameof(directoryPath));

                // The prefix is applied before the size check and the open, so both see the same
                // path.
                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                directoryPath = IoHelpers.AppendLongPathPrefix(directoryPath);
                // Files smaller than 21 bytes are refused before the archive is opened, returning
                // false without an exception.
                if (IoHelpers.GetFileSize(zipFilePath) < 21)
                {
                    Tracer.Warning("Cannot extract files from an archive with 0 bytes of size.");
                    return false;
                }

                // Resolved once so that every target path is compared against the same absolute
                // form.
                var destinationDirectoryFullPath = Path.GetFullPath(directoryPath);
                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    // All entries are checked before any file is written, so a single unsafe entry
                    // makes the method return false with nothing extracted.
                    var entryToPath = new List<(ZipArchiveEntry, String)>();
                    foreach (var entry in archive.Entries)
                    {
                        if (entry.IsDirectory())
                        {
                            continue;
                        }

                        if (!TryGetSafeTargetFilePath(destinationDirectoryFullPath, entry.FullName, out var targetFilePath))
                        {
                            Tracer.Warning($"{nameof(ZipHelpers)}.{nameof(ExtractToDirectory)} " +
                                $"Skipping zip archive entry '{entry.FullName}' from archive '{zipFilePath}' that has been detected as " +
                                $"trying to reference a file outside of '{directoryPath}'.");
                            return false;
                        }

                        entryToPath.Add((entry, targetFilePath));
                    }

                    // Entries are only written after every entry has passed the path check in the
                    // first loop.
                    foreach ((var entry, var targetFilePath) in entryToPath)
                    {
                        // If a write fails, the target file is deleted and the write is tried once
                        // more. If the retry also throws, the outer catch returns false, and files
                        // extracted before that point stay on disk.
                        try
                        {
                            IoHelpers.EnsureFileDirectoryExists(targetFilePath);
                            entry.ExtractToFile(targetFilePath, true);
                        }
                        catch
                        {
                            IoHelpers.DeleteFile(targetFilePath);
                            entry.ExtractToFile(targetFilePath, true);
                        }
                    }
                }

                result = true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"{nameof(ZipHelpers)}.{nameof(ExtractToDirectory)}({zipFilePath},{directoryPath}) No file extracted.");
            }

            return result;
        }

        /// <summary>
        /// Extracts the specified file from a zip file.
        /// </summary>
        /// <param name="zipFilePath">The path to the zip file to extract from.</param>
        /// <param name="archiveFilePath">The path to the archive file to extract.</param>
        /// <param name="filePath">The path to place the extracted file at.</param>
        /// <returns><see langword="true" /> when successfull, <see langword="false" /> when not.</returns>
        public static Boolean ExtractToFile(String zipFilePath, String archiveFilePath, String filePath)
        {
            var result = false;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                archiveFilePath.CheckNullOrEmptyArgument(nameof(archiveFilePath));
                filePath.CheckNullOrEmptyArgument(nameof(filePath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                // On Windows, '\' becomes '/' so that the path can match entry names.
                archiveFilePath = FileSystemPathToArchivePath(archiveFilePath);

                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    // Entries are matched by a case-insensitive suffix, and the first match in
                    // archive order wins. For example, "a.txt" also matches "sub/a.txt" and
                    // "data.txt".
                    var entry = archive.Entries.FirstOrDefault(x => x.FullName.EndsWithNoCase(archiveFilePath));
                    if (entry == null)
                    {
                        Tracer.Warning($"Cannot find the archive file {archiveFilePath} to extract in the archive {zipFilePath}.");
                        return false;
                    }
                    try
                    {
                        entry.ExtractToFile(filePath, true);
                    }
                    catch
                    {
                        IoHelpers.DeleteFile(filePath);
                        entry.ExtractToFile(filePath, true);
                    }
                }

                result = true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"{nameof(ZipHelpers)}.{nameof(ExtractToFile)}({archiveFilePath},{zipFilePath},{filePath}) No file extracted.");
            }

            return result;
        }

        /// <summary>
        /// Extracts the specified text file from a zip file.
        /// </summary>
        /// <param name="zipFilePath">The path to the zip file to extract from.</param>
        /// <param name="textFilePath">The path to the archive file to extract.</param>
        /// <returns> The content of the file or null.</returns>
        public static String ExtractTextFile(String zipFilePath, String textFilePath)
        {
            String result = null;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                textFilePath.CheckNullOrEmptyArgument(nameof(textFilePath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                textFilePath = FileSystemPathToArchivePath(textFilePath);

                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    var entry = archive.Entries.FirstOrDefault(x => x.FullName.EndsWithNoCase(textFilePath));
                    if (entry == null)
                    {
                        Tracer.Warning($"Cannot find the text file {textFilePath} to read in the archive {zipFilePath}.");
                        return null;
                    }

                    using (var entryStream = entry.Open())
                    {
                        // Uses the StreamReader default of UTF-8 with byte order mark detection.
                        using (var sr = new StreamReader(entryStream))
                        {
                            result = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"{nameof(ZipHelpers)}.{nameof(ExtractTextFile)}({textFilePath},{zipFilePath}). No content read.");
            }

            return result;
        }

        /// <summary>
        /// Extracts the specified bits (Binary content) from a the specified file in a zip file.
        /// </summary>
        /// <param name="zipFilePath">The path to the zip file to extract from.</param>
        /// <param name="binaryfilePath">The path to the archive file to extract.</param>
        /// <returns> The Bits of the file or null.</returns>
        public static Byte[] ExtractBinaryFile(String zipFilePath, String binaryfilePath)
        {
            Byte[] result = null;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                binaryfilePath.CheckNullOrEmptyArgument(nameof(binaryfilePath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                binaryfilePath = FileSystemPathToArchivePath(binaryfilePath);
                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    var entry = archive.Entries.FirstOrDefault(x => x.FullName.EndsWithNoCase(binaryfilePath));
                    if (entry == null)
                    {
                        Tracer.Warning($"Cannot find the binary file {binaryfilePath} to read in the archive {zipFilePath}.");
                        return null;
                    }

                    // The buffer is sized from the uncompressed length. If the length is too large
                    // for an array, the exception is caught and null is returned.
                    var bytes = new Byte[entry.Length];

                    using (var entryStream = entry.Open())
                    {
                        // Because throwOnEndOfStream is false, a stream that ends early leaves the
                        // remaining bytes at zero instead of throwing.
                        entryStream.ReadAtLeast(bytes, bytes.Length, false);
                    }

                    result = bytes;
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex,
                    $"{nameof(ZipHelpers)}.{nameof(ExtractBinaryFile)}({binaryfilePath},{zipFilePath}). No bits read.");
            }

            return result;
        }

        /// <summary>
        /// Retrieves the list of paths to all actual (ancrhive) files contained in a zip file.
        /// </summary>
        /// <param name="zipFilePath">The path to the zip file.</param>
        /// <returns>Returns the list of paths when successfull, <see langword="null" /> when not.</returns>
        public static List<String> GetFileNames(String zipFilePath)
        {
            // An archive with no file entries gives an empty list, and a failure gives null.
            var filePaths = new List<String>();

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        if (entry.IsDirectory())
                        {
                            continue;
                        }

                        // Names are returned with the OS separator on Windows.
                        filePaths.Add(ArchivePathToFileSystemPath(entry.FullName));
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"{nameof(ZipHelpers)}.{nameof(GetFileNames)}({zipFilePath}) Failed to retrieve the file list.");
                return null;
            }

            return filePaths;
        }

        /// <summary>
        /// Adds the specified directory to a zip file.
        /// </summary>
        /// <param name="zipFilePath">The path to the zip file.</param>
        /// <param name="directoryPath">The path to the directory.</param>
        /// <param name="includeRootDirectory">
        /// Specifies whether to include the source directory name as a root directory within the archive.
        /// </param>
        /// <returns> Returns true when successfull, false when not.</returns>
        public static Boolean ZipDirectory(String zipFilePath, String directoryPath, Boolean includeRootDirectory)
        {
            var result = false;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                // directoryPath is not checked here. A null directory, or an existing zip file,
                // makes CreateFromDirectory throw, and the method returns false.
                ZipFile.CreateFromDirectory(directoryPath, zipFilePath, CompressionLevel.Optimal, includeRootDirectory);
                result = true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"{nameof(ZipHelpers)}.{nameof(ZipDirectory)}({directoryPath},{zipFilePath}) Unable to zip the directory.");
            }

            return result;
        }

        /// <summary>
        /// Compress the list of file into the root of an existing zip file.
        /// </summary>
        /// <param name="zipFilePath">The path to the existing zip file to update.</param>
        /// <param name="filePathsToAdd">The files to add.</param>
        /// <returns>Returns <see langword="true" /> when successfull, <see langword="false" /> when not.</returns>
        public static Boolean AddFilesToExistingZipArchive(String zipFilePath, IEnumerable<String> filePathsToAdd) =>
            AddFilesToExistingZipArchive(zipFilePath, filePathsToAdd, "");

        /// <summary>
        /// Compress the list of file into the specified folder of an existing zip file.
        /// </summary>
        /// <param name="zipFilePath">The path to the existing zip file to update.</param>
        /// <param name="filePathsToAdd">The files to add.</param>
        /// <param name="directoryPathInArchive">The folder where to add the files</param>
        /// <returns>Returns <see langword="true" /> when successfull, <see langword="false" /> when not.</returns>
        public static Boolean AddFilesToExistingZipArchive(String zipFilePath, IEnumerable<String> filePathsToAdd, String directoryPathInArchive)
        {
            try
            {
                // Only null is checked here. An empty zip path fails when the archive is opened
                // and returns false.
                zipFilePath.CheckNullArgument(nameof(zipFilePath));
                filePathsToAdd.CheckNullArgument(nameof(filePathsToAdd));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                filePathsToAdd = IoHelpers.AppendLongPathPrefix(filePathsToAdd);
                // In Update mode, entries are written when the archive is disposed. This also
                // happens when the loop throws, so files added before the failure are kept.
                using (var archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Update))
                {
                    foreach (var filePath in filePathsToAdd)
                    {
                        // Paths that do not exist are skipped silently and still count as success.
                        if (File.Exists(filePath))
                        {
                            // Only the file name is kept. Two sources with the same name add two
                            // entries with the same path, because creating an entry does not
                            // replace an existing one. For example, "plugins" plus "C:\x\a.dll"
                            // gives "plugins/a.dll" on Windows, and a null folder means the
                            // archive root.
                            archive.CreateEntryFromFile(filePath, FileSystemPathToArchivePath(Path.Combine(directoryPathInArchive ?? "", Path.GetFileName(filePath))));
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"{nameof(ZipHelpers)}.{nameof(AddFilesToExistingZipArchive)}" +
                    $"({(filePathsToAdd == null ? "null" : String.Join(", ", filePathsToAdd))}, {zipFilePath}, {directoryPathInArchive}) Unable to add the file(s).");
                return false;
            }
        }

        /// <summary>
        /// Compress a single file into an existing zip file.
        /// </summary>
        /// <param name="zipFilePath">The path to the existing zip file to update.</param>
        /// <param name="archiveFilePath">The archive file location in the final zip</param>
        /// <param name="filePath">The file to add.</param>
        /// <returns>Returns <see langword="true" /> when successfull, <see langword="false" /> when not.</returns>
        public static Boolean AddFileToExistingZipArchive(String zipFilePath, String archiveFilePath, String filePath)
        {
            var result = false;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                archiveFilePath.CheckNullOrEmptyArgument(nameof(archiveFilePath));
                filePath.CheckNullOrEmptyArgument(nameof(filePath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                filePath = IoHelpers.AppendLongPathPrefix(filePath);
                if (!File.Exists(filePath))
                {
                    Tracer.Error("Can't add unknown file: " + filePath);
                    return false;
                }

                using (var archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Update))
                {
                    // The archive path is used as given, with no separator conversion, and an
                    // existing entry of that name is not replaced.
                    archive.CreateEntryFromFile(filePath, archiveFilePath);
                }

                result = true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"{nameof(ZipHelpers)}.{nameof(AddFileToExistingZipArchive)}" +
                    $"(name:{archiveFilePath}, file:{filePath}, zipFile:{zipFilePath}) Unable to add the File.");
                result = false;
            }

            return result;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Returns true only when the entry resolves to a full path strictly inside the destination
        /// folder. On false, targetFilePath is null.
        /// </summary>
        internal static Boolean TryGetSafeTargetFilePath(String destinationDirectoryFullPath, String entryPath, out String targetFilePath)
        {
            targetFilePath = null;

            if (String.IsNullOrEmpty(entryPath))
            {
                return false;
            }

            if (entryPath.Contains('\0'))
            {
                return false;
            }

            // Both '/' and '\' are split on, whatever the OS, so "a\..\..\x" is refused on Linux
            // as well.
            if (entryPath.Split('/', '\\').Any(path => path.EqualsExactly("..")))
            {
                return false;
            }

            var entryFilePath = ArchivePathToFileSystemPath(entryPath);

            // Leading separators and any ':' are refused, which also covers drive-relative forms
            // such as "C:x" that IsPathRooted alone may not catch.
            if (Path.IsPathRooted(entryFilePath) ||
                entryPath.StartsWith('/') ||
                entryPath.StartsWith('\\') ||
                entryPath.Contains(':'))
            {
                return false;
            }

            // A trailing separator is added so the prefix test below cannot accept a sibling
            // folder. For example, "C:\out2\a.txt" starts with "C:\out" but not with "C:\out\".
            var normalizedDestinationDirectoryFullPath = Path.EndsInDirectorySeparator(destinationDirectoryFullPath)
                ? destinationDirectoryFullPath
                : $"{destinationDirectoryFullPath}{Path.DirectorySeparatorChar}";

            var targetFileFullPath = Path.GetFullPath(Path.Combine(normalizedDestinationDirectoryFullPath, entryFilePath));
            // The comparison ignores case only on Windows. A result of equal length means the
            // entry resolved to the destination folder itself, for example ".", and is refused.
            if (!targetFileFullPath.StartsWith(normalizedDestinationDirectoryFullPath, Helpers.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) ||
                targetFileFullPath.Length == normalizedDestinationDirectoryFullPath.Length)
            {
                return false;
            }

            targetFilePath = targetFileFullPath;
            return true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// An entry with an empty name or a trailing '/' counts as a folder and is skipped by
        /// callers.
        /// </summary>
        private static Boolean IsDirectory(this ZipArchiveEntry entry) =>
            String.IsNullOrEmpty(entry.Name) || entry.FullName.EndsWith(Path.AltDirectorySeparatorChar);

        /// <summary>
        /// Only Windows converts separators. On other systems, '\' stays part of the name.
        /// </summary>
        private static String ArchivePathToFileSystemPath(String path) =>
            Helpers.IsWindows() ? path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar) : path;

        private static String FileSystemPathToArchivePath(String path) =>
            Helpers.IsWindows() ? path.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : path;

        #endregion
    }
}
