/*
 * Immutable event data describing a process reported by the native layer: its id, its parent's id,
 * the path of its executable file and its name. The constructor stores the values once, and they
 * are exposed read-only.
 */
namespace Zalbevan
{
    using System;

    public class NativeProcessEventArgs : EventArgs
    {
        private readonly int processId;
        private readonly int parentProcessId;
        private readonly string processFilePath;
        private readonly string processName;

        public int ProcessId
        {
            get
            {
                return this.processId;
            }
        }

        public int ParentProcessId
        {
            get
            {
                return this.parentProcessId;
            }
        }

        public string ProcessFilePath
        {
            get
            {
                return this.processFilePath;
            }
        }

        public string ProcessName
        {
            get
            {
                return this.processName;
            }
        }

        /// <summary>
        /// The file path comes before the name here, which is the reverse of NativeProcess's
        /// constructor. Code that builds both types must swap the last two arguments.
        /// </summary>
        public NativeProcessEventArgs(int processId, int parentProcessId, string processFilePath, string processName)
        {
            this.processId = processId;
            this.parentProcessId = parentProcessId;
            this.processFilePath = processFilePath;
            this.processName = processName;
        }
    }
}
