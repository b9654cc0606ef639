/*
 * Keeps one list of files and one of folders, each entry caching the item's last seen state, and
 * while started attaches FileSystemWatcher objects on disk to every entry. Any event from any of
 * those watchers runs one handler that, under a shared lock, re-reads every entry, compares it
 * with its cache and raises FileChanged or DirectoryChanged with Added, Deleted or Changed. Items
 * may be added or removed at any time: while stopped only the lists change, and StartWatching
 * later creates watchers for whatever the lists then hold. StopWatching and Dispose dispose the
 * watchers, but StopWatching keeps the entries.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// State is shared between caller threads and the threads that raise FileSystemWatcher events,
    /// so the add, remove, start, stop and event methods all read and change the two lists and
    /// _isStarted only while holding _lock.
    /// </summary>
    public sealed class FileSystemWatchdog : IDisposable
    {
        #region Private members

        /// <summary>
        /// Held by callers and by HandleItemChanged alike, so a check of all items never runs while
        /// an item is being added or removed.
        /// </summary>
        private readonly Object _lock = new Object();
        /// <summary>
        /// Entries stay here across StopWatching and StartWatching; only their FileSystemWatcher
        /// objects are created and disposed.
        /// </summary>
        private readonly List<FileWatcher> _fileWatchers = new List<FileWatcher>();
        private readonly List<DirectoryWatcher> _directoryWatchers = new List<DirectoryWatcher>();

        /// <summary>
        /// Tells the add and remove methods whether to create or dispose watchers at once or to
        /// leave that to StartWatching and StopWatching.
        /// </summary>
        private Boolean _isStarted = false;

        #endregion

        #region Public members

        // Event fired when a file has been changed.
        public event EventHandler<FileSystemWatchdogEventArgs> FileChanged;

        // Event fired when a directory has been changed. 
        public event EventHandler<FileSystemWatchdogEventArgs> DirectoryChanged;

        #endregion

        #region Contructor

        /// <summary>
        /// Creates an empty, stopped watchdog; nothing is watched until items are added and
        /// StartWatching is called.
        /// </summary>
        public FileSystemWatchdog() { }

        #endregion

        #region IDisposable interface

        // Free resources.
        public void Dispose()
        {
            // Term
            this.StopWatching();

            // Clear
            lock (this._lock)
            {
                this._fileWatchers.Clear();
                // The lists are cleared only after StopWatching has disposed every watcher, so no
                // FileSystemWatcher is left running for an entry that is no longer listed.
                this._directoryWatchers.Clear();
            }
        }

        #endregion

        #region Public methods

        // True if there are items set for the watcher
        public Boolean HasItems
        {
            get
            {
                // Counts both lists without taking _lock.
                return (this._fileWatchers.Count > 0) || (this._directoryWatchers.Count > 0);
            }
        }

        // Start the watchdog.
        public void StartWatching()
        {
            lock (this._lock)
            {
                // Is it already running?
                if (this._isStarted == true)
                {
                    // A second call returns here, so no item gets a second watcher and no handler
                    // is attached twice.
                    return;
                }

                this._isStarted = true;

                // Initialize all file watchers
                foreach (var fileWatcher in this._fileWatchers)
                {
                    // An item whose folder is missing at this point gets no watcher; its state is
                    // still compared whenever any other watcher raises an event.
                    this.AddFileWatcher(fileWatcher);
                }

                // Initialize all directory watchers
                foreach (var directoryWatcher in this._directoryWatchers)
                {
                    // Each directory gets a watcher of its own and, when its parent exists, a
                    // second one on the parent.
                    this.AddDirectoryWatcher(directoryWatcher);
                }
            }
        }

        // Stop the watchdog.
        public void StopWatching()
        {
            lock (this._lock)
            {
                // Stop here if watch dog has not be started.
                if (this._isStarted == false)
                {
                    return;
                }

                // Remove all watchers
                this.RemoveAllFileWatchers();
                // The entries stay in both lists, so a later StartWatching creates fresh watchers
                // for the same items.
                this.RemoveAllDirectoryWatchers();

                this._isStarted = false;
            }
        }

        /// <summary>
        /// The sender and the event arguments are ignored: any event from any watcher triggers a
        /// comparison of every item with its cached state. Because IsChanged updates the cache when
        /// it reports a change, a burst of several events for one write gives one notification, and
        /// the later events find the state unchanged and report nothing.
        /// </summary>
        private void HandleItemChanged(Object sender, FileSystemEventArgs e)
        {
            lock (this._lock)
            {
                // Go through all file watchers
                foreach (var info in this._fileWatchers)
                {
                    // Takes its result from IsChanged, which also refreshes the cached state for
                    // the next comparison.
                    if (info.IsChanged(out var changeType))
                    {
                        Tracer.Trace($"{changeType} {info.Path}");
                        // The event is copied to a local so that a subscriber removed between the
                        // null check and the call cannot leave a null delegate to invoke.
                        var fileChanged = this.FileChanged;
                        if (fileChanged != null)
                        {
                            // Tag is passed back unchanged so the listener can tell which of its
                            // own items this path belongs to.
                            Helpers.BeginInvoke(fileChanged, this, new FileSystemWatchdogEventArgs(changeType, info.Path, info.Tag));
                        }
                    }
                }

                // Go through all directory watchers
                foreach (var info in this._directoryWatchers)
                {
                    if (info.IsChanged(out var changeType))
                    {
                        Tracer.Trace($"{changeType} {info.Path}");
                        var directoryChanged = this.DirectoryChanged;
                        if (directoryChanged != null)
                        {
                            Helpers.BeginInvoke(directoryChanged, this, new FileSystemWatchdogEventArgs(changeType, info.Path, info.Tag));
                        }
                    }
                }
            }
        }

        // Add a file to watch for.
        public Boolean AddFile(String filePath, Object tag = null)
        {
            // Protect against overlapping caller-calls
            lock (this._lock)
            {
                Tracer.Trace($"File '{filePath}' add");

                // No duplicates allowed
                if (this._fileWatchers.Exists(x => x.Path.EqualsNoCase(filePath)))
                {
                    // Duplicates are found by path through EqualsNoCase; a second add of the same
                    // path keeps the first entry and its tag and returns false.
                    Tracer.Warning("File is already added in watchdog");
                    return false;
                }

                // Add file watcher
                var fileWatcher = new FileWatcher(filePath, tag);
                // The FileWatcher constructor has already read the file's current state, so the
                // first event after watching starts is compared with the state at the time of this
                // call.
                this._fileWatchers.Add(fileWatcher);

                // Is it already running?
                if (this._isStarted == true)
                {
                    // When stopped, only the list changes here; StartWatching creates the watcher
                    // later.
                    this.AddFileWatcher(fileWatcher);
                }

                Tracer.Trace("File add done");
            }

            return true;
        }

        // Remove a file from watching.
        public Boolean RemoveFile(String filePath)
        {
            // Protect against overlapping caller-calls
            lock (this._lock)
            {
                Tracer.Trace($"File '{filePath}' removal");

                // Note: we could just remove it from the list, but nicer if the file watcher is removed carefully
                var fileWatcher = this._fileWatchers.Find(x => x.Path.EqualsNoCase(filePath));
                if (fileWatcher == null)
                {
                    Tracer.Warning("Key not found");
                    return false;
                }

                // Is watch dog running?
                if (this._isStarted == true)
                {
                    // The watcher is disposed before the entry leaves the list, so no
                    // FileSystemWatcher stays attached to HandleItemChanged for a path that is no
                    // longer listed. When stopped, the entry has no watcher to dispose.
                    this.RemoveFileWatcher(fileWatcher);
                }

                this._fileWatchers.Remove(fileWatcher);

                Tracer.Trace("File removal done");
            }

            return true;
        }

        // Removes all the files that are watched.
        public Boolean RemoveAllFiles()
        {
            // Protect against overlapping caller-calls
            lock (this._lock)
            {
                Tracer.Trace("Removal of all files");

                // Terminate watchdog if it is running.
                if (this._isStarted == true)
                {
                    // Disposes the watchers of every file entry before the list is emptied.
                    this.RemoveAllFileWatchers();
                }

                this._fileWatchers.Clear();

                Tracer.Trace("Removal of all files done");
            }

            return true;
        }

        // Add a directory to watch for.
        public Boolean AddDirectory(String directoryPath, Object tag = null)
        {
            // Protect against overlapping caller-calls
            lock (this._lock)
            {
                Tracer.Trace($"Directory '{directoryPath}' add");

                // Same duplicate rule as for files; because the two lists are checked apart, one
                // path may be listed both as a file and as a directory.
                if (this._directoryWatchers.Exists(x => x.Path.EqualsNoCase(directoryPath)))
                {
                    Tracer.Warning("Directory is already added in watchdog");
                    return false;
                }

                // Add directory watcher
                var directoryWatcher = new DirectoryWatcher(directoryPath, tag);
                this._directoryWatchers.Add(directoryWatcher);

                // Add directory to the watchdog     
                if (this._isStarted == true)
                {
                    this.AddDirectoryWatcher(directoryWatcher);
                }

                Tracer.Trace("Directory add done");
            }

            return true;
        }

        // Remove directory from watching.
        public Boolean RemoveDirectory(String directoryPath)
        {
            // Protect against overlapping caller-calls
            lock (this._lock)
            {
                Tracer.Trace($"Directory '{directoryPath}' removal");

                // Note: we could just remove it from the list, but nicer if the file watcher is removed carefully
                var directoryWatcher = this._directoryWatchers.Find(x => x.Path.EqualsNoCase(directoryPath));
                if (directoryWatcher == null)
                {
                    Tracer.Warning("Key not found");
                    return false;
                }

                // Is watch dog running?
                if (this._isStarted == true)
                {
                    // Disposes both the directory's own watcher and the watcher on its parent.
                    this.RemoveDirectoryWatcher(directoryWatcher);
                }

                this._directoryWatchers.Remove(directoryWatcher);

                Tracer.Trace("Directory removal done");
            }

            return true;
        }

        // Removes all the directories that are watched.
        public Boolean RemoveAllDirectories()
        {
            // Protect against overlapping caller-calls
            lock (this._lock)
            {
                Tracer.Trace("Removal of all directories");

                // Terminate watchdog if it is running.
                if (this._isStarted == true)
                {
                    this.RemoveAllDirectoryWatchers();
                }

                // Clear anyway 
                this._directoryWatchers.Clear();

                Tracer.Trace("Removal of all directories done");
            }

            return true;
        }

        #endregion

        #region Private methods

        // Add a file watcher to watchdog
        private void AddFileWatcher(FileWatcher info)
        {
            Tracer.Trace($"Watching for file '{info.Path}'");

            // The file name becomes the watcher's filter and its folder the watched path, so the
            // watcher reports events only for this one name in that folder. For "logs\app.txt" it
            // watches "logs" with the filter "app.txt".
            var filter = System.IO.Path.GetFileName(info.Path);
            var folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(info.Path));

            // Without the folder no watcher is created and FileSystemWatcher stays null; the item
            // is then checked only when some other watcher raises an event.
            if (IoHelpers.DirectoryExists(folder) == false)
            {
                Tracer.Warning($"Folder '{folder}' not found");
                return;
            }

            // Create file watcher for this file
            info.FileSystemWatcher = new FileSystemWatcher(folder, filter);

            this.InitializeWatcher(info.FileSystemWatcher);
        }

        // Add a directory watcher to watchdog
        private void AddDirectoryWatcher(DirectoryWatcher info)
        {
            // A directory gets up to two watchers: one on the directory itself for changes to its
            // direct children, and one on its parent for the directory's own creation, deletion or
            // rename.
            var folder = info.Path;

            Tracer.Trace($"Watching for directory '{folder}'");

            // Create file watcher for this directory
            if (IoHelpers.DirectoryExists(folder) == true)
            {
                info.FileSystemWatcher = new FileSystemWatcher(folder);
                this.InitializeWatcher(info.FileSystemWatcher);
            }
            else
            {
                Tracer.Warning($"Directory '{folder}' not found");
            }

            // Create file watcher for this directory's parent, especially to catch removal and addition.
            var filter = System.IO.Path.GetFileName(folder);

            // For "data\logs" the filter is "logs" and the parent is "data", so the second watcher
            // reports only the entry named "logs" inside "data". This watcher still works while
            // the directory itself is missing, and so it catches the directory appearing later.
            folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(folder));

            if (IoHelpers.DirectoryExists(folder) == true)
            {
                info.FileSystemWatcher2 = new FileSystemWatcher(folder, filter);
                this.InitializeWatcher(info.FileSystemWatcher2);
                return;
            }

            // If the parent is missing as well, the directory may have no watcher at all and is
            // checked only when another watcher fires.
            Tracer.Warning($"Directory '{folder}' not found");
        }

        // Add watcher to watchdog
        private void InitializeWatcher(FileSystemWatcher watcher)
        {
            // Add event handlers.
            watcher.Created += new FileSystemEventHandler(this.HandleItemChanged);
            watcher.Changed += new FileSystemEventHandler(this.HandleItemChanged);
            watcher.Deleted += new FileSystemEventHandler(this.HandleItemChanged);
            // Renamed takes a RenamedEventHandler; HandleItemChanged fits it because
            // RenamedEventArgs derives from FileSystemEventArgs.
            watcher.Renamed += new RenamedEventHandler(this.HandleItemChanged);
            // Only direct children raise events, which matches GetHash, which reads only the
            // directory's direct children.
            watcher.IncludeSubdirectories = false;
            // LastAccess is included, so merely reading an item may raise an event and a full
            // check. Such a check reports nothing, because IsChanged compares only size, write
            // time, attributes and child names.
            watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size;

            // Begin watching.
            watcher.EnableRaisingEvents = true;
        }

        // Remove file watcher from watchdog
        private void RemoveFileWatcher(FileWatcher info)
        {
            Tracer.Trace($"Stop watching file '{info.Path}'");

            // Terminate watching
            this.RemoveWatcher(info);
        }

        // Remove directory watcher from watchdog
        private void RemoveDirectoryWatcher(DirectoryWatcher info)
        {
            Tracer.Trace($"Stop watching for directory '{info.Path}'");

            // Terminate watching
            this.RemoveWatcher(info);
            // The parent watcher belongs only to DirectoryWatcher, so it is torn down here after
            // RemoveWatcher has handled the shared one.
            this.UninitializeWatcher(info.FileSystemWatcher2);
            info.FileSystemWatcher2?.Dispose();
            // Both watcher properties are set to null so that a later StartWatching or removal
            // finds nothing left to dispose a second time.
            info.FileSystemWatcher2 = null;
        }

        // Remove watcher from watchdog
        private void RemoveWatcher(FileSystemWatchdog.Watcher info)
        {
            // Terminate watching
            this.UninitializeWatcher(info.FileSystemWatcher);
            info.FileSystemWatcher?.Dispose();
            info.FileSystemWatcher = null;
        }

        // Remove watcher from watchdog
        private void UninitializeWatcher(FileSystemWatcher watcher)
        {
            // Null when the item never got a watcher because its folder was missing, or when the
            // watcher has already been removed.
            if (watcher != null)
            {
                // Terminate watching
                watcher.EnableRaisingEvents = false;
                // Events are switched off before the handlers are detached. Detaching with new
                // delegate objects works because delegates compare equal when they name the same
                // method on the same instance.
                watcher.Renamed -= new RenamedEventHandler(this.HandleItemChanged);
                watcher.Deleted -= new FileSystemEventHandler(this.HandleItemChanged);
                watcher.Created -= new FileSystemEventHandler(this.HandleItemChanged);
                watcher.Changed -= new FileSystemEventHandler(this.HandleItemChanged);
            }
        }

        // Remove all file watchers from watchdog
        private void RemoveAllFileWatchers()
        {
            // Only the watchers are disposed; the entries stay in the list for the caller to keep
            // or clear.
            foreach (var info in this._fileWatchers)
            {
                this.RemoveFileWatcher(info);
            }
        }

        // Remove all directory watchers from watchdog
        private void RemoveAllDirectoryWatchers()
        {
            // As with files, each entry keeps its place in the list and only loses its two
            // watchers.
            foreach (var info in this._directoryWatchers)
            {
                this.RemoveDirectoryWatcher(info);
            }
        }

        #endregion

        #region Internal classes

        /// <summary>
        /// Base for the per-item state: the path, the caller's tag, the FileSystemWatcher, and the
        /// cached existence, write time and attributes that IsChanged compares against.
        /// </summary>
        private abstract class Watcher
        {
            #region Private members

            /// <summary>
            /// Starts false, so until the constructor's first read succeeds the item counts as
            /// missing.
            /// </summary>
            private Boolean _exists = false;
            private DateTime _lastWriteTimeUtc;
            private FileAttributes _attributes;

            #endregion

            #region Abstract methods

            /// <summary>
            /// Returns true once per state change and then sets changeType to Added, Deleted or
            /// Changed; on false changeType stays None.
            /// </summary>
            public abstract Boolean IsChanged(out FileSystemWatchdogEventType changeType);

            #endregion

            #region Protected members

            /// <summary>
            /// The setters are private, so only UpdateItemInfo writes the cached state.
            /// </summary>
            protected Boolean Exists
            {
                get => this._exists;
                private set => this._exists = value;
            }
            protected DateTime LastWriteTimeUtc
            {
                get => this._lastWriteTimeUtc;
                private set => this._lastWriteTimeUtc = value;
            }
            protected FileAttributes Attributes
            {
                get => this._attributes;
                private set => this._attributes = value;
            }

            #endregion

            #region Public members

            public Watcher(String path, Object tag)
            {
                this.Path = path;
                this.Tag = tag;
            }

            // Path that is watched
            public String Path { get; }

            // User set field that must not be changed by the watchdog or anybody else
            public Object Tag { get; }

            // Contained file system watcher for this file.
            public FileSystemWatcher FileSystemWatcher { get; set; }

            // Compare to item info and see if differs
            protected Boolean IsSame(FileSystemInfo fileInfo)
            {
                // Only write time and attributes are compared here; the derived classes check size
                // and child names themselves.
                if (this.LastWriteTimeUtc != fileInfo.LastWriteTimeUtc)
                {
                    return false;
                }
                if (this.Attributes != fileInfo.Attributes)
                {
                    return false;
                }
                return true;
            }

            // Update cached member with file info
            protected Boolean UpdateItemInfo(FileSystemInfo fileSystemInfo)
            {
                // A null info, as passed when an item was found deleted, marks the item missing.
                // The time and attributes then keep their old values and are not compared while
                // the item is missing.
                this.Exists = fileSystemInfo?.Exists ?? false;
                if (this.Exists == true)
                {
                    this.LastWriteTimeUtc = fileSystemInfo.LastWriteTimeUtc;
                    this.Attributes = fileSystemInfo.Attributes;
                }
                return this.Exists;
            }

            #endregion
        }

        /// <summary>
        /// Adds a hash of the names of the directory's direct children to the base state, so
        /// adding, removing or renaming a child counts as a change even when the directory's own
        /// time and attributes stay the same.
        /// </summary>
        private class DirectoryWatcher : Watcher
        {
            #region Private members

            /// <summary>
            /// Zero while the directory is missing.
            /// </summary>
            private UInt64 _hashValue = 0;

            #endregion

            #region Public methods

            /// <summary>
            /// The state is read once when the item is added, whether or not watching has started.
            /// </summary>
            public DirectoryWatcher(String path, Object tag)
                : base(path, tag)
            {
                // Initialize info by querying the state
                var directoryInfo = new DirectoryInfo(path);

                // Update cache
                this.UpdateDirectoryInfo(directoryInfo);
            }

            // Contained file system watcher for this directory's parent.
            public FileSystemWatcher FileSystemWatcher2 { get; set; }

            /// <summary>
            /// Has four cases. Present before and present now gives Changed if time, attributes or
            /// child names differ, and false otherwise. Present before and missing now gives
            /// Deleted. Missing before and present now gives Added. Missing both times gives false.
            /// A path that now names a file counts as missing, since DirectoryInfo.Exists is false
            /// for a file.
            /// </summary>
            public override Boolean IsChanged(out FileSystemWatchdogEventType changeType)
            {
                changeType = FileSystemWatchdogEventType.None;

                // Check info from file system
                var directoryInfo = new DirectoryInfo(this.Path);

                if (this.Exists == true)
                {
                    if (directoryInfo.Exists == true)
                    {
                        if (this.IsSame(directoryInfo) == false)
                        {
                            // Changed
                            goto changed;
                        }
                        // The hash is computed only after the cheaper time and attribute check has
                        // passed, since computing it lists every child.
                        try
                        {
                            if (this._hashValue != this.GetHash(directoryInfo))
                            {
                                // Changed
                                goto changed;
                            }
                        }
                        catch (Exception ex)
                        {
                            Tracer.Warning(ex, $"Failed to access directory '{directoryInfo.FullName}'");
                            return false;
                        }
                        // Unchanged
                        return false;
                    }

                    // Deleted
                    this.UpdateDirectoryInfo(null);
                    // Passing null resets the cache to missing with a hash of zero, so the
                    // directory's next appearance is reported as Added.
                    changeType = FileSystemWatchdogEventType.Deleted;
                    return true;
                }

                if (directoryInfo.Exists == true)
                {
                    // Added
                    this.UpdateDirectoryInfo(directoryInfo);
                    changeType = FileSystemWatchdogEventType.Added;
                    return true;
                }

                // Remains deleted
                return false;

                // Both changed paths land here so the cache is refreshed before Changed is
                // returned; without the refresh, every later event would report the same change
                // again.
                changed:

                // Update cache
                this.UpdateDirectoryInfo(directoryInfo);

                // Changed
                changeType = FileSystemWatchdogEventType.Changed;
                return true;
            }

            #endregion

            #region Private methods

            // Update info
            private void UpdateDirectoryInfo(DirectoryInfo info)
            {
                // If the read fails, the error is logged and the previous hash is kept, though
                // UpdateItemInfo may already have stored the new existence, time and attributes.
                try
                {
                    // The hash is computed only when the directory exists; a missing directory
                    // stores zero.
                    this._hashValue = this.UpdateItemInfo(info) ? this.GetHash(info) : 0;
                }
                catch (Exception ex)
                {
                    // This may occur. This code is executed by at least "MSBuild.exe" under build process after certain exception.
                    Tracer.Warning(ex, $"Could not update directory info '{info?.FullName}'#");
                }
            }

            /// <summary>
            /// Builds a fingerprint from the names of the direct children, files and folders alike.
            /// For children "b.txt" and "a.txt" the sorted names join to "a.txt#b.txt", which is
            /// then hashed. The separator keeps the names "ab" and "c" ("ab#c") apart from "a" and
            /// "bc" ("a#bc"). Changes to a child's contents leave the names alone and so do not
            /// alter the hash.
            /// </summary>
            private UInt64 GetHash(DirectoryInfo info)
            {
                var infoNames = new List<String>();
                foreach (var child in info.EnumerateFileSystemInfos())
                {
                    // Only names are collected, not full paths, so the fingerprint does not depend
                    // on where the directory sits.
                    infoNames.Add(child.Name);
                }
                // Note: may order files in a directory differently each time.
                // It seems that file system visitor also delivers different order.
                infoNames.Sort();

                // Note: do not use simple String.GetHashCode() as it is not stable among runs.
                return StringExtensions.GetKnuthHash(String.Join("#", infoNames));
            }

            #endregion
        }

        // This class holds information about a specific file.
        private class FileWatcher : Watcher
        {
            #region Private members

            /// <summary>
            /// -1 marks the file as missing or its length as not yet read.
            /// </summary>
            private Int64 _length = -1; // File length

            #endregion

            #region Public methods

            // Constructor
            public FileWatcher(String path, Object tag)
                : base(path, tag)
            {
                // Initialize state by querying
                var fileInfo = new FileInfo(path);

                // Update cache
                this.UpdateFileInfo(fileInfo);
            }

            /// <summary>
            /// Follows the same four cases as the directory check, with size compared before write
            /// time and attributes. If the cached length is 100 and the file now has 120 bytes, the
            /// size check jumps to the update, which stores 120 and returns Changed. A path that
            /// now names a directory counts as missing, since FileInfo.Exists is false for a
            /// directory.
            /// </summary>
            public override Boolean IsChanged(out FileSystemWatchdogEventType changeType)
            {
                changeType = FileSystemWatchdogEventType.None;

                // Check info from file system
                var fileInfo = new FileInfo(this.Path);

                if (this.Exists == true)
                {
                    if (fileInfo.Exists == true)
                    {
                        if (this._length != fileInfo.Length)
                        {
                            // Changed
                            goto changed;
                        }
                        if (this.IsSame(fileInfo) == false)
                        {
                            // Changed
                            goto changed;
                        }
                        // Unchanged
                        return false;
                    }

                    // Deleted
                    this.UpdateFileInfo(null);
                    // The cache is reset to missing with length -1, so a file recreated at the
                    // same path is reported as Added rather than Changed.
                    changeType = FileSystemWatchdogEventType.Deleted;
                    return true;
                }

                if (fileInfo.Exists == true)
                {
                    // Added
                    this.UpdateFileInfo(fileInfo);
                    changeType = FileSystemWatchdogEventType.Added;
                    return true;
                }

                // Remains deleted
                return false;

                // Refreshing here means a later check that finds the same size, time and
                // attributes returns false.
                changed:

                // Update cache
                this.UpdateFileInfo(fileInfo);

                // Changed
                changeType = FileSystemWatchdogEventType.Changed;
                return true;
            }

            #endregion

            #region Private methods

            // Update file info
            private void UpdateFileInfo(FileInfo info)
            {
                try
                {
                    // Length is read only for a file that exists; a missing file stores -1. If the
                    // read fails, the error is logged and the earlier length is kept.
                    this._length = this.UpdateItemInfo(info) ? info.Length : -1;
                }
                catch (Exception ex)
                {
                    // This may occur. This code is executed by at least "MSBuild.exe" under build process after certain exception.
                    Tracer.Warning(ex, $"Could not update file info '{info?.FullName}'#");
                }
            }

            #endregion
        }

        #endregion
    }
}
