namespace SKModule
{
    using System;
    using System.Runtime.InteropServices;

    using Zalbevan;

    /// <summary>
    /// Windows API helpers: the running processes as Toolhelp snapshot entries. Where there is no
    /// Toolhelp (off Windows), the entries come from the process-snapshot stand-in.
    /// </summary>
    public static class Win32ApiHelpers
    {
        private const UInt32 TH32CS_SNAPPROCESS = 0x00000002;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateToolhelp32Snapshot(UInt32 dwFlags, UInt32 th32ProcessID);

        [DllImport("kernel32.dll", EntryPoint = "Process32FirstW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern Boolean Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", EntryPoint = "Process32NextW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern Boolean Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean CloseHandle(IntPtr hObject);

        /// <summary>
        /// One process of a Toolhelp snapshot (the Win32 PROCESSENTRY32W layout); szExeFile is the
        /// executable's file name, such as "editor.exe".
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PROCESSENTRY32
        {
            public UInt32 dwSize;
            public UInt32 cntUsage;
            public UInt32 th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public UInt32 th32ModuleID;
            public UInt32 cntThreads;
            public UInt32 th32ParentProcessID;
            public Int32 pcPriClassBase;
            public UInt32 dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public String szExeFile;
        }

        /// <summary>
        /// The process enumeration under the name the process watcher uses.
        /// </summary>
        public static class ApiHelpers
        {
            public static void ForEachProcess(Func<PROCESSENTRY32, Boolean> callback) => Win32ApiHelpers.EnumerateProcesses(callback);
        }

        /// <summary>
        /// Calls the callback for each running process until it returns false. Throws Warning when
        /// the snapshot cannot be taken.
        /// </summary>
        public static void EnumerateProcesses(Func<PROCESSENTRY32, Boolean> callback)
        {
            if (!Helpers.IsWindows())
            {
                foreach (var processEntry in ToolhelpSnapshot.GetProcessEntries())
                {
                    if (!callback(processEntry))
                    {
                        return;
                    }
                }
                return;
            }

            var snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
            if (snapshot == INVALID_HANDLE_VALUE)
            {
                throw new Warning($"Cannot take a process snapshot (error {Marshal.GetLastWin32Error()})");
            }

            try
            {
                var processEntry = new PROCESSENTRY32 { dwSize = (UInt32)Marshal.SizeOf<PROCESSENTRY32>() };
                // Process32First fails on an empty snapshot, which leaves nothing to enumerate.
                if (!Process32First(snapshot, ref processEntry))
                {
                    return;
                }

                do
                {
                    if (!callback(processEntry))
                    {
                        return;
                    }
                }
                while (Process32Next(snapshot, ref processEntry));
            }
            finally
            {
                CloseHandle(snapshot);
            }
        }
    }
}
