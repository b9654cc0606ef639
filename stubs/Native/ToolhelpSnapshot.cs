// Stand-in for the Windows Toolhelp process snapshot (kernel32 CreateToolhelp32Snapshot and
// Process32First/Next), which Win32ApiHelpers calls on Windows. Elsewhere it gives the same entries for
// this machine's real processes, in the Windows shape: szExeFile is the process name with ".exe", as
// Toolhelp reports "editor.exe", so the callers that strip or compare the extension work unchanged.
namespace SKModule
{
    using System;

    using Zalbevan;

    /// <summary>
    /// The running processes as Toolhelp entries, taken from the native-layer process snapshot.
    /// </summary>
    internal static class ToolhelpSnapshot
    {
        public static Win32ApiHelpers.PROCESSENTRY32[] GetProcessEntries()
        {
            var processes = NativeApiHelpers.GetProcesses();
            var processEntries = new Win32ApiHelpers.PROCESSENTRY32[processes.Length];
            for (var i = 0; i < processes.Length; i++)
            {
                processEntries[i] = new Win32ApiHelpers.PROCESSENTRY32
                {
                    th32ProcessID = (UInt32)processes[i].ProcessId,
                    th32ParentProcessID = (UInt32)processes[i].ParentProcessId,
                    // An executable already named "x.exe" (a launcher's copy of the host) keeps its one extension.
                    szExeFile = processes[i].ProcessName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? processes[i].ProcessName : processes[i].ProcessName + ".exe",
                };
            }
            return processEntries;
        }
    }
}
