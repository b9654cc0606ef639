/*
 * An immutable snapshot of a process: its id, parent id, name and executable path, all fixed at
 * construction.
 */
namespace Zalbevan
{
    public class NativeProcess
    {
        private readonly int processId;
        private readonly int parentProcessId;
        private readonly string processName;
        private readonly string processFilePath;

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

        public string ProcessName
        {
            get
            {
                return this.processName;
            }
        }

        public string ProcessFilePath
        {
            get
            {
                return this.processFilePath;
            }
        }

        /// <summary>
        /// The name comes before the path here, which is the opposite of NativeProcessEventArgs.
        /// Nothing is validated, so null strings and any id values are stored as given.
        /// </summary>
        public NativeProcess(int processId, int parentProcessId, string processName, string processFilePath)
        {
            this.processId = processId;
            this.parentProcessId = parentProcessId;
            this.processName = processName;
            this.processFilePath = processFilePath;
        }
    }
}
