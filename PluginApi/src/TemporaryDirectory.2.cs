/*
 * Creates a uniquely named directory under the system temporary path and removes it on Dispose or
 * finalization unless Detach was called. Path helpers build names inside it, and the copy methods
 * move files and whole trees in or out through IoHelpers, with every copy overwriting existing
 * targets. Delete catches failures and traces them as warnings, so a failed delete during disposal
 * is only logged.
 */
namespace Zalbevan
{
    using System;
    using System.IO;

    /// <summary>
    /// Safe temporary directory class.
    /// The directory is deleted on garbage collection.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name {this.DirectoryInfo.Name} FullName {this.DirectoryInfo.FullName}")]
    public class TemporaryDirectory : IDisposable
    {
        /// <summary>
        /// Set by Detach; once it is true, Delete keeps the directory and only traces that it did
        /// so.
        /// </summary>
        private Boolean _detached;

        public DirectoryInfo DirectoryInfo { get; }

        public String DirectoryPath => this.DirectoryInfo.FullName;

        public TemporaryDirectory()
        {
            while (true)
            {
                // GetRandomFileName yields a random eight-plus-three character name, so clashes
                // are rare but are still checked.
                var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

                if (Directory.Exists(path))
                {
                    // We need to start from the beginning to allocate another random file name
                    // because we don't have a DirectoryInfo object for this existing directory (we never create it anyway)
                    // to call the MoveTo method on.
                    continue;
                }

                // The prefixed path is what DirectoryInfo, and so every later path built here,
                // starts from.
                path = IoHelpers.AppendLongPathPrefix(path);

                IoHelpers.CreateDirectory(path);
                this.DirectoryInfo = new DirectoryInfo(path);

                break;
            }
        }

        /// <summary>
        /// Detach this directory so that we don't try to delete the directory when instance is disposed.
        /// </summary>
        public void Detach() => this._detached = true;

        /// <summary>
        /// Delete this directory if we haven't called Detach() for this directory.
        /// </summary>
        public void Delete()
        {
            try
            {
                if (this._detached)
                {
                    Tracer.Trace("Not deleting detached temporary directory " + this.DirectoryPath);
                    return;
                }

                IoHelpers.DeleteDirectory(this.DirectoryPath);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Could not delete temporary directory: " + this.DirectoryPath);
            }
        }

        /// <summary>
        /// Get a temporary file name in the directory.
        /// It is only a name and not created as a file.
        /// </summary>
        /// <returns>Full path or null if fails.</returns>
        public String GetTempFileName()
        {
            while (true)
            {
                var guid = Helpers.NewGuid().ToLowerInvariant();
                // Builds the name from the first 16 characters of the GUID text, then .tmp, then
                // the next 16 characters; GUID text shorter than 32 characters would make
                // Substring throw.
                var name = guid.Substring(0, 16) + ".tmp" + guid.Substring(16, 16);

                var path = this.MakeFilePath(name);

                // If file exists, generate new file name.
                if (File.Exists(path))
                {
                    continue;
                }

                // Creating the empty file claims the name, so the exists check makes a later call
                // pick another one; if creation fails, null is returned.
                if (!IoHelpers.CreateEmptyFile(path))
                {
                    return null;
                }

                return path;
            }
        }

        public String CreateDirectory(String directoryName)
        {
            var path = this.MakeFilePath(directoryName);
            // Returns null when creation fails, matching GetTempFileName's failure signal.
            return !IoHelpers.CreateDirectory(path) ? null : path;
        }

        public String MakeFilePath(String fileName) => Path.Combine(this.DirectoryPath, fileName);

        public String CopyFileFrom(String sourceFilePath)
        {
            // Only the file name is kept, so copying two sources with the same name overwrites the
            // first.
            var fileName = this.MakeFilePath(Path.GetFileName(sourceFilePath));
            IoHelpers.CopyFile(sourceFilePath, fileName, true);
            return fileName;
        }

        public void CopyFilesFrom(String sourceDirectoryPath, String searchPattern = "*.*")
        {
            foreach (var sourceFileName in Directory.EnumerateFiles(sourceDirectoryPath, searchPattern))
            {
                this.CopyFileFrom(sourceFileName);
            }
        }

        public String CopyDirectoryFrom(String sourceDirectoryPath)
        {
            // Path.GetFileName takes the last path segment, so the source folder is recreated by
            // name inside the temporary directory. A trailing separator gives an empty name, which
            // makes the target the temporary directory itself.
            var targetDirectoryPath = this.MakeFilePath(Path.GetFileName(sourceDirectoryPath));
            IoHelpers.CopyDirectory(sourceDirectoryPath, targetDirectoryPath, true);
            return targetDirectoryPath;
        }

        public void CopyAllFrom(String sourceDirectoryPath)
        {
            // Unlike CopyDirectoryFrom, this merges the source's contents straight into the
            // temporary directory without adding a folder level.
            CopyRecursively(new DirectoryInfo(sourceDirectoryPath), new DirectoryInfo(this.DirectoryPath));
        }

        private void CopyRecursively(DirectoryInfo sourceDirectory, DirectoryInfo targetDirectory)
        {
            // Subdirectories are created and filled first, then this level's files are copied.
            // CreateSubdirectory leaves an existing folder in place, so repeated copies merge into
            // it.
            foreach (var childDirectoryA in sourceDirectory.EnumerateDirectories())
            {
                var childDirectoryB = targetDirectory.CreateSubdirectory(childDirectoryA.Name);
                CopyRecursively(childDirectoryA, childDirectoryB);
            }

            foreach (var fileA in sourceDirectory.EnumerateFiles())
            {
                var filePathB = Path.Combine(targetDirectory.FullName, fileA.Name);
                IoHelpers.CopyFile(fileA.FullName, filePathB, true);
            }
        }

        public String CopyFileTo(String targetDirectoryPath, String sourceFileName)
        {
            var sourceFilePath = this.MakeFilePath(sourceFileName);
            // The same name is used relative to both directories, so the file keeps its name in
            // the target.
            var targetFilePath = Path.Combine(targetDirectoryPath, sourceFileName);
            IoHelpers.CopyFile(sourceFilePath, targetFilePath, true);
            return targetFilePath;
        }

        public void CopyFilesTo(String targetDirectoryPath, String searchPattern = "*.*")
        {
            var sourceDirectoryInfo = new DirectoryInfo(this.DirectoryPath);

            foreach (var sourceFileInfo in sourceDirectoryInfo.EnumerateFiles(searchPattern))
            {
                this.CopyFileTo(targetDirectoryPath, sourceFileInfo.Name);
            }
        }

        public void CopyAllTo(String targetDirectoryPath)
        {
            CopyRecursively(new DirectoryInfo(this.DirectoryPath), new DirectoryInfo(targetDirectoryPath));
        }

        public Boolean WriteAllText(String fileName, String text)
        {
            var filePath = this.MakeFilePath(fileName);
            var result = IoHelpers.WriteTextFile(filePath, text);
            return result;
        }

        private Boolean _isDisposed;

        /// <summary>
        /// The disposing flag is ignored: Dispose and the finalizer both delete the directory, and
        /// the flag check makes any second call do nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this._isDisposed)
            {
                this.Delete();

                this._isDisposed = true;
            }
        }

        /// <summary>
        /// Deleting on collection covers instances that were never disposed.
        /// </summary>
        ~TemporaryDirectory()
        {
            this.Dispose(disposing: false);
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
