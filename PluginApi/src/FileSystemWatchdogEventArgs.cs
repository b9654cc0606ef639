/*
 * Carries one file-system change to its listeners as a value that cannot change after creation.
 * The constructor stores the event type, path and caller tag once in readonly fields, and the
 * properties only read them back.
 */
namespace Zalbevan
{
    using System;

    // A base class for EventArgs providing FileSystemWatchdog-specific arguments

    public class FileSystemWatchdogEventArgs : EventArgs
    {
        private readonly FileSystemWatchdogEventType eventType;
        private readonly String filePath;
        /// <summary>
        /// Stored exactly as passed, with no check, so it may be null and listeners must cast it to
        /// whatever type the caller supplied.
        /// </summary>
        private readonly Object tag;

        // Returns the type of action

        public FileSystemWatchdogEventType EventType => this.eventType;

        // Returns a path to new or moved file

        public String FilePath => this.filePath;

        // Returns a custom tag stored for an event

        public Object Tag => this.tag;

        // Constructor
        // Arguments:
        //      eventType - the type of event
        //      filePath - a path to new or moved file
        //      tag - custom user data stored for an event

        public FileSystemWatchdogEventArgs(FileSystemWatchdogEventType eventType, String filePath, Object tag)
        {
            this.eventType = eventType;
            this.filePath = filePath;
            this.tag = tag;
        }
    }
}
