/*
 * Creates a new, uniquely named directory under the system temp path when constructed, and offers
 * helpers that create, write and copy files and folders into and out of it. Every name inside it
 * is resolved through MakeFilePath. Disposing deletes the directory and its contents unless Detach
 * was called first, and only an explicit Dispose does this; the finalizer never deletes. Deletion
 * errors are logged as warnings and are never thrown.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Zalbevan
{
    [DebuggerDisplay("Name {this.DirectoryInfo.Name} FullName {this.DirectoryInfo.FullName}")]
    public class TemporaryDirectory : IDisposable
    {
        public DirectoryInfo DirectoryInfo { get; }

        public String DirectoryPath => this.DirectoryInfo.FullName;

        private Boolean Disposed;

        private Boolean KeepDirectoryAfterClose;

        /// <summary>
        /// Creates an empty directory, with generated path.
        /// </summary>
        public TemporaryDirectory()
        {
            String directoryPath;

            // https://stackoverflow.com/questions/17160555/why-system-io-path-getrandomfilename-doesnt-loop-to-created-file-name-files

            do
            {
                // Loop this - GetRandomFileName is static and can return duplicates
                directoryPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            }
            while (Directory.Exists(directoryPath));

            // The prefix is added after the existence check, so DirectoryPath and every path built
            // from it carry the long-path prefix.
            directoryPath = IoHelpers.AppendLongPathPrefix(directoryPath);

            // Create the directory
            IoHelpers.CreateDirectory(directoryPath);
            this.DirectoryInfo = new DirectoryInfo(directoryPath);
        }

        /// <summary>
        /// Keeps the directory where it is after close, so it can be reused later.
        /// </summary>
        public void Detach() => this.KeepDirectoryAfterClose = true;

        public void Delete()
        {
            try
            {
                if (this.KeepDirectoryAfterClose)
                {
                    // A detached directory stays on disk, and the trace records where it was kept.
                    Tracer.Trace($"Directory not deleted (detached) '{this.DirectoryPath}'");
                }
                else
                {
                    IoHelpers.DeleteDirectory(this.DirectoryPath);
                }
            }
            catch (Exception exception)
            {
                Tracer.Warning(exception, $"Directory not deleted '{this.DirectoryPath}'");
            }
        }

        // See fiddle: https://dotnetfiddle.net/z4hUCA

        /// <summary>
        /// Generates a temp file name and creates an empty file with that name.
        /// </summary>
        public String GetTempFileName()
        {
            String fileName;
            String filePath;

            do
            {
                // Each name is built from a new lowercase GUID: its first seven characters, a dot,
                // then the next two. The loop repeats until no file with that name exists.
                var guid = Helpers.NewGuid().ToLowerInvariant();
                fileName = guid.Substring(0, 7) + "." + guid.Substring(7, 2);
                filePath = this.MakeFilePath(fileName);
            }
            while (File.Exists(filePath));

            // Returns null instead of a path when the empty file cannot be created, so callers
            // must check the result.
            return IoHelpers.CreateEmptyFile(filePath) ? filePath : null;
        }

        /// <summary>
        /// Creates a subdirectory inside the temporary directory.
        /// </summary>
        /// <param name="directoryName">Subdirectory name.</param>
        public String CreateDirectory(String directoryName)
        {
            var directoryPath = this.MakeFilePath(directoryName);
            // Returns null when IoHelpers reports failure; otherwise returns the full path of the
            // new subdirectory.
            return IoHelpers.CreateDirectory(directoryPath) ? directoryPath : null;
        }

        /// <summary>
        /// Every helper that names something inside the directory builds its path here.
        /// </summary>
        public String MakeFilePath(String fileName) => Path.Combine(this.DirectoryPath, fileName);

        /// <summary>
        /// Copies a source file to the temporary directory.
        /// </summary>
        public String CopyFileFrom(String sourceFilePath)
        {
            // Keeps the source file name and overwrites any file of that name already in the
            // directory.
            var destFileName = Path.GetFileName(sourceFilePath);
            var destFilePath = this.MakeFilePath(destFileName);
            IoHelpers.CopyFile(sourceFilePath, destFilePath, true);
            return destFilePath;
        }

        /// <summary>
        /// Copies matching files from source directory to the temporary directory.
        /// </summary>
        public void CopyFilesFrom(String sourceDirectoryPath, String searchPattern = "*.*")
        {
            // Only the top level of the source directory is searched, so subfolders are not
            // copied; the default pattern matches every file.
            foreach (var sourceFilePath in Directory.EnumerateFiles(sourceDirectoryPath, searchPattern))
            {
                _ = this.CopyFileFrom(sourceFilePath);
            }
        }

        /// <summary>
        /// Copies a directory inside a temporary directory.
        /// </summary>
        public String CopyDirectoryFrom(String sourceDirectoryPath)
        {
            // The copy becomes a subfolder named after the last segment of the source path. A
            // source path that ends in a separator gives an empty name, so the copy then targets
            // the temporary directory itself.
            var destDirectoryName = Path.GetFileName(sourceDirectoryPath);
            var destDirectoryPath = this.MakeFilePath(destDirectoryName);
            IoHelpers.CopyDirectory(sourceDirectoryPath, destDirectoryPath, true);
            return destDirectoryPath;
        }

        /// <summary>
        /// Copies everything from a source directory to the temporary directory.
        /// </summary>
        public void CopyAllFrom(String sourceDirectoryPath)
        {
            // https://stackoverflow.com/questions/58744/copy-the-entire-contents-of-a-directory-in-c-sharp
            this.CopyRecursively(new DirectoryInfo(sourceDirectoryPath), new DirectoryInfo(this.DirectoryPath));
        }

        /// <summary>
        /// Recreates each subdirectory in the target before recursing into it, then copies this
        /// level's files with overwrite. Existing target files are replaced and extra target files
        /// are kept.
        /// </summary>
        private void CopyRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            foreach (var sourceSubDirectoryInfo in source.EnumerateDirectories())
            {
                var targetSubDirectoryInfo = target.CreateSubdirectory(sourceSubDirectoryInfo.Name);
                this.CopyRecursively(sourceSubDirectoryInfo, targetSubDirectoryInfo);
            }

            foreach (var sourceFileInfo in source.EnumerateFiles())
            {
                var targetFilePath = Path.Combine(target.FullName, sourceFileInfo.Name);
                IoHelpers.CopyFile(sourceFileInfo.FullName, targetFilePath, true);
            }
        }

        /// <summary>
        /// Copies a source file from the temporary directory to another directory.
        /// </summary>
        public String CopyFileTo(String targetDirectoryPath, String sourceFileName)
        {
            // The file is taken from the temporary directory, and its name is reused unchanged in
            // the target directory.
            var sourceFilePath = this.MakeFilePath(sourceFileName);
            var destFilePath = Path.Combine(targetDirectoryPath, sourceFileName);
            IoHelpers.CopyFile(sourceFilePath, destFilePath, true);
            return destFilePath;
        }

        public void CopyFilesTo(String targetDirectoryPath, String searchPattern = "*.*")
        {
            var sourceDirectoryInfo = new DirectoryInfo(this.DirectoryPath);
            // Only top-level files are copied; subfolders are left out.
            foreach (var sourceFileInfo in sourceDirectoryInfo.EnumerateFiles(searchPattern))
            {
                _ = this.CopyFileTo(targetDirectoryPath, sourceFileInfo.Name);
            }
        }

        /// <summary>
        /// Copies everything from a temporary directory to another directory.
        /// </summary>
        public void CopyAllTo(String targetDirectoryPath)
        {
            // Uses the same recursion as CopyAllFrom with source and target swapped.
            this.CopyRecursively(new DirectoryInfo(this.DirectoryPath), new DirectoryInfo(targetDirectoryPath));
        }

        public Boolean WriteAllText(String fileName, String text) => IoHelpers.WriteTextFile(this.MakeFilePath(fileName), text);

        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                    this.Delete();
                }

                this.Disposed = true;
            }
        }

        ~TemporaryDirectory()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
