/*
 * Carries one watchdog notification: the event type, the affected file path and an object tag
 * supplied by the caller, all set once by the constructor and exposed through read-only
 * properties.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Immutable;

    using Zalbevan.Internal;

    #region FileSystemWatchdogEventArgs

    public class FileSystemWatchdogEventArgs : EventArgs
    {
        private readonly FileSystemWatchdogEventType _eventType;
        private readonly String _filePath;
        private readonly Object _tag;

        public FileSystemWatchdogEventType EventType => this._eventType;
        public String FilePath => this._filePath;
        public Object Tag => this._tag;

        /// <summary>
        /// No argument is checked, so a null path or tag reaches event handlers unchanged.
        /// </summary>
        public FileSystemWatchdogEventArgs(FileSystemWatchdogEventType eventType, String filePath, Object tag)
        {
            this._eventType = eventType;
            this._filePath = filePath;
            this._tag = tag;
        }
    }

    #endregion
}
