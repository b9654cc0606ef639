/*
 * Keeps case-insensitive lists of watched file and directory paths and raises FileChanged or
 * DirectoryChanged when one of them is created, changed or deleted. Each item stores a snapshot of
 * its path's state. While watching is on, each item also owns one or two FileSystemWatcher
 * instances. Any event from any watcher calls HandleItemChanged, which compares every item with
 * its snapshot and reports only the items that differ. One lock guards both lists, the watching
 * flag and the snapshots. Items can be added or removed at any time, and their watchers are
 * created or disposed to match the current watching state.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /////////////////////////////////////////////////////////////////////////////

    public sealed class FileSystemWatchdog : IDisposable
    {
        /// <summary>
        /// Guards the lists, _watching and the item snapshots. This matters because
        /// FileSystemWatcher raises its events on thread-pool threads while callers may be adding
        /// or removing items at the same time.
        /// </summary>
        private readonly Object _lock = new Object();

        private readonly List<FileWatchdogItem> _fileItems = new List<FileWatchdogItem>();
        private readonly List<DirectoryWatchdogItem> _directoryItems = new List<DirectoryWatchdogItem>();

        /// <summary>
        /// Watchers are created only while this is true. An item can still have no watcher if its
        /// directory was missing when watching began.
        /// </summary>
        private Boolean _watching;

        public event EventHandler<FileSystemWatchdogEventArgs> FileChanged;
        public event EventHandler<FileSystemWatchdogEventArgs> DirectoryChanged;

        ///////////////////////////////////////////////////////////////////////

        public FileSystemWatchdog()
        {
        }

        /////////////////////////////////////////////////////////////////////

        #region IDisposable

        public void Dispose()
        {
            lock (this._lock)
            {
                // Must run before the lists are cleared, because StopWatching finds the watchers
                // to dispose by walking those lists. The nested lock is allowed because Monitor
                // locks are reentrant.
                this.StopWatching();

                this._fileItems.Clear();
                this._directoryItems.Clear();
            }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////

        public Boolean HasItems => this._fileItems.Count > 0 || this._directoryItems.Count > 0;

        //////////////////////////////////////////////////////////////////////

        public void StartWatching()
        {
            lock (this._lock)
            {
                // Repeated starts do nothing. Without this check, each item would get a second
                // watcher, and the first would keep raising events with nothing left to dispose
                // it.
                if (this._watching)
                {
                    return;
                }

                this._watching = true;

                foreach (var fileItem in this._fileItems)
                {
                    // An item whose directory does not exist gets no watcher here, and no retry
                    // happens until watching is stopped and started again.
                    this.AddFileWatcher(fileItem);
                }

                foreach (var directoryItem in this._directoryItems)
                {
                    this.AddDirectoryWatcher(directoryItem);
                }
            }
        }

        //////////////////////////////////////////////////////////////////////

        public void StopWatching()
        {
            lock (this._lock)
            {
                if (!this._watching)
                {
                    return;
                }

                // Both removal paths cope with items that never got a watcher, because
                // UninitializeWatcher and the null-conditional Dispose skip null.
                this.RemoveAllFileWatchers();
                this.RemoveAllDirectoryWatchers();

                this._watching = false;
            }
        }

        #region Event handling

        /// <summary>
        /// Ignores which watcher fired and what it reported: it rechecks every item. Duplicate
        /// notifications therefore collapse into one event. For example, a save that fires Changed
        /// twice raises FileChanged once, because the first check already refreshed the snapshot.
        /// An item with no watcher of its own can also be reported when some other watcher fires.
        /// </summary>
        private void HandleItemChanged(Object s_, FileSystemEventArgs e_)
        {
            var eventType = default(FileSystemWatchdogEventType);

            lock (this._lock)
            {
                foreach (var fileItem in this._fileItems)
                {
                    // IsChanged refreshes the item's snapshot as a side effect, so it has to run
                    // under the lock and is called exactly once per item per notification.
                    if (!fileItem.IsChanged(out eventType))
                    {
                        continue;
                    }

                    Tracer.Trace($"Change in file, event type {eventType}, path {fileItem.Path} -> Raise event...");

                    // Copies the delegate into a local first, so a handler that unsubscribes
                    // between the test and the call cannot leave a null delegate behind.
                    if (this.FileChanged is { } handler)
                    {
                        Helpers.BeginInvoke(handler, this, new FileSystemWatchdogEventArgs(eventType, fileItem.Path, fileItem.Tag));
                    }
                }

                foreach (var directoryItem in this._directoryItems)
                {
                    if (!directoryItem.IsChanged(out var eventType2))
                    {
                        continue;
                    }

                    Tracer.Trace($"Change in directory, event type {eventType2}, path {directoryItem.Path} -> Raise event...");

                    if (this.DirectoryChanged is { } handler)
                    {
                        Helpers.BeginInvoke(handler, this, new FileSystemWatchdogEventArgs(eventType2, directoryItem.Path, directoryItem.Tag));
                    }
                }
            }
        }

        #endregion

        #region File operations

        /// <summary>
        /// Adds the file with the supplied path to the watch list.
        /// </summary>
        /// <param name="filePath">The full or relative path to the file.</param>
        /// <param name="tag">The optional data to be passed with the event arguments.</param>
        /// <returns>True if a file was added, false if not (for example because it was already in the list).</returns>
        public Boolean AddFile(String filePath, Object tag = null)
        {
            lock (this._lock)
            {
                Tracer.Trace($"Adding file {filePath} to list...");

                // Matches on the path string exactly as given, ignoring case only. "a.txt" and
                // "./a.txt" therefore count as two separate entries watching the same file.
                if (this._fileItems.Exists(a => StringExtensions.EqualsNoCase(a.Path, filePath)))
                {
                    Tracer.Warning("File already in list.");
                    return false;
                }

                // The constructor records the current state. A file that already exists is not
                // reported as Created later, while one that is missing now is reported as Created
                // when it appears.
                var fileItem = new FileWatchdogItem(filePath, tag);

                this._fileItems.Add(fileItem);

                // When not watching, the watcher is created later by StartWatching instead.
                if (this._watching)
                {
                    this.AddFileWatcher(fileItem);
                }

                Tracer.Trace("Successfully added file to list.");
                return true;
            }
        }

        //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Removes the file with the supplied path from the watch list.
        /// </summary>
        /// <param name="filePath">The full or relative path to the file.</param>
        /// <returns>True if a file was removed, false if not (for example because it didn't exist in the list in the first place).</returns>
        public Boolean RemoveFile(String filePath)
        {
            lock (this._lock)
            {
                Tracer.Trace($"Removing file {filePath} from list...");

                var fileItem = this._fileItems.Find(a => StringExtensions.EqualsNoCase(a.Path, filePath));
                if (fileItem == null)
                {
                    Tracer.Warning("File not in list.");
                    return false;
                }

                // The watcher is disposed before the item leaves the list, so no further
                // notification can reach an item that has been dropped.
                if (this._watching)
                {
                    this.RemoveFileWatcher(fileItem);
                }

                this._fileItems.Remove(fileItem);

                Tracer.Trace("Successfully removed file from list.");
                return true;
            }
        }

        //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Removes all paths from the watch list.
        /// </summary>
        /// <returns>Always true.</returns>
        public Boolean RemoveAllFiles()
        {
            lock (this._lock)
            {
                Tracer.Trace("Removing all files from the list...");

                // Items carry no watchers while not watching, so in that case there is nothing to
                // dispose.
                if (this._watching)
                {
                    this.RemoveAllFileWatchers();
                }

                this._fileItems.Clear();

                Tracer.Trace("Successfully removed all files from the list.");
                return true;
            }
        }

        #endregion

        #region Directory operations

        /// <summary>
        /// Adds the directory with the supplied path to the watch list.
        /// </summary>
        /// <param name="directoryPath">The path to the directory.</param>
        /// <param name="tag">The optional data to be passed with the event arguments.</param>
        /// <returns>True if a directory was added, false if not (for example because it was already in the list).</returns>
        public Boolean AddDirectory(String directoryPath, Object tag = null)
        {
            lock (this._lock)
            {
                Tracer.Trace($"Adding directory {directoryPath} to list...");

                if (this._directoryItems.Exists(a => StringExtensions.EqualsNoCase(a.Path, directoryPath)))
                {
                    Tracer.Warning("Directory already in list.");
                    return false;
                }

                var directoryItem = new DirectoryWatchdogItem(directoryPath, tag);

                this._directoryItems.Add(directoryItem);

                if (this._watching)
                {
                    this.AddDirectoryWatcher(directoryItem);
                }

                Tracer.Trace("Successfully added directory to list.");
                return true;
            }
        }

        //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Removes the directory with the supplied path from the watch list.
        /// </summary>
        /// <param name="directoryPath">The path to the directory.</param>
        /// <returns>True if the directory was removed, false if not (for example because it didn't exist in the list in the first place).</returns>
        public Boolean RemoveDirectory(String directoryPath)
        {
            lock (this._lock)
            {
                Tracer.Trace($"Removing directory {directoryPath} from list...");

                var directoryItem = this._directoryItems.Find(a => StringExtensions.EqualsNoCase(a.Path, directoryPath));
                if (directoryItem == null)
                {
                    Tracer.Warning("Directory not in list.");
                    return false;
                }

                if (this._watching)
                {
                    this.RemoveDirectoryWatcher(directoryItem);
                }

                this._directoryItems.Remove(directoryItem);

                Tracer.Trace("Successfully removed directory from list.");
                return true;
            }
        }

        //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Removes all directories from the watch list.
        /// </summary>
        /// <returns>Always true.</returns>
        public Boolean RemoveAllDirectories()
        {
            lock (this._lock)
            {
                Tracer.Trace("Removing all directories from the list...");

                if (this._watching)
                {
                    this.RemoveAllDirectoryWatchers();
                }

                this._directoryItems.Clear();

                Tracer.Trace("Successfully removed all directories from the list.");
                return true;
            }
        }

        #endregion

        #region FileSystemWatchers

        /// <summary>
        /// A file is watched through its parent directory with a name filter. GetFullPath resolves
        /// a relative path against the current directory at the moment watching starts. For
        /// example, "logs/app.txt" watches the full path of logs with the filter "app.txt".
        /// </summary>
        private void AddFileWatcher(FileWatchdogItem item)
        {
            Tracer.Trace($"Adding file watcher for {item.Path}...");

            var fileName = Path.GetFileName(item.Path);
            var directoryPath = Path.GetDirectoryName(Path.GetFullPath(item.Path));

            // If the directory is missing, the item stays in the list without a watcher. It can
            // then be noticed only when another watcher's event triggers a full recheck.
            if (IoHelpers.DirectoryExists(directoryPath))
            {
                item.FileSystemWatcher = new FileSystemWatcher(directoryPath, fileName);

                this.InitializeWatcher(item.FileSystemWatcher);
            }
            else
            {
                Tracer.Warning("Cannot watch file in non-existing directory " + directoryPath + "...");
            }
        }

        /// <summary>
        /// Uses two watchers. The first watches the directory itself, so adding, removing or
        /// renaming children is noticed. The second watches the parent, filtered to this
        /// directory's name, so creation, deletion or renaming of the directory itself is noticed.
        /// </summary>
        private void AddDirectoryWatcher(DirectoryWatchdogItem item)
        {
            var directoryPath = item.Path;

            Tracer.Trace("Adding directory watcher for " + directoryPath + "...");

            // Watch the directory (to catch changes of its contents):
            {
                if (IoHelpers.DirectoryExists(directoryPath))
                {
                    // Not recursive, because InitializeWatcher turns off IncludeSubdirectories.
                    // Changes deeper than the first level do not fire this watcher.
                    item.FileSystemWatcher = new FileSystemWatcher(directoryPath);

                    this.InitializeWatcher(item.FileSystemWatcher);
                }
                else
                {
                    Tracer.Warning("Cannot watch non-existing directory " + directoryPath + "...");
                }
            }

            // Watch the parent directory (to catch changes to the directory itself):
            {
                var directoryName = Path.GetFileName(directoryPath);

                // From here on the variable holds the parent path instead of the watched
                // directory.
                directoryPath = Path.GetDirectoryName(Path.GetFullPath(directoryPath));

                if (IoHelpers.DirectoryExists(directoryPath))
                {
                    // If the watched directory does not exist yet, this is the only watcher that
                    // can signal its creation.
                    item.FileSystemWatcher2 = new FileSystemWatcher(directoryPath, directoryName);

                    this.InitializeWatcher(item.FileSystemWatcher2);
                }
                else
                {
                    Tracer.Warning("Cannot watch non-existing directory " + directoryPath + "...");
                }
            }
        }

        private void InitializeWatcher(FileSystemWatcher watcher)
        {
            watcher.IncludeSubdirectories = false;

            // Attribute changes are not in this filter. An attribute-only change fires no event,
            // but it is compared by IsSame whenever some other event causes a recheck.
            watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size;

            watcher.Created += this.HandleItemChanged;
            watcher.Changed += this.HandleItemChanged;
            watcher.Deleted += this.HandleItemChanged;
            watcher.Renamed += this.HandleItemChanged;

            // Raising is enabled only after every handler is attached, so no early notification
            // arrives unhandled.
            watcher.EnableRaisingEvents = true;
        }

        //////////////////////////////////////////////////////////////////////

        private void RemoveFileWatcher(FileWatchdogItem item)
        {
            Tracer.Trace($"Removing file watcher for {item.Path}...");

            this.RemoveWatcher(item);
        }

        /// <summary>
        /// Directory items also own the parent watcher. The shared RemoveWatcher handles only the
        /// first watcher, so the second is disposed here.
        /// </summary>
        private void RemoveDirectoryWatcher(DirectoryWatchdogItem item)
        {
            Tracer.Trace("Removing directory watchers for " + item.Path + "...");

            this.RemoveWatcher(item);

            this.UninitializeWatcher(item.FileSystemWatcher2);

            item.FileSystemWatcher2?.Dispose();
            item.FileSystemWatcher2 = null;
        }

        private void RemoveWatcher(FileWatchdogItemBase item)
        {
            this.UninitializeWatcher(item.FileSystemWatcher);

            item.FileSystemWatcher?.Dispose();
            item.FileSystemWatcher = null;
        }

        private void UninitializeWatcher(FileSystemWatcher watcher)
        {
            if (watcher != null)
            {
                // Raising is turned off before the handlers are detached and the watcher is
                // disposed, which stops new callbacks from starting during teardown.
                watcher.EnableRaisingEvents = false;

                watcher.Created -= this.HandleItemChanged;
                watcher.Changed -= this.HandleItemChanged;
                watcher.Deleted -= this.HandleItemChanged;
                watcher.Renamed -= this.HandleItemChanged;
            }
        }

        //////////////////////////////////////////////////////////////////////

        private void RemoveAllFileWatchers()
        {
            foreach (var item in this._fileItems)
            {
                this.RemoveFileWatcher(item);
            }
        }

        private void RemoveAllDirectoryWatchers()
        {
            foreach (var item in this._directoryItems)
            {
                this.RemoveDirectoryWatcher(item);
            }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////

        private abstract class FileWatchdogItemBase
        {
            /// <summary>
            /// Compares the path's current state with the stored snapshot and refreshes the
            /// snapshot whenever it reports a change. It returns true with Created, Deleted or
            /// Changed, and false with Unknown.
            /// </summary>
            public abstract Boolean IsChanged(out FileSystemWatchdogEventType eventType);

            ///////////////////////////////////////////////////////////////////

            protected Boolean Exists { get; private set; }

            /// <summary>
            /// Together with Attributes, this holds the values from the last refresh in which the
            /// path existed. They go stale after a deletion, but they are only compared while
            /// Exists is true.
            /// </summary>
            protected DateTime LastWriteTimeUtc { get; private set; }

            protected FileAttributes Attributes { get; private set; }

            public String Path { get; }

            public Object Tag { get; }

            /// <summary>
            /// Null while not watching, or when the containing directory was missing at watch time.
            /// </summary>
            public FileSystemWatcher FileSystemWatcher { get; set; }

            ///////////////////////////////////////////////////////////////////

            public FileWatchdogItemBase(String path, Object tag)
            {
                this.Path = path;
                this.Tag = tag;
            }

            ///////////////////////////////////////////////////////////////////

            protected Boolean IsSame(FileSystemInfo item) => this.LastWriteTimeUtc == item.LastWriteTimeUtc && this.Attributes == item.Attributes;

            //////////////////////////////////////////////////////////////////

            protected Boolean UpdateItemInfo(FileSystemInfo item)
            {
                // A null argument is how callers record a deletion: Exists becomes false and the
                // other snapshot values are left as they were.
                if (item?.Exists == true)
                {
                    this.Exists = true;
                    this.LastWriteTimeUtc = item.LastWriteTimeUtc;
                    this.Attributes = item.Attributes;
                }
                else
                {
                    this.Exists = false;
                }

                return this.Exists;
            }
        }

        //////////////////////////////////////////////////////////////////////

        private class DirectoryWatchdogItem : FileWatchdogItemBase
        {
            public FileSystemWatcher FileSystemWatcher2 { get; set; }

            /// <summary>
            /// A hash of the sorted names of the directory's direct children, or 0 when the
            /// directory is missing.
            /// </summary>
            private UInt64 dirHash;

            ///////////////////////////////////////////////////////////////////

            public DirectoryWatchdogItem(String path, Object tag)
                : base(path, tag)
            {
                var di = new DirectoryInfo(path);
                this.UpdateDirectoryInfo(di);
            }

            ///////////////////////////////////////////////////////////////////

            public override Boolean IsChanged(out FileSystemWatchdogEventType eventType)
            {
                eventType = FileSystemWatchdogEventType.Unknown;

                var di = new DirectoryInfo(this.Path);

                // If the path existed at the last check, the outcome is Deleted, Changed or no
                // change. Otherwise the only possible report is Created.
                if (this.Exists)
                {
                    if (!di.Exists)
                    {
                        this.UpdateDirectoryInfo(null);
                        eventType = FileSystemWatchdogEventType.Deleted;
                        return true;
                    }

                    try
                    {
                        // The directory's own write time and attributes are compared first, then
                        // the child-name hash. Editing a file's contents leaves the names
                        // unchanged, so such an edit is reported only if the directory's timestamp
                        // or attributes move.
                        if (this.IsSame(di) && this.dirHash == this.GetHash(di))
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An access failure counts as no change and leaves the snapshot untouched,
                        // so the next notification compares against the same old state again.
                        Tracer.Warning(ex, "Failed to access directory " + di.FullName + ". Directory is in use?");
                        return false;
                    }

                    // Directory was changed:
                    this.UpdateDirectoryInfo(di);
                    eventType = FileSystemWatchdogEventType.Changed;
                    return true;
                }

                if (!di.Exists)
                {
                    return false;
                }

                // Directory was created:
                this.UpdateDirectoryInfo(di);
                eventType = FileSystemWatchdogEventType.Created;
                return true;
            }

            //////////////////////////////////////////////////////////////////

            private void UpdateDirectoryInfo(DirectoryInfo di)
            {
                try
                {
                    // If GetHash throws after UpdateItemInfo succeeded, the timestamp and
                    // attributes are already updated but dirHash keeps its previous value.
                    this.dirHash = this.UpdateItemInfo(di) ? this.GetHash(di) : 0;
                }
                catch (Exception ex)
                {
                    Tracer.Warning(ex, "Failed to access directory " + di?.FullName + ". Directory is in use?");
                }
            }

            /// <summary>
            /// Lists only the top-level names. Sorting makes the hash independent of enumeration
            /// order. For example, children "b.txt" and "a" both produce "a::b.txt" before hashing.
            /// </summary>
            private UInt64 GetHash(DirectoryInfo di)
            {
                var filesAndDirs = new List<String>();
                foreach (var f in di.EnumerateFileSystemInfos())
                {
                    filesAndDirs.Add(f.Name);
                }

                filesAndDirs.Sort();
                return StringExtensions.GetKnuthHash(String.Join("::", filesAndDirs));
            }
        }

        //////////////////////////////////////////////////////////////////////

        private class FileWatchdogItem : FileWatchdogItemBase
        {
            /// <summary>
            /// A value of -1 marks a file that was missing or whose length could not be read.
            /// </summary>
            private Int64 fileSize = -1;

            ///////////////////////////////////////////////////////////////////

            public FileWatchdogItem(String path, Object tag)
                : base(path, tag)
            {
                var fi = new FileInfo(path);
                this.UpdateFileInfo(fi);
            }

            ///////////////////////////////////////////////////////////////////

            public override Boolean IsChanged(out FileSystemWatchdogEventType eventType)
            {
                eventType = FileSystemWatchdogEventType.Unknown;

                var fi = new FileInfo(this.Path);

                if (this.Exists)
                {
                    if (!fi.Exists)
                    {
                        this.UpdateFileInfo(null);
                        eventType = FileSystemWatchdogEventType.Deleted;
                        return true;
                    }

                    // Counts as unchanged only if the write time, the attributes and the length
                    // all match the snapshot.
                    if (this.IsSame(fi) && this.fileSize == fi.Length)
                    {
                        return false;
                    }

                    // File was changed:
                    this.UpdateFileInfo(fi);
                    eventType = FileSystemWatchdogEventType.Changed;
                    return true;
                }

                if (!fi.Exists)
                {
                    return false;
                }

                // File was created:
                this.UpdateFileInfo(fi);
                eventType = FileSystemWatchdogEventType.Created;
                return true;
            }

            //////////////////////////////////////////////////////////////////

            private void UpdateFileInfo(FileInfo fi)
            {
                try
                {
                    // If Length throws after UpdateItemInfo succeeded, the timestamp and
                    // attributes are updated but fileSize keeps its old value.
                    this.fileSize = this.UpdateItemInfo(fi) ? fi.Length : -1;
                }
                catch (Exception ex)
                {
                    Tracer.Warning(ex, "Failed to access file " + fi?.FullName + ". File is in use?");
                }
            }
        }
    }
}
