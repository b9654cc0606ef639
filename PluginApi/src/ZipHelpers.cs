/*
 * Unpacks, reads, lists and builds zip archives with System.IO.Compression, and reports each
 * failure as a false or null result after logging a warning, instead of throwing. Each public
 * method checks its arguments inside its own try block, adds a long-path prefix to paths at or
 * above the length limit, opens the archive, and disposes it before returning. The reading methods
 * pick one entry by a case-insensitive suffix match after turning the requested path into '/'
 * form. Folder extraction runs every entry's destination through TryGetSafeTargetFilePath before
 * any file is written. The private helpers decide what counts as a folder entry and convert
 * separators between archive form and Windows form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Zalbevan
{
    /// <summary>
    /// Holds no state: every method opens and disposes its own archive, so calls can come in any
    /// order and share nothing.
    /// </summary>
    public static class ZipHelpers
    {
        // Full path to the zip file
        // The directory path must exist, or it will be created
        public static bool ExtractToDirectory(String zipFilePath, String directoryPath)
        {
            var success = false;

            try
            {
                // The argument checks sit inside the try, so any exception they raise is logged
                // and the method returns false instead of throwing.
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                directoryPath.CheckNullOrEmptyArgument(nameof(directoryPath));

                // A path whose length reaches the limit is passed through
                // IoHelpers.AppendLongPathPrefix; a shorter path is used unchanged.
                if (zipFilePath.Length >= IO.WindowsMaxRegularPath)
                {
                    zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                }
                if (directoryPath.Length >= IO.WindowsMaxRegularPath)
                {
                    directoryPath = IoHelpers.AppendLongPathPrefix(directoryPath);
                }
                // Resolving to an absolute path first gives TryGetSafeTargetFilePath a fixed root
                // to compare against. For example, a relative 'plugins/x' becomes a full path
                // under the current directory.
                var destinationPath = Path.GetFullPath(directoryPath);
                // OpenRead opens the archive for reading only, and the using declaration disposes
                // it on every exit, including the early return for an unsafe entry.
                using var archive = ZipFile.OpenRead(zipFilePath);

                // Holds pairs of entry and checked destination, and is filled completely before
                // the first file is written.
                var extractList = new List<(ZipArchiveEntry, string)>();

                foreach (var entry in archive.Entries)
                {
                    // Folder entries hold no data; the folders a file needs are created just
                    // before that file is written.
                    if (entry.IsDirectory())
                    {
                        continue;
                    }
                    // Store all entries where safe targetFilePath was successfully created, so the actual extracting can be done in an atomic manner
                    // It's possible that all archive entries cannot be extracted. If that happen, we don't want to partially populate the destination directory.

                    // Safe targetFilePath is always created using the destinationPath path. This should take care of ".." appart in Entry.Path/destinationPath, see: https://snyk.io/research/zip-slip-vulnerability
                    if (!TryGetSafeTargetFilePath(destinationPath, entry.FullName, out var targetFilePath))
                    {
                        Tracer.Warning($"ZipHelpers.ExtractToDirectory() Entry file path contains unsafe path: \"{entry.FullName}\" from zip file: \"{zipFilePath}\", cancelling all file extracting.");
                        // One unsafe entry rejects the whole archive. Nothing has been written at
                        // this point, so the destination stays as it was.
                        return false;
                    }
                    extractList.Add((entry, targetFilePath));
                }

                // Second pass: every destination here has already passed the path check, so only
                // I/O errors can stop it. Such an error, if it persists after the retry, falls to
                // the outer catch and the method returns false.
                foreach (var (entry, targetFilePath) in extractList)
                {
                    // Entry's path subdirectories may not be present at all, due to the structure of the zip file.
                    // To make sure all paths are created before extracting the actual files, this should be called before extracting
                    try
                    {
                        IoHelpers.EnsureFileDirectoryExists(targetFilePath);
                        // With overwrite: false, an existing file raises an exception, which leads
                        // to the delete-and-retry path below rather than a silent replacement.
                        entry.ExtractToFile(targetFilePath, overwrite: false);
                    }
                    catch
                    {
                        // Exception may be due to:
                        // 1) the target file already exists (should not be the case since this is effectively a new directory we're extracting to)
                        // 2) something went wrong - e.g. path too long
                        // Either way, try to remove the target file and then give the extraction another chance
                        // UnauthorizedAccess is handled by the outer try/catch block
                        IoHelpers.DeleteFile(targetFilePath);
                        // This single retry has no catch of its own, so a second failure goes to
                        // the outer handler.
                        entry.ExtractToFile(targetFilePath, overwrite: false);
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"ZipHelpers.ExtractToDirectory() Unable to extract zip archive file \"{zipFilePath}\" to directory \"{directoryPath}\".");
            }
            return success;
        }

        // Full path to destination file
        // The directory path to file must exist, or it will be created
        // Note that this method extracts only the first matching file in zip entries, but there could be more
        // The match algorithm is currently to search entries, whose FullName ends with archiveFilePath (normalized using FileSystemPathToArchivePath)

        public static bool ExtractToFile(String zipFilePath, String archiveFilePath, String filePath)
        {
            // Follows the same pattern as ExtractToDirectory: false for a missing entry or any
            // exception.
            var success = false;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                archiveFilePath.CheckNullOrEmptyArgument(nameof(archiveFilePath));
                filePath.CheckNullOrEmptyArgument(nameof(filePath));

                if (zipFilePath.Length >= IO.WindowsMaxRegularPath)
                {
                    zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                }
                // On Windows, 'sub\file.txt' becomes 'sub/file.txt' so it can match entry names,
                // which use '/'. On other systems the path is kept as given.
                archiveFilePath = FileSystemPathToArchivePath(archiveFilePath);

                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    // Takes the first suffix match in archive order, ignoring case. 'app.json'
                    // matches 'plugin/config/App.json', and it also matches any entry such as
                    // 'myapp.json' whose name merely ends with those characters. A longer path
                    // therefore narrows the match.
                    var entry = archive.Entries.FirstOrDefault(e => e.FullName.EndsWithNoCase(archiveFilePath));
                    if (entry == null)
                    {
                        Tracer.Warning($"ZipHelpers.ExtractToFile() Could not find entry \"{archiveFilePath}\" from zip file \"{zipFilePath}\".");
                        return false;
                    }

                    try
                    {
                        // Writes the entry's decompressed bytes to filePath. An existing file
                        // makes this throw, which leads to the delete-and-retry below.
                        entry.ExtractToFile(filePath, overwrite: false);
                    }
                    catch
                    {
                        // Exception may be due to 1) the target file already exists (should not be the case since this is a new directory containing the target file)
                        // 2) something went wrong
                        // Either way, try to remove the target file and then give the extraction another chance
                        // UnauthorizedAccess is handled by the outer try/catch block
                        IoHelpers.DeleteFile(filePath);
                        // A second failure is not caught here; it ends in the outer catch, and the
                        // method returns false.
                        entry.ExtractToFile(filePath, overwrite: false);
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"ZipHelpers.ExtractToFile() Unable to extract zip archive file entry \"{archiveFilePath}\" from zip file \"{zipFilePath}\" to file \"{filePath}\".");
            }
            return success;
        }

        public static String ExtractTextFile(String zipFilePath, String textFilePath)
        {
            // Stays null when the entry is missing or reading fails. Callers get null in both
            // cases, but an empty string for an empty entry.
            String text = null;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                textFilePath.CheckNullOrEmptyArgument(nameof(textFilePath));

                if (zipFilePath.Length >= IO.WindowsMaxRegularPath)
                {
                    zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                }

                textFilePath = FileSystemPathToArchivePath(textFilePath);

                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    // Uses the same case-insensitive suffix lookup as ExtractToFile, and only the
                    // first match is read.
                    var entry = archive.Entries.FirstOrDefault(e => e.FullName.EndsWithNoCase(textFilePath));
                    if (entry == null)
                    {
                        Tracer.Warning($"ZipHelpers.ExtractTextFile() Could not find entry \"{textFilePath}\" from zip file \"{zipFilePath}\".");
                        return null;
                    }
                    // StreamReader with no encoding argument reads UTF-8 by default and switches
                    // encoding if the entry starts with a byte-order mark.
                    using (var stream = entry.Open())
                    using (var reader = new StreamReader( stream ))
                    {
                        text = reader.ReadToEnd();
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing archive or an error partway through the entry,
                // yields null.
                Tracer.Warning(ex, $"ZipHelpers.ExtractTextFile() Unable to extract zip archive file entry \"{textFilePath}\" from zip file \"{zipFilePath}\".");
                text = null;
            }
            return text;
        }

        public static byte[] ExtractBinaryFile(String zipFilePath, String binaryfilePath)
        {
            // Stays null unless the entry is found and read without an exception.
            byte[] binaryFileData = null;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                binaryfilePath.CheckNullOrEmptyArgument(nameof(binaryfilePath));

                if (zipFilePath.Length >= IO.WindowsMaxRegularPath)
                {
                    zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                }

                binaryfilePath = FileSystemPathToArchivePath(binaryfilePath);

                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    var entry = archive.Entries.FirstOrDefault(e => e.FullName.EndsWithNoCase(binaryfilePath));
                    if (entry == null)
                    {
                        Tracer.Warning($"ZipHelpers.ExtractBinaryFile() Could not find entry \"{binaryfilePath}\" from zip file \"{zipFilePath}\".");
                        return null;
                    }
                    // Read the data from the zip entry stream into a byte array
                    binaryFileData = new byte[entry.Length];
                    // The buffer was sized from the entry's uncompressed Length. An entry too
                    // large for one array makes that allocation throw, and the catch turns this
                    // into null.
                    using (var stream = entry.Open())
                    {
                        var totalRead = 0;
                        int bytesRead;
                        // Read may return fewer bytes than asked, so the loop keeps reading until
                        // the buffer is full or the stream returns 0. For example, a 10,000-byte
                        // entry might arrive as 4,096 + 4,096 + 1,808 bytes. If the stream ends
                        // early, the unfilled tail stays zero.
                        while (totalRead < binaryFileData.Length
                            && (bytesRead = stream.Read(binaryFileData, totalRead, binaryFileData.Length - totalRead)) > 0)
                        {
                            totalRead += bytesRead;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"ZipHelpers.ExtractBinaryFile() Unable to extract zip archive file entry \"{binaryfilePath}\" from zip file \"{zipFilePath}\".");
                binaryFileData = null;
            }
            return binaryFileData;
        }

        // Returns all file paths in archive in file system format
        public static List<String> GetFileNames(String zipFilePath)
        {
            // Null means failure; an archive that holds only folder entries gives an empty list
            // instead.
            List<String> fileNames = null;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));

                // Unlike the other methods, this one applies the prefix whatever the path length
                // is.
                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);

                fileNames = new List<String>();

                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        if (entry.IsDirectory())
                        {
                            continue;
                        }
                        // On Windows the names come back with Windows separators, so 'lib/a.dll'
                        // becomes 'lib\a.dll'; elsewhere they come back unchanged.
                        fileNames.Add(ArchivePathToFileSystemPath(entry.FullName));
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "ZipHelpers.GetFileNames() Unable to get file names from zip file \"" + zipFilePath + "\".");
                fileNames = null;
            }
            return fileNames;
        }

        // directoryPath is the full path of directory to add to a zip archive
        // If includeRootDirectory is set to true, then the directory itself is included in the archive, regardless of it being empty.
        // If includeRootDirectory is set to false, then only sub directories and file inside sub directiries are included in the archive. Empty subdirectories won't be included.
        public static Boolean ZipDirectory(String zipFilePath, String directoryPath, Boolean includeRootDirectory)
        {
            var success = false;
            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));

                if (zipFilePath.Length >= IO.WindowsMaxRegularPath)
                {
                    zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                }

                // CreateFromDirectory throws if the zip file already exists, so this only creates
                // new archives; that failure is logged and reported as false. Optimal trades speed
                // for smaller output.
                ZipFile.CreateFromDirectory(directoryPath, zipFilePath, System.IO.Compression.CompressionLevel.Optimal, includeRootDirectory);
                success = true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"ZipHelpers.ZipDirectory() Unable to zip directory \"{directoryPath}\" to file \"{zipFilePath}\".");
                success = false;
            }
            return success;
        }

        public static Boolean AddFilesToExistingZipArchive(String zipFilePath, IEnumerable<String> filePathsToAdd)
        {
            return AddFilesToExistingZipArchive(zipFilePath, filePathsToAdd, "");
        }

        public static Boolean AddFilesToExistingZipArchive(String zipFilePath, IEnumerable<String> filePathsToAdd, String directoryPathInArchive)
        {
            try
            {
                // Only null is checked here, so an empty zipFilePath reaches ZipFile.Open. Its
                // exception is logged, and the method returns false.
                zipFilePath.CheckNullArgument(nameof(zipFilePath));

                if (zipFilePath.Length >= IO.WindowsMaxRegularPath)
                {
                    zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                }

                filePathsToAdd.CheckNullArgument(nameof(filePathsToAdd));
                // From here on, filePathsToAdd refers to what the sequence overload returns. That
                // is what gets checked, added and, on failure, logged.
                filePathsToAdd = IoHelpers.AppendLongPathPrefix(filePathsToAdd);

                // Update mode loads the archive for editing and writes the changes when the using
                // block disposes it. An error at that point also lands in the catch.
                using (var zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Update))
                {
                    foreach (var currentFilePathToAdd in filePathsToAdd)
                    {
                        // Paths that are not existing files are skipped without a warning, so true
                        // can come back even when nothing was added.
                        if (File.Exists(currentFilePathToAdd))
                        {
                            zip.CreateEntryFromFile(currentFilePathToAdd, FileSystemPathToArchivePath(Path.Combine(directoryPathInArchive, Path.GetFileName(currentFilePathToAdd))));
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The file list is joined into the message only when it is not null, because
                // String.Join would throw on a null sequence inside the handler.
                Tracer.Warning(ex, $"ZipHelpers.AddFilesToExistingZipArchive() Unable to add files \"{(filePathsToAdd == null ? "null" : String.Join(", ", filePathsToAdd))}\" to zip archive \"{zipFilePath}\".");
                return false;
            }
        }

        // filePath - absolute path to the new zip entry's source file
        // archiveFilePath - archive entry's path in archive, path segments are divided using '/' (Any '\' is converted to '/')
        public static Boolean AddFileToExistingZipArchive(String zipFilePath, String archiveFilePath, String filePath)
        {
            var success = false;

            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));

                // Existence is checked before the argument checks and before prefixing. A null or
                // empty filePath fails File.Exists, so it is logged as an error and gives false.
                if (!File.Exists(filePath))
                {
                    Tracer.Error("ZipHelpers.AddFileToExistingZipArchive() File " + filePath + " could not be found.");
                    return false;
                }

                if (zipFilePath.Length >= IO.WindowsMaxRegularPath)
                {
                    zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                }
                if (filePath.Length >= IO.WindowsMaxRegularPath)
                {
                    filePath = IoHelpers.AppendLongPathPrefix(filePath);
                }

                // archiveFilePath is passed to CreateEntryFromFile unchanged.
                archiveFilePath.CheckNullOrEmptyArgument(nameof(archiveFilePath));
                filePath.CheckNullOrEmptyArgument(nameof(filePath));

                using (var zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Update))
                {
                    // Each call adds a new entry, which is written back to the zip file when the
                    // archive is disposed at the end of the using block.
                    zip.CreateEntryFromFile(filePath, archiveFilePath);
                }

                success = true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"ZipHelpers.AddFileToExistingZipArchive() Unable to add file \"{filePath}\" to zip archive \"{zipFilePath}\".");
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns true, if <paramref name="entryPath"/> is a safe path to create a file within <paramref name="directoryPath"/> directory.
        /// It returns false, if given path <paramref name="entryPath"/> contains 1) a "directory navigation" pattern (e.g. "../" or "..\" or ".." (if <paramref name="entryPath"/> ends with ".."))
        /// 2) a rooted path (e.g. "C:" or "/" or "\") or 3) path points outside directory
        /// </summary>
        /// <param name="directoryPath">Absolute path to a directory</param>
        /// <param name="entryPath">Path to create, may contain invalid chars</param>
        /// <param name="safeFilePath">Null or absolute path to the new file</param>
        internal static Boolean TryGetSafeTargetFilePath(String directoryPath, String entryPath, out String safeFilePath)
        {
            // Set to null first so every false return leaves it null. Exceptions from GetFullPath
            // are not caught in this method; they reach the caller, and in ExtractToDirectory that
            // makes the whole extraction return false.
            safeFilePath = null;
            // Do NO remove or change characters in entryPath. All manipulation of entryPath must be limited to things that make sense only in illegal paths, such as "rooted path" or a "directory navigation pattern"
            if (String.IsNullOrEmpty(entryPath))
            {
                return false;
            }
            // Path.DirectorySeparatorChar on Windows is '\', which is not a valid separator char in zip archives. So let's just add both and leave invalid chars intact
            if (Array.Exists(entryPath.Split('/', '\\'), element => element.EqualsExactly("..")))
            {
                // entryPath contains a "directory navigation" check such as "../" or "..\" or ".." if path ends with ".."
                return false;
            }

            // Convert to OS specific path
            var path = ArchivePathToFileSystemPath(entryPath);

            // The ".." test above works on segments. 'a/../b' splits into a, .., b and is refused,
            // while 'a/..b' or 'b..' passes because no segment is exactly "..". The
            // do/while(false) runs once, so the null-character check can leave with break and
            // reach the shared false at the end.
            do
            {
                // A null character makes the Path calls below throw, so it is rejected before they
                // run.
                if (entryPath.Contains('\0'))
                {
                    // Path contains a NULL character, should not be possible
                    // https://source.dot.net/#System.Private.CoreLib/path.cs,b25623e436749ad0
                    break;
                }

                // if Path.IsPathRooted(entryPath) is true, it's impossible to get any target path from Path.Combine(directoryPath, entryPath)
                if (Path.IsPathRooted(path) || entryPath.StartsWith('\\') || entryPath.StartsWith('/'))
                {
                    // entryPath is a rooted path, cannot create a safe target path
                    return false;
                }

                // The root path used for comparison must end with a directory separator
                var fullRootPath = Path.EndsInDirectorySeparator(directoryPath)
                    ? directoryPath
                    : $"{directoryPath}{Path.DirectorySeparatorChar}";

                // Combine with directoryPath and get full path.
                // It is possible that Path.Combine(directoryPath, entryPath) leads outside the directory, if entryPath contains something "strange", such as "@:", "aa:" etc.
                // Those cause GetFullPath -> NormalizePath -> PathHelper.TryExpandShortFileName(string path, string originalPath) to throw an exception in Windows
                // https://source.dot.net/#System.Private.CoreLib/PathHelper.Windows.cs,cd897954a08908ad
                var targetFilePath = Path.GetFullPath(Path.Combine(directoryPath, path));

                // If the end result points to a different directory than what we passed in, it means the path has a relative element to escape the directory.
                // The point here is to not rely on specifics, instead make sure particularly that the destination directory will not be escaped, no matter under what conditions.

                // Windows is case insensitive, so compare paths ignoring case there.
                static StringComparison comparison() => Helpers.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                // fullRootPath ends with a separator so that a sibling folder with a longer name
                // fails. With root '/data/out', entry 'x' resolves to '/data/out/x' and passes,
                // but a result such as '/data/outside/x' does not start with '/data/out/'. The
                // length test refuses a result that is the root itself, such as entry './'
                // resolving to '/data/out/'.
                if (!targetFilePath.StartsWith(fullRootPath, comparison()) || targetFilePath.Length <= fullRootPath.Length)
                {
                    return false;
                }
                // The resulting path is within the directory.
                safeFilePath = targetFilePath;
                // The returned path is the normalized absolute one, and ExtractToDirectory writes
                // to exactly this path.
                return true;
            }
            while (false);
            // Reached only through the break for a null character.
            return false;
        }

        /// <summary>
        /// A folder entry has an empty Name and a trailing '/'. For example, 'docs/' counts as a
        /// folder, but 'docs/readme.txt' does not.
        /// </summary>
        private static Boolean IsDirectory(this ZipArchiveEntry zipArchiveEntry)
        {
            return String.IsNullOrEmpty(zipArchiveEntry.Name) && zipArchiveEntry.FullName.EndsWith('/');
        }

        /// <summary>
        /// Only Windows needs conversion, since '/' already separates folders on other systems.
        /// </summary>
        private static String ArchivePathToFileSystemPath(String path)
        {
            return Helpers.IsWindows()
                  ? path.Replace('/', '\\')
                  : path;
        }

        /// <summary>
        /// Reverses ArchivePathToFileSystemPath so that requested paths can be compared with entry
        /// names, which use '/'.
        /// </summary>
        private static String FileSystemPathToArchivePath(String path)
        {
            return Helpers.IsWindows()
                ? path.Replace('\\', '/')
                : path;
        }
    }   // Class ZipHelpers ends
}       // Namespace Zalbevan ends
