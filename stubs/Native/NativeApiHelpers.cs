// Stand-in for the shared helpers of the Windows native layer, which is not rebuilt here. It takes the
// process snapshot that the other stand-ins report from: this machine's
// real processes through System.Diagnostics.Process, with parent ids and executable paths read from
// /proc where the system has it (elsewhere the parent id is 0 and the path is the main module's).
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Helpers shared by the native-layer stand-ins: the process snapshot.
    /// </summary>
    public class NativeApiHelpers
    {
        /// <summary>
        /// The processes that run now; a process that exits while the snapshot is taken is left out.
        /// </summary>
        public static NativeProcess[] GetProcesses()
        {
            var nativeProcesses = new List<NativeProcess>();
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    if (NativeApiHelpers.TryCreateNativeProcess(process, out var nativeProcess))
                    {
                        nativeProcesses.Add(nativeProcess);
                    }
                }
            }
            return nativeProcesses.ToArray();
        }

        /// <summary>
        /// False when no process with this id runs.
        /// </summary>
        public static Boolean TryGetProcess(Int32 processId, out NativeProcess nativeProcess)
        {
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    return NativeApiHelpers.TryCreateNativeProcess(process, out nativeProcess);
                }
            }
            catch (ArgumentException)
            {
                nativeProcess = null;
                return false;
            }
        }

        private static Boolean TryCreateNativeProcess(Process process, out NativeProcess nativeProcess)
        {
            try
            {
                nativeProcess = new NativeProcess(process.Id, NativeApiHelpers.GetParentProcessId(process.Id), process.ProcessName, NativeApiHelpers.GetProcessFilePath(process));
                return true;
            }
            catch (Exception)
            {
                // The process exited between listing and reading it.
                nativeProcess = null;
                return false;
            }
        }

        private static Int32 GetParentProcessId(Int32 processId)
        {
            var statFilePath = $"/proc/{processId}/stat";
            if (!File.Exists(statFilePath))
            {
                return 0;
            }

            // "pid (comm) state ppid ...": comm may hold spaces and parentheses, so the fields are
            // counted from the last ')'.
            var stat = File.ReadAllText(statFilePath);
            var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
            return Int32.TryParse(fields[1], out var parentProcessId) ? parentProcessId : 0;
        }

        /// <summary>
        /// Null when the executable cannot be read, as for processes of other users.
        /// </summary>
        private static String GetProcessFilePath(Process process)
        {
            try
            {
                var exeLinkPath = $"/proc/{process.Id}/exe";
                return Directory.Exists("/proc") ? new FileInfo(exeLinkPath).LinkTarget : process.MainModule?.FileName;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
