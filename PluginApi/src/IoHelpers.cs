/*
 * Wraps System.IO file and folder operations so that callers get a Boolean, null, -1 or 0 instead
 * of an exception: each operation runs inside try/catch, logs any failure through Tracer and
 * returns its failure value. Most methods first pass their path through FixWindowsLongPath, which
 * on Windows adds the \\?\ prefix once a path is longer than 245 characters. Many then judge
 * success by checking existence again after acting. IsSafeFileName and CombinePathSafe share the
 * invalid-character and reserved-name tables. The copy methods chain CopyFiles to CopyFile to
 * CopyAttributesAndTimestamps and pass one options object whose class hierarchy carries the flags
 * for every level, while deletion refuses links and climbs parent folders only while they are
 * empty.
 */
#region Runtime/IoHelpers.cs

namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    public static partial class IoHelpers
    {
        /// <summary>
        /// Characters rejected in a single name segment, those of Windows (quotes, &lt; &gt; | : * ?, both
        /// slashes and control characters) on every system; read by FileNameHasInvalidChars and
        /// ReplaceInvalidFileNameChars, and GetInvalidFileNameChars returns this same array
        /// instance.
        /// </summary>
        private static readonly Char[] _invalidFileNameChars = "\"<>|:*?\\/".Concat(Enumerable.Range(0, 32).Select(c => (Char)c)).ToArray();
        /// <summary>
        /// Names compared in IsSafeFileName against the part of a file name before its first dot.
        /// </summary>
        private static readonly String[] _reservedWindowsDeviceNames = new[] { "CON", "PRN", "AUX", "NUL" }
            .Concat(Enumerable.Range(1, 9).SelectMany(n => new[] { $"COM{n}", $"LPT{n}" })).ToArray();

        /// <summary>
        /// Prepended by FixWindowsLongPath. AppendLongPathPrefix and CanAppendWindowsLongPath use
        /// the same text as a literal, so a path that already carries it is never prefixed twice.
        /// </summary>
        public const String LongPathPrefix = @"\\?\";

        /// <summary>
        /// Opens the file read-only, hashes the stream with its GetKnuthHash extension and closes
        /// it through the using block. Any failure, including a missing file, is logged and yields
        /// 0.
        /// </summary>
        public static ulong GetKnuthHash(String filePath)
        {
            try
            {
                filePath = IoHelpers.FixWindowsLongPath(filePath);
                using (var fileStream = File.OpenRead(filePath))
                {
                    return fileStream.GetKnuthHash();
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Source:");
                return 0;
            }
        }

        /// <summary>
        /// Rewrites platform-specific path forms, then expands %NAME% tokens with
        /// Environment.ExpandEnvironmentVariables, which leaves unknown tokens as they are. Null
        /// and empty input come back unchanged, which also guards the filePath[0] read further
        /// down.
        /// </summary>
        public static String ExpandEnvironmentVariables(String filePath)
        {
            if ((filePath == null) || (filePath.Length == 0))
            {
                return filePath;
            }

            // On Mac, replace backward slashes with normal ones
            if (Helpers.IsMacintosh())
            {
                // Runs once. On macOS, '%AppData%\Foo\a.json' becomes '%AppData%/Foo/a.json' and
                // then '/Users/Foo/a.json'.
                do
                {
                    filePath = filePath.Replace('\\', '/');

                    // Mac-ish paths that begin with "%AppData%/" need to be started with "/Users/"
                    if (filePath.StartsWithNoCase(String.Format("%{0}%/", "AppData")))
                    {
                        filePath = filePath.ReplaceNoCase(String.Format("%{0}%/", "AppData"), "/Users/");
                    }

                    // If path starts with symbolic link of the AppData folder, replace it with full path
                    if (filePath.StartsWithNoCase("~/AppData"))
                    {
                        filePath = filePath.ReplaceNoCase("~/AppData", "/Users/");
                    }
                }
                while (false);
            }

            // The macOS branch has already removed every backslash, so this block only runs on
            // other platforms. The do/while(false) lets a one-character path break out to the
            // final expansion.
            if (filePath[0] == '\\')
            {
                do
                {
                    Tracer.Warning("File path begins with '\\', checking other forms");
                    // A lone '\' has no second character to inspect, so it goes to expansion as it
                    // is.
                    if (filePath.Length < 2)
                    {
                        break;
                    }

                    // Only the '\/' form is rewritten. Any other second character returns the path
                    // at once, without expanding variables.
                    if ('/' != filePath[1])
                    {
                        Tracer.Warning("File path begins with '\\" + filePath.Substring(1, 1) +
                            "' and is of unknown form, returning original");
                        return filePath;
                    }

                    // Example on Windows: '\/Plugins' has '/' as its second character, so the else
                    // branch turns it into '%LocalAppData%/Plugins' before expansion.
                    if (Helpers.IsWindows())
                    {
                        if (filePath.StartsWithNoCase("\\\\"))
                        {
                            filePath = "%AppData%" + filePath.Substring("\\\\".Length);
                        }
                        else
                        {
                            filePath = "%LocalAppData%" + filePath.Substring(1);
                        }
                    }
                    else
                    {
                        // Elsewhere both leading characters are dropped and the rest is joined to
                        // the local application data folder, so '\/Plugins' becomes that folder
                        // plus 'Plugins'.
                        filePath = System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            filePath.Substring(2));
                    }
                }
                while (false);
            }

            // Reached by every input not returned early above, on all platforms.
            return Environment.ExpandEnvironmentVariables(filePath);
        }

        /// <summary>
        /// Null and empty are checked before Path.IsPathFullyQualified, which throws on null. A
        /// relative path such as 'data\x', or a drive-relative 'C:x', gives false.
        /// </summary>
        public static Boolean IsPathFullyQualified(String path)
            => !String.IsNullOrEmpty(path) && Path.IsPathFullyQualified(path);

        /// <summary>
        /// Turns the other platform's separator into the local one: on Windows 'a/b' becomes 'a\b',
        /// and elsewhere 'a\b' becomes 'a/b'. Null and empty come back unchanged.
        /// </summary>
        public static String FixDirectorySeparatorChar(String path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return path;
            }

            var separatorChar = Helpers.IsWindows() ? '/' : '\\';
            return path.Replace(separatorChar, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Creates the folder and any missing parents when needed. Success comes from a fresh
        /// existence check rather than from the create call, so a folder that already exists also
        /// returns true.
        /// </summary>
        public static Boolean EnsureDirectoryExists(String directoryPath)
        {
            try
            {
                directoryPath = IoHelpers.FixWindowsLongPath(directoryPath);
                if (!Directory.Exists(directoryPath))
                {
                    Tracer.Verbose($"EnsureDirectory: {directoryPath} does not exist, creating...");
                    Directory.CreateDirectory(directoryPath);
                }
                return Directory.Exists(directoryPath);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"EnsureDirectory: Error when trying to create {directoryPath}:");
                return false;
            }
        }

        /// <summary>
        /// The parent of a bare name such as 'x.txt' is empty, so the create call throws, the
        /// exception is caught and the result is false. Callers that ignore the result then go on
        /// to write in the current directory.
        /// </summary>
        public static Boolean EnsureFileDirectoryExists(String filePath)
            => IoHelpers.EnsureDirectoryExists(Path.GetDirectoryName(filePath));

        /// <summary>
        /// Returns characters that are not valid in a file or folder name.
        /// </summary>
        public static Char[] GetInvalidFileNameChars() => _invalidFileNameChars;

        /// <summary>
        /// Indicates whether the given string contains invalid file name characters.
        /// </summary>
        public static Boolean FileNameHasInvalidChars(String fileName)
            => fileName.IndexOfAny(_invalidFileNameChars) >= 0;

        /// <summary>
        /// Checks the given file name is not empty, does not contain invalid characters or structures, etc. 
        /// </summary>
        public static Boolean IsSafeFileName(String fileName)
        {
            // Null, empty and any name of 241 characters or more are refused outright.
            if (String.IsNullOrEmpty(fileName) || (fileName.Length > 240))
            {
                return false;
            }

            if (IoHelpers.FileNameHasInvalidChars(fileName))
            {
                return false;
            }

            // Trailing dot has special meaning on Windows
            if (fileName.EndsWith('.'))
            {
                return false;
            }

            // Names that start with a dot, such as '.config', skip the reserved-name test. For
            // other names only the text before the first dot is compared, with trailing spaces
            // trimmed: 'report.v2.txt' checks 'report', and 'aux .txt' checks 'aux'.
            if (!fileName.StartsWith('.'))
            {
                var dotIndex = fileName.IndexOf('.');
                var checkedName = dotIndex < 0 ? fileName : fileName.Substring(0, dotIndex);
                if (_reservedWindowsDeviceNames.ContainsNoCase(checkedName.TrimEnd()))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the joined path only when the name passes IsSafeFileName and the full result
        /// still lies under the full directory path. Otherwise it returns null, logging the
        /// empty-directory and prefix-check cases.
        /// </summary>
        public static String CombinePathSafe(String directoryPath, String fileName)
        {
            if (String.IsNullOrEmpty(directoryPath))
            {
                Tracer.Error("Trying to combine a null or empty directory path with filename " + fileName + ".");
                return null;
            }

            if (!IoHelpers.IsSafeFileName(fileName))
            {
                return null;
            }

            var combinedPath = Path.Combine(directoryPath, fileName);
            // The directory's trailing separator is trimmed and exactly one is appended, so
            // 'C:\data' and 'C:\data\' both give the prefix 'C:\data\', and a result such as
            // 'C:\data2\x' cannot match. Case is ignored only on Windows.
            var validOutcome = Path.GetFullPath(combinedPath).StartsWith(
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(directoryPath)) + Path.DirectorySeparatorChar,
                Helpers.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

            if (!validOutcome)
            {
                Tracer.Error(
                    $"Failed validation when combining filename {fileName} with a directory path {directoryPath}.");
                return null;
            }

            // Returns the plain join, not the full path used in the check above.
            return combinedPath;
        }

        /// <summary>
        /// Without a replacement, each invalid character is percent-escaped with Uri.HexEscape;
        /// with one, every invalid character is replaced by that string. Null and empty input come
        /// back unchanged.
        /// </summary>
        public static String ReplaceInvalidFileNameChars(String fileName, String replacement = null)
        {
            if (fileName.IsNullOrEmpty())
            {
                return fileName;
            }

            if (replacement == null)
            {
                // Use url encoding if no replacement string specified
                var index = -1;
                // Each pass escapes every copy of the first invalid character found, then searches
                // again. For example, if ':' is in the set, 'a:b:c' becomes 'a%3Ab%3Ac' in one
                // pass. The loop ends once IndexOfAny finds no more.
                while ((index = fileName.IndexOfAny(_invalidFileNameChars)) >= 0)
                {
                    replacement = Uri.HexEscape(fileName[index]);
                    fileName = fileName.Replace($"{fileName[index]}", replacement);
                }

                return fileName;
            }

            // Split yields one gap per invalid character, so adjacent ones each get their own
            // replacement: with '_', 'a<>b' becomes 'a__b' when '<' and '>' are in the set.
            return String.Join(replacement, fileName.Split(_invalidFileNameChars));
        }

        public static Boolean FileExists(String? filePath)
            => !String.IsNullOrEmpty(filePath) && File.Exists(filePath);

        /// <summary>
        /// Same test as the overload above, and the argument is left as it is.
        /// </summary>
        public static Boolean FileExists(ref String filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                return false;
            }

            if (File.Exists(filePath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns -1 both when the file is missing and when reading its length fails. An existing
        /// empty file gives 0.
        /// </summary>
        public static Int64 GetFileSize(string filePath)
        {
            try
            {
                return IoHelpers.FileExists(ref filePath) ? new FileInfo(filePath).Length : -1;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"GetFileSize: Failed to get file size for {filePath}, returning -1");
                return -1;
            }
        }

        /// <summary>
        /// Leaves an existing file untouched, keeping its contents. Otherwise it creates parent
        /// folders and then a zero-length file, and the result comes from a final existence check.
        /// </summary>
        public static Boolean CreateEmptyFile(string filePath)
        {
            try
            {
                do
                {
                    filePath = IoHelpers.FixWindowsLongPath(filePath);
                    if (File.Exists(filePath))
                    {
                        break;
                    }

                    Tracer.Verbose($"CreateEmptyFile: {filePath} does not exist, creating a new empty file.");
                    IoHelpers.EnsureFileDirectoryExists(filePath);
                    // File.Create returns an open stream; disposing it at once releases the handle
                    // so later callers can open the file.
                    File.Create(filePath).Dispose();
                }
                while (false);

                return File.Exists(filePath);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"CreateEmptyFile: Failed to create empty file {filePath}:");
                return false;
            }
        }

        /// <summary>
        /// Default options: no overwrite, and no attributes or timestamps copied.
        /// </summary>
        public static Boolean CopyFile(String sourceFilePath, String targetFilePath)
            => IoHelpers.CopyFile(sourceFilePath, targetFilePath, new CopyFileOptions());

        /// <param name="overwrite">If TRUE, existing target file will be removed prior copying.</param>
        public static Boolean CopyFile(String sourceFilePath, String targetFilePath, Boolean overwrite)
            => IoHelpers.CopyFile(sourceFilePath, targetFilePath, new CopyFileOptions(overwrite));

        /// <summary>
        /// With OverwriteIfExists false, an existing target is left as it is and the call still
        /// returns true, because success is judged by the target existing afterwards. Parent
        /// folders of the target are created before copying. Attributes and timestamps follow the
        /// options only when a copy actually happened.
        /// </summary>
        public static Boolean CopyFile(String sourceFilePath, String targetFilePath, CopyFileOptions options)
        {
            try
            {
                Tracer.Verbose(
                    $"CopyFile: from {sourceFilePath} to {targetFilePath}, overwrite {options.OverwriteIfExists}.");
                // A missing, null or empty source logs a warning and returns false before the
                // target is touched.
                if (!IoHelpers.FileExists(ref sourceFilePath))
                {
                    Tracer.Warning($"CopyFile: Source file {sourceFilePath} does not exist.");
                    return false;
                }

                if (options.OverwriteIfExists)
                {
                    IoHelpers.EnsureFileDirectoryExists(targetFilePath);
                    File.Copy(sourceFilePath, targetFilePath, overwrite: true);
                    // Its result is ignored; with every option flag false it changes nothing.
                    IoHelpers.CopyAttributesAndTimestamps(sourceFilePath, targetFilePath, options);
                }
                else
                {
                    if (!File.Exists(targetFilePath))
                    {
                        IoHelpers.EnsureFileDirectoryExists(targetFilePath);
                        File.Copy(sourceFilePath, targetFilePath, overwrite: false);
                        IoHelpers.CopyAttributesAndTimestamps(sourceFilePath, targetFilePath, options);
                    }
                }

                return File.Exists(targetFilePath);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex,
                    $"CopyFile: {sourceFilePath} -> {targetFilePath} failed, overwrite: {options.OverwriteIfExists}");
                return false;
            }
        }

        /// <summary>
        /// Default options: no overwrite, and nothing beyond file contents copied.
        /// </summary>
        public static Boolean CopyFiles(String sourceDirectoryPath, String searchPattern,
            String targetDirectoryPath)
            => IoHelpers.CopyFiles(sourceDirectoryPath, searchPattern, targetDirectoryPath,
                new CopyFileOptions());

        /// <param name="overwrite">If TRUE, existing target files will be removed prior copying.</param>
        public static Boolean CopyFiles(String sourceDirectoryPath, String searchPattern,
            String targetDirectoryPath, Boolean overwrite)
            => IoHelpers.CopyFiles(sourceDirectoryPath, searchPattern, targetDirectoryPath,
                new CopyFileOptions(overwrite));

        /// <summary>
        /// Copies each top-level file of the source folder that matches the pattern to the same
        /// name in the target folder. It stops at the first failed copy and leaves files already
        /// copied in place. A missing source folder throws inside the try and returns false.
        /// </summary>
        public static Boolean CopyFiles(String sourceDirectoryPath, String searchPattern,
            String targetDirectoryPath, CopyFileOptions options)
        {
            try
            {
                Tracer.Trace(
                    $"CopyFiles: from {sourceDirectoryPath}[{searchPattern}] to {targetDirectoryPath}, overwrite: {options.OverwriteIfExists}");
                foreach (var fileInfo in new DirectoryInfo(sourceDirectoryPath).EnumerateFiles(searchPattern))
                {
                    if (!IoHelpers.CopyFile(fileInfo.FullName, Path.Combine(targetDirectoryPath, fileInfo.Name),
                        options))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"CopyFiles: failed");
                return false;
            }
        }

        /// <summary>
        /// Parent folders of the target are created first. With overwrite false an existing target
        /// makes the move fail; with true it is replaced. Success is judged by the target existing
        /// afterwards.
        /// </summary>
        public static Boolean MoveFile(String sourceFilePath, String targetFilePath, Boolean overwrite)
        {
            try
            {
                Tracer.Verbose($"MoveFile: from {sourceFilePath} to {targetFilePath}, overwrite {overwrite}.");
                sourceFilePath = IoHelpers.FixWindowsLongPath(sourceFilePath);
                targetFilePath = IoHelpers.FixWindowsLongPath(targetFilePath);
                if (!IoHelpers.FileExists(ref sourceFilePath))
                {
                    Tracer.Warning($"MoveFile: Source file {sourceFilePath} does not exist.");
                    return false;
                }

                IoHelpers.EnsureFileDirectoryExists(targetFilePath);
                File.Move(sourceFilePath, targetFilePath, overwrite);
                return File.Exists(targetFilePath);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"MoveFile: {sourceFilePath} -> {targetFilePath} failed, overwrite: {overwrite}");
                return false;
            }
        }

        /// <summary>
        /// A missing file, or a null or empty path, counts as success. A file that is a link is
        /// refused with false instead of being deleted, and a file still present after File.Delete
        /// also returns false.
        /// </summary>
        public static Boolean DeleteFile(String filePath)
        {
            try
            {
                Tracer.Verbose($"Deleting: {filePath}");
                if (IoHelpers.FileExists(ref filePath))
                {
                    if (IoHelpers.FileHasLinkTarget(filePath))
                    {
                        Tracer.Warning($"{filePath} has link target, skipping.");
                        return false;
                    }

                    File.Delete(filePath);
                    if (File.Exists(filePath))
                    {
                        Tracer.Warning($"{filePath} was not deleted.");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"{filePath} deletion failed:");
                return false;
            }
        }

        /// <summary>
        /// Splits one pattern path into a folder and a pattern: 'C:\logs\*.log' becomes folder
        /// 'C:\logs' and pattern '*.log'.
        /// </summary>
        public static Boolean DeleteFiles(String searchPattern)
        {
            var directoryPath = Path.GetDirectoryName(searchPattern);
            searchPattern = Path.GetFileName(searchPattern);

            return IoHelpers.DeleteFiles(directoryPath, searchPattern);
        }

        /// <summary>
        /// Deletes matching top-level files one by one through DeleteFile and stops at the first
        /// failure. A link among the matches therefore ends the run with false, after the files
        /// handled before it are already gone.
        /// </summary>
        public static Boolean DeleteFiles(String directoryPath, String searchPattern)
        {
            try
            {
                directoryPath = IoHelpers.FixWindowsLongPath(directoryPath);
                Tracer.Verbose(
                    $"DeleteFiles: Deleting {searchPattern} from {directoryPath}");
                var directoryInfo = new DirectoryInfo(directoryPath);
                foreach (var fileInfo in directoryInfo.EnumerateFiles(searchPattern))
                {
                    if (!IoHelpers.DeleteFile(fileInfo.FullName))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"DeleteFiles: Deleting {searchPattern} from {directoryPath} failed:");
                return false;
            }
        }

        /// <summary>
        /// Deletes the target file and all subsequent empty directories in the path.
        /// </summary>
        public static Boolean DeleteFileAndEmptyDirectories(String filePath)
        {
            try
            {
                if (!IoHelpers.DeleteFile(filePath))
                {
                    return false;
                }

                // Climbs from the file's folder toward the root, deleting each folder only while
                // it is empty; the first folder that is not empty or cannot be deleted ends the
                // climb. For '/a/b/c.txt' it tries '/a/b', then '/a', then '/'. The result is true
                // once the file is gone, whatever happened to the folders.
                var directoryPath = Path.GetDirectoryName(filePath);
                while (!String.IsNullOrEmpty(directoryPath))
                {
                    if (!IoHelpers.DeleteEmptyDirectory(directoryPath))
                    {
                        break;
                    }

                    directoryPath = Path.GetDirectoryName(directoryPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Deleting file {filePath} and subsequent empty directories failed:");
                return false;
            }
        }

        public static Boolean DirectoryExists(String directoryPath)
        {
            // Null and empty return false before the long-path fix and the existence check.
            if (String.IsNullOrEmpty(directoryPath))
            {
                return false;
            }

            directoryPath = IoHelpers.FixWindowsLongPath(directoryPath);
            return Directory.Exists(directoryPath);
        }

        /// <summary>
        /// The out value is a DirectoryInfo even when the folder does not exist, so callers must
        /// check the return value. It is null only when the query throws.
        /// </summary>
        public static Boolean TryGetDirectoryInfo(String directoryPath, out DirectoryInfo directoryInfo)
        {
            directoryInfo = null;
            try
            {
                directoryPath = IoHelpers.FixWindowsLongPath(directoryPath);
                directoryInfo = new DirectoryInfo(directoryPath);
                return directoryInfo.Exists;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"TryGetDirectoryInfo: Failed to query {directoryPath}:");
                directoryInfo = null;
                return false;
            }
        }

        /// <summary>
        /// Like EnsureDirectoryExists, without the verbose log: missing parents are created too,
        /// and an existing folder returns true.
        /// </summary>
        public static Boolean CreateDirectory(String directoryPath)
        {
            try
            {
                directoryPath = IoHelpers.FixWindowsLongPath(directoryPath);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                return Directory.Exists(directoryPath);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"CreateDirectory {directoryPath} failed:");
                return false;
            }
        }

        /// <summary>
        /// Empties the folder but keeps it. Each file goes through DeleteFile and each subfolder
        /// through DeleteDirectory, and their results are ignored, so true only means the folder
        /// was missing or enumeration did not throw. Links are skipped and stay behind.
        /// </summary>
        public static Boolean ClearDirectory(String directoryPath)
        {
            try
            {
                directoryPath = IoHelpers.FixWindowsLongPath(directoryPath);
                Tracer.Warning($"ClearDirectory: {directoryPath}");
                var directoryInfo = new DirectoryInfo(directoryPath);
                if (!directoryInfo.Exists)
                {
                    return true;
                }

                // Files go first, then subfolders, each of which is removed with its whole tree.
                foreach (var fileInfo in directoryInfo.EnumerateFiles())
                {
                    IoHelpers.DeleteFile(fileInfo.FullName);
                }

                foreach (var subDirectoryInfo in directoryInfo.EnumerateDirectories())
                {
                    IoHelpers.DeleteDirectory(subDirectoryInfo.FullName);
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"ClearDirectory: {directoryPath} failed:");
                return false;
            }
        }

        /// <summary>
        /// A missing folder is created; an existing one is emptied through ClearDirectory and kept.
        /// </summary>
        public static Boolean ClearOrCreateDirectory(String directoryPath)
            => !IoHelpers.DirectoryExists(directoryPath)
                ? IoHelpers.CreateDirectory(directoryPath)
                : IoHelpers.ClearDirectory(directoryPath);

        /// <summary>
        /// Always adds the long-path prefix on Windows, whatever the length, before checking and
        /// deleting. A missing folder counts as success and a folder that is itself a link is
        /// refused with false. Otherwise the whole tree is deleted and a final existence check
        /// decides the result.
        /// </summary>
        public static Boolean DeleteDirectory(String directoryPath)
        {
            try
            {
                directoryPath = IoHelpers.AppendLongPathPrefix(IoHelpers.GetFullPath(directoryPath));
                Tracer.Verbose($"DeleteDirectory: {directoryPath}");
                if (!Directory.Exists(directoryPath))
                {
                    return true;
                }

                if (IoHelpers.DirectoryHasLinkTarget(directoryPath))
                {
                    Tracer.Warning($"Directory has link target, skipping.");
                    return false;
                }

                Directory.Delete(directoryPath, recursive: true);
                if (Directory.Exists(directoryPath))
                {
                    Tracer.Warning($"{directoryPath} was not deleted.");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Deleting Directory {directoryPath} failed:");
                return false;
            }
        }

        /// <summary>
        /// A missing folder returns true. A folder holding any file or subfolder returns false and
        /// is kept.
        /// </summary>
        public static Boolean DeleteEmptyDirectory(String directoryPath)
        {
            try
            {
                directoryPath = IoHelpers.FixWindowsLongPath(directoryPath);
                if (!Directory.Exists(directoryPath))
                {
                    return true;
                }

                var directoryInfo = new DirectoryInfo(directoryPath);
                // The loop returns on the first entry, so emptiness is known without listing the
                // whole folder.
                foreach (var subItem in directoryInfo.EnumerateFileSystemInfos())
                {
                    return false;
                }

                Tracer.Verbose($"DeleteEmptyDirectory: {directoryPath} empty, deleting...");
                IoHelpers.DeleteDirectory(directoryPath);
                return !Directory.Exists(directoryPath);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"DeleteEmptyDirectory: Failed to delete {directoryPath}:");
                return false;
            }
        }

        /// <summary>
        /// Unlike DeleteEmptyDirectory, a missing folder gives false here, and so does any
        /// enumeration error.
        /// </summary>
        public static Boolean IsDirectoryEmpty(String directoryPath)
        {
            try
            {
                directoryPath = IoHelpers.FixWindowsLongPath(directoryPath);
                if (!Directory.Exists(directoryPath))
                {
                    return false;
                }

                var directoryInfo = new DirectoryInfo(directoryPath);
                foreach (var subItem in directoryInfo.EnumerateFileSystemInfos())
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"IsDirectoryEmpty: Failed to enumerate files in {directoryPath}:");
                return false;
            }
        }

        /// <summary>
        /// Default options: no overwrite, no clean copy, and no attributes or timestamps copied.
        /// </summary>
        public static Boolean CopyDirectory(String sourceDirectoryPath, String targetDirectoryPath)
            => IoHelpers.CopyDirectory(sourceDirectoryPath, targetDirectoryPath, new CopyDirectoryOptions());

        /// <param name="cleanCopy">If TRUE, files in source will be copied to the target after clearing the target directory.</param>
        public static Boolean CopyDirectory(String sourceDirectoryPath, String targetDirectoryPath, Boolean cleanCopy)
            => IoHelpers.CopyDirectory(sourceDirectoryPath, targetDirectoryPath,
                new CopyDirectoryOptions(cleanCopy));

        /// <summary>
        /// With CreateCleanCopy the target folder is emptied, or created, before anything is
        /// copied; the other flags go on to the recursive copy. A missing source folder gives
        /// false with a warning.
        /// </summary>
        public static Boolean CopyDirectory(String sourceDirectoryPath, String targetDirectoryPath, CopyDirectoryOptions options)
        {
            try
            {
                Tracer.Verbose(
                    $"CopyDirectory: from {sourceDirectoryPath} to {targetDirectoryPath}, clean copy {options.CreateCleanCopy}, overwrite {options.OverwriteIfExists}.");
                if (!IoHelpers.TryGetDirectoryInfo(sourceDirectoryPath, out var directoryInfo))
                {
                    Tracer.Warning($"CopyDirectory: Source directory {sourceDirectoryPath} does not exist.");
                    return false;
                }

                if (options.CreateCleanCopy && !IoHelpers.ClearOrCreateDirectory(targetDirectoryPath))
                {
                    return false;
                }

                return IoHelpers.CopyDirectory(directoryInfo, IoHelpers.FixWindowsLongPath(targetDirectoryPath), ref options);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"CopyDirectory: {sourceDirectoryPath} -> {targetDirectoryPath} failed:");
                return false;
            }
        }

        /// <summary>
        /// Applies the long-path fix, then calls HasDirectories on the DirectoryInfo. Any
        /// exception, such as a denied folder, gives false.
        /// </summary>
        public static Boolean HasDirectories(String directoryPath)
        {
            try
            {
                directoryPath = IoHelpers.FixWindowsLongPath(directoryPath);
                var directoryInfo = new DirectoryInfo(directoryPath);
                return directoryInfo.HasDirectories();
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"HasDirectories: Failed to check {directoryPath}:");
                return false;
            }
        }

        /// <summary>
        /// Files are checked before folders. On a missing path or an exception, the out value is 0
        /// and the result is false.
        /// </summary>
        public static Boolean TryGetAttributes(String path, out FileAttributes fileAttributes)
        {
            try
            {
                path = IoHelpers.FixWindowsLongPath(path);
                if (File.Exists(path))
                {
                    fileAttributes = new FileInfo(path).Attributes;
                    return true;
                }
                else if (Directory.Exists(path))
                {
                    fileAttributes = new DirectoryInfo(path).Attributes;
                    return true;
                }
                else
                {
                    Tracer.Warning($"TryGetFileAttributes: {path} does not exist.");
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"TryGetFileAttributes: Failed to get attributes for {path}.");
            }

            fileAttributes = 0;
            return false;
        }

        /// <summary>
        /// Replaces the whole attribute set rather than adding flags, on a file first or else a
        /// folder. Returns false when the path is missing or setting fails.
        /// </summary>
        public static Boolean SetAttributes(String path, FileAttributes fileAttributes)
        {
            try
            {
                path = IoHelpers.FixWindowsLongPath(path);
                if (File.Exists(path))
                {
                    new FileInfo(path).Attributes = fileAttributes;
                    return true;
                }
                else if (Directory.Exists(path))
                {
                    new DirectoryInfo(path).Attributes = fileAttributes;
                    return true;
                }
                else
                {
                    Tracer.Warning($"SetAttributes {fileAttributes}: {path} does not exist.");
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"SetAttributes {fileAttributes}: Failed for {path}");
            }

            return false;
        }

        public static Boolean CopyAttributesAndTimestamps(String sourcePath, String targetPath)
            => IoHelpers.CopyAttributesAndTimestamps(sourcePath, targetPath,
                new CopyAttributesAndTimestampsOptions());

        /// <summary>
        /// Both paths must exist as a file or folder; then only the flagged properties are copied.
        /// With every flag false, as in the defaults, it still returns true once both exist.
        /// </summary>
        public static Boolean CopyAttributesAndTimestamps(String sourcePath, String targetPath,
            CopyAttributesAndTimestampsOptions options)
        {
            try
            {
                if (IoHelpers.TryGetFileSystemInfo(sourcePath, out var sourceFsInfo)
                    && IoHelpers.TryGetFileSystemInfo(targetPath, out var targetFsInfo))
                {
                    if (options.CopyAttributes)
                    {
                        targetFsInfo.Attributes = sourceFsInfo.Attributes;
                    }

                    if (options.CopyCreationTime)
                    {
                        targetFsInfo.CreationTime = sourceFsInfo.CreationTime;
                    }

                    if (options.CopyLastAccessTime)
                    {
                        targetFsInfo.LastAccessTime = sourceFsInfo.LastAccessTime;
                    }

                    if (options.CopyLastWriteTime)
                    {
                        targetFsInfo.LastWriteTime = sourceFsInfo.LastWriteTime;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"CopyAttributesAndTimestamps: Failed to copy attrs/timestamps:");
            }

            return false;
        }

        /// <summary>
        /// Has no try/catch of its own; CopyAttributesAndTimestamps catches what it throws. A file
        /// wins over a folder, and a missing path logs a warning and yields null with false.
        /// </summary>
        public static Boolean TryGetFileSystemInfo(String path, out FileSystemInfo fileSystemInfo)
        {
            path = IoHelpers.FixWindowsLongPath(path);
            if (File.Exists(path))
            {
                fileSystemInfo = new FileInfo(path);
                return true;
            }
            else if (Directory.Exists(path))
            {
                fileSystemInfo = new DirectoryInfo(path);
                return true;
            }
            else
            {
                Tracer.Warning($"TryGetFileSystemInfo: {path} does not exist.");
            }

            fileSystemInfo = null;
            return false;
        }

        /// <summary>
        /// Returns null when the file is missing or reading fails, so an empty string means an
        /// existing empty file.
        /// </summary>
        public static String ReadTextFile(String filePath)
            => IoHelpers.TryReadTextFile(filePath, out var fileContent) ? fileContent : null;

        /// <summary>
        /// Missing, null or empty paths log a warning and return false with null content.
        /// File.ReadAllText picks the encoding from a byte order mark and reads UTF-8 otherwise.
        /// </summary>
        public static Boolean TryReadTextFile(String? filePath, out String fileContent)
        {
            fileContent = null;
            try
            {
                if (!IoHelpers.FileExists(ref filePath))
                {
                    Tracer.Warning($"TryReadTextFile: {filePath} does not exist.");
                    return false;
                }

                fileContent = File.ReadAllText(filePath);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"TryReadTextFile: Failed to read {filePath}:");
                return false;
            }
        }

        /// <summary>
        /// Creates parent folders, then overwrites any existing file; null text writes an empty
        /// file.
        /// </summary>
        public static Boolean WriteTextFile(String filePath, String text)
        {
            try
            {
                filePath = IoHelpers.FixWindowsLongPath(filePath);
                IoHelpers.EnsureFileDirectoryExists(filePath);
                File.WriteAllText(filePath, text ?? "");
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"WriteTextFile: Failed to write {filePath}:");
                return false;
            }
        }

        /// <summary>
        /// Null or empty text returns true without touching the disk, so the file is not created.
        /// Otherwise missing folders and the file are created and the text is added at the end.
        /// </summary>
        public static Boolean AppendTextFile(String filePath, String text)
        {
            try
            {
                if (String.IsNullOrEmpty(text))
                {
                    return true;
                }

                filePath = IoHelpers.FixWindowsLongPath(filePath);
                IoHelpers.EnsureFileDirectoryExists(filePath);
                File.AppendAllText(filePath, text);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"AppendTextFile: Failed to write {filePath}:");
                return false;
            }
        }

        /// <summary>
        /// Null on a missing file or a read error; an existing empty file gives an empty array.
        /// </summary>
        public static Byte[] ReadBinaryFile(String filePath)
            => IoHelpers.TryReadBinaryFile(filePath, out var fileContent) ? fileContent : null;

        public static Boolean TryReadBinaryFile(String filePath, out Byte[] fileContent)
        {
            fileContent = null;
            try
            {
                filePath = IoHelpers.FixWindowsLongPath(filePath);
                if (!File.Exists(filePath))
                {
                    Tracer.Warning($"TryReadBinaryFile: {filePath} does not exist.");
                    return false;
                }

                fileContent = File.ReadAllBytes(filePath);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"TryReadBinaryFile: Failed to read {filePath}:");
                return false;
            }
        }

        /// <summary>
        /// Creates parent folders and overwrites the file; null data writes a zero-length file.
        /// </summary>
        public static Boolean WriteBinaryFile(String filePath, Byte[] data)
        {
            try
            {
                filePath = IoHelpers.FixWindowsLongPath(filePath);
                IoHelpers.EnsureFileDirectoryExists(filePath);
                File.WriteAllBytes(filePath, data ?? Array.Empty<Byte>());
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Writing to {filePath} failed:");
                return false;
            }
        }

        /// <summary>
        /// Adds the \\?\ prefix only on Windows, only when it is absent, and only for paths over
        /// 245 characters: a 250-character 'C:\...' path becomes '\\?\C:\...', while a
        /// 245-character one stays as it is. The null check in CanAppendWindowsLongPath runs first,
        /// so the Length read never sees null.
        /// </summary>
        public static String? FixWindowsLongPath(String? filePath)
            => IoHelpers.CanAppendWindowsLongPath(filePath) && filePath.Length > 245
                ? LongPathPrefix + filePath
                : filePath;

        /// <summary>
        /// Null input gives null. The mapping is lazy, so each path is fixed as the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<String> FixWindowsLongPath(IEnumerable<String> filePaths)
            => filePaths?.Select(IoHelpers.FixWindowsLongPath);

        /// <summary>
        /// Same tests as FixWindowsLongPath without the length limit, so on Windows even a short
        /// path such as 'C:\tmp' becomes '\\?\C:\tmp'.
        /// </summary>
        public static String? AppendLongPathPrefix(String? filePath)
            => IoHelpers.CanAppendWindowsLongPath(filePath) ? LongPathPrefix + filePath : filePath;

        public static IEnumerable<String> AppendLongPathPrefix(IEnumerable<String> filePaths)
            => filePaths?.Select(IoHelpers.AppendLongPathPrefix);

        /// <summary>
        /// False off Windows, for null, and for a path that already starts with the prefix.
        /// </summary>
        private static Boolean CanAppendWindowsLongPath(String? filePath)
            => Helpers.IsWindows() && filePath is not null && filePath.StartsWithExactly(LongPathPrefix) == false;

        /// <summary>
        /// Falls back to the input when Path.GetFullPath throws, for example on null or empty
        /// input.
        /// </summary>
        public static String GetFullPath(String path)
        {
            try
            {
                return Path.GetFullPath(path);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Get full path failed for path: " + path + " continuing with original path:");
                return path;
            }
        }

        /// <summary>
        /// Builds a random name in the given folder, or in the temp folder when none is given, and
        /// retries until no file of that name exists; it creates no file. An extension without a
        /// dot gets one and no extension gives '.tmp'. For example, 'log' yields a name such as
        /// 'k3d9x2qa.log' after Path.ChangeExtension replaces the random extension.
        /// </summary>
        public static String GetUniqueFilePath(String directoryPath = null, String fileExtension = null)
        {
            var filePath = "";
            try
            {
                directoryPath = String.IsNullOrEmpty(directoryPath)
                    ? Path.GetTempPath()
                    : IoHelpers.FixWindowsLongPath(directoryPath);

                if (String.IsNullOrEmpty(fileExtension))
                {
                    fileExtension = ".tmp";
                }
                else if (fileExtension[0] != '.')
                {
                    fileExtension = "." + fileExtension;
                }

                do
                {
                    filePath = Path.ChangeExtension(Path.Combine(directoryPath, Path.GetRandomFileName()),
                        fileExtension);
                }
                while (File.Exists(filePath));
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Failed to get a unique file path in {directoryPath}:");
                filePath = null;
            }

            return filePath;
        }

        /// <summary>
        /// Works like GetUniqueFilePath for folders: the random name keeps its own dotted part,
        /// nothing is created, and an exception gives null.
        /// </summary>
        public static String GetUniqueDirectoryPath(String directoryPath = null)
        {
            var directoryName = "";
            try
            {
                directoryPath = String.IsNullOrEmpty(directoryPath)
                    ? Path.GetTempPath()
                    : IoHelpers.FixWindowsLongPath(directoryPath);

                do
                {
                    directoryName = Path.Combine(directoryPath, Path.GetRandomFileName());
                }
                while (Directory.Exists(directoryName));
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Failed to get a unique directory path in {directoryPath}:");
                directoryName = null;
            }

            return directoryName;
        }

        /// <summary>
        /// True only for an existing folder that is a link; an exception is logged and read as
        /// false.
        /// </summary>
        public static Boolean DirectoryHasLinkTarget(String directoryPath)
        {
            try
            {
                return Directory.Exists(directoryPath) && new DirectoryInfo(directoryPath).LinkTarget != null;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"File {directoryPath} has link target:");
                return false;
            }
        }

        /// <summary>
        /// Same test for files: true only for an existing file that is a link.
        /// </summary>
        public static Boolean FileHasLinkTarget(String filePath)
        {
            try
            {
                return File.Exists(filePath) && new FileInfo(filePath).LinkTarget != null;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"File {filePath} has link target:");
                return false;
            }
        }

        /// <summary>
        /// Checks for a folder first, then a file; a missing path or an exception gives false.
        /// </summary>
        public static Boolean FileSystemObjectHasLinkTarget(String path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    return new DirectoryInfo(path).LinkTarget != null;
                }

                if (File.Exists(path))
                {
                    return new FileInfo(path).LinkTarget != null;
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"File system object {path} has link target:");
            }

            return false;
        }

        /// <summary>
        /// Recursive step: makes sure the target folder exists, copies subfolders depth-first, then
        /// the files of this level through CopyFile, and finally this folder's attributes and
        /// timestamps per the options. The first failure stops the whole copy and returns false up
        /// the chain, leaving whatever was already copied.
        /// </summary>
        private static Boolean CopyDirectory(DirectoryInfo directoryInfo, String targetDirectoryPath,
            ref CopyDirectoryOptions options)
        {
            if (!IoHelpers.EnsureDirectoryExists(targetDirectoryPath))
            {
                return false;
            }

            foreach (var subItem in directoryInfo.EnumerateDirectories())
            {
                if (!CopyDirectory(subItem, Path.Combine(targetDirectoryPath, subItem.Name), ref options))
                {
                    return false;
                }
            }

            foreach (var subItem in directoryInfo.EnumerateFiles())
            {
                if (!IoHelpers.CopyFile(subItem.FullName, Path.Combine(targetDirectoryPath, subItem.Name),
                    options))
                {
                    return false;
                }
            }

            // CopyDirectoryOptions derives from CopyFileOptions, which derives from
            // CopyAttributesAndTimestampsOptions, so the same object serves here and in CopyFile.
            // This call's result is ignored.
            IoHelpers.CopyAttributesAndTimestamps(directoryInfo.FullName, targetDirectoryPath,
                options);
            return true;
        }

        #region CopyOptions Internal

        /// <summary>
        /// Adds the overwrite flag to the attribute and timestamp flags, so CopyFile can hand the
        /// same object on to CopyAttributesAndTimestamps.
        /// </summary>
        public class CopyFileOptions : CopyAttributesAndTimestampsOptions
        {
            private Boolean _overwriteIfExists;

            public Boolean OverwriteIfExists
            {
                get => this._overwriteIfExists;
                set => this._overwriteIfExists = value;
            }

            public CopyFileOptions()
            {
                this._overwriteIfExists = false;
            }

            public CopyFileOptions(Boolean overwriteFiles)
            {
                this._overwriteIfExists = false;
                this.OverwriteIfExists = overwriteFiles;
            }
        }

        /// <summary>
        /// Adds the clean-copy flag on top of the file options, so one object carries the folder,
        /// file and attribute settings through the recursive copy.
        /// </summary>
        public class CopyDirectoryOptions : CopyFileOptions
        {
            private Boolean _createCleanCopy;

            public Boolean CreateCleanCopy
            {
                get => this._createCleanCopy;
                set => this._createCleanCopy = value;
            }

            public CopyDirectoryOptions()
            {
                this._createCleanCopy = false;
            }

            public CopyDirectoryOptions(Boolean createCleanCopy)
            {
                this._createCleanCopy = false;
                this.CreateCleanCopy = createCleanCopy;
            }
        }

        /// <summary>
        /// Each flag selects one property for CopyAttributesAndTimestamps to copy from source to
        /// target. All start false, so by default nothing is copied.
        /// </summary>
        public class CopyAttributesAndTimestampsOptions
        {
            private Boolean _copyAttributes;
            private Boolean _copyCreationTime;
            private Boolean _copyLastAccessTime;
            private Boolean _copyLastWriteTime;

            public Boolean CopyAttributes
            {
                get => this._copyAttributes;
                set => this._copyAttributes = value;
            }

            public Boolean CopyCreationTime
            {
                get => this._copyCreationTime;
                set => this._copyCreationTime = value;
            }

            public Boolean CopyLastAccessTime
            {
                get => this._copyLastAccessTime;
                set => this._copyLastAccessTime = value;
            }

            public Boolean CopyLastWriteTime
            {
                get => this._copyLastWriteTime;
                set => this._copyLastWriteTime = value;
            }

            public CopyAttributesAndTimestampsOptions()
            {
                this._copyAttributes = false;
                this._copyCreationTime = false;
                this._copyLastAccessTime = false;
                this._copyLastWriteTime = false;
            }
        }

        #endregion
    }
}

#endregion // Runtime/IoHelpers.cs
