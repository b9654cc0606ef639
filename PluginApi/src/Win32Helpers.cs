/*
 * Resolves install paths for the Zalbevan service, its tools and its applications, and checks
 * whether the process runs with administrator rights. Each path starts from an
 * environment-variable template in Strings that is expanded into a Program Files root and then
 * combined with folder and file names. The longer path getters call the shorter ones, so changing
 * a root or folder name changes every path built on it. Methods that look at the disk test
 * File.Exists first and report a missing file as false or null. IsAdministrator and
 * GetOptionsPlusApplicationVersion also catch exceptions, trace a warning and return false or
 * null.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Principal;

    public static class Win32Helpers
    {
        /// <summary>
        /// Returns the error code the runtime saved after the last P/Invoke marked SetLastError,
        /// not a fresh Win32 GetLastError call, because the runtime may overwrite that value
        /// between calls.
        /// </summary>
        public static Int32 GetLastError() => Marshal.GetLastWin32Error();

        /// <summary>
        /// True when the process token is in the Windows administrators role. Off Windows, and when
        /// the identity cannot be read, the answer is false.
        /// </summary>
        public static Boolean IsAdministrator()
        {
            // Keeps the Windows-only WindowsIdentity API from being reached on other platforms.
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }

            try
            {
                // The role check completes inside the using block, and disposing the identity then
                // releases the token handle it holds.
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "IsAdministrator: cannot read the current identity");
                return false;
            }
        }

        /// <summary>
        /// The result depends on the process environment, and a variable that is not set is left
        /// unexpanded in the returned text.
        /// </summary>
        public static String GetProgramFiles32()
            => Environment.ExpandEnvironmentVariables(Strings.ProgramFiles32);

        public static String GetProgramFiles64()
            => Environment.ExpandEnvironmentVariables(Strings.ProgramFiles64);

        public static String GetProgramData()
            => Environment.ExpandEnvironmentVariables(Strings.ProgramData);

        // Zalbevan Service paths

        public static String GetZalbevanServiceDirectoryPath()
            => Path.Combine(Win32Helpers.GetProgramFiles64(), Helpers.CompanyDirectoryName, Helpers.ApplicationDirectoryName);

        /// <summary>
        /// Appends .exe to the process name, so the file name and the process name differ only by
        /// that extension.
        /// </summary>
        public static String GetZalbevanServiceFileName()
            => CommonStrings.ZalbevanProcessName + Win32Helpers.StandardExe;

        /// <summary>
        /// The service executable resolves under the 64-bit Program Files root, while the service
        /// tool resolves from the binary directory given by Helpers.
        /// </summary>
        public static String GetZalbevanServiceFilePath()
            => Path.Combine(Win32Helpers.GetZalbevanServiceDirectoryPath(), Win32Helpers.GetZalbevanServiceFileName());

        public static String GetZalbevanServiceToolFilePath()
            => Path.Combine(Helpers.GetZalbevanBinaryDirectory(), Win32Helpers.ZalbevanServiceToolExe);

        // Executables

        public static Boolean StartZalbevanExecutable(String fileName, String arguments = "")
        {
            // Returns false without starting anything when neither location holds the file;
            // otherwise the result is whatever Helpers.StartProcess reports.
            if (!Win32Helpers.TryGetZalbevanExecutableFilePath(fileName, out var filePath))
            {
                return false;
            }

            return Helpers.StartProcess(filePath, arguments, true);
        }

        public static Boolean TryGetZalbevanExecutableFilePath(String fileName, out String filePath)
        {
            // The binary directory is tried first, so a fileName such as "Tool.exe" that exists in
            // both places resolves to the binary-directory copy.
            filePath = Path.Combine(Helpers.GetZalbevanBinaryDirectory(), fileName);
            if (!File.Exists(filePath))
            {
                // On failure the out value still holds this second candidate rather than null, so
                // callers should go by the returned flag.
                filePath = Path.Combine(Win32Helpers.GetZalbevanServiceDirectoryPath(), fileName);
            }

            if (File.Exists(filePath))
            {
                Tracer.Trace($"Using executable ({filePath})");
                return true;
            }

            Tracer.Warning($"Executable ({fileName}) is missing");
            return false;
        }

        // Application paths

        public static String GetZalbevanApplicationFilePath()
        {
            // Zalbevan2 wins when both are installed; null when neither file exists.
            var filePath = Win32Helpers.GetZalbevan2ApplicationFilePath();
            // The getters only build paths; existence is tested here for each candidate in turn.
            if (File.Exists(filePath))
            {
                return filePath;
            }

            filePath = Win32Helpers.GetZalbevan1ApplicationFilePath();
            return File.Exists(filePath) ? filePath : null;
        }

        /// <summary>
        /// Passes on the result of GetZalbevanApplicationFilePath, which is null when neither
        /// version is found.
        /// </summary>
        public static Boolean IsZalbevanApplicationInstalled()
            => IoHelpers.FileExists(Win32Helpers.GetZalbevanApplicationFilePath());

        /// <summary>
        /// Zalbevan1 sits under a Strings.Zalbevan folder and Zalbevan2 under a
        /// Strings.CalbeliaOptions folder, both in the 32-bit Program Files root.
        /// </summary>
        public static String GetZalbevan1ApplicationDirectoryPath()
            => Path.Combine(Win32Helpers.GetProgramFiles32(), Strings.Zalbevan, Strings.Zalbevan1ApplicationSubdirectory);

        public static String GetZalbevan1ApplicationFilePath()
            => Path.Combine(Win32Helpers.GetZalbevan1ApplicationDirectoryPath(), Strings.Zalbevan1ApplicationBinSubdirectory, Strings.ZalbevanLauncherExe);

        public static Boolean IsZalbevan1ApplicationInstalled()
            => IoHelpers.FileExists(Win32Helpers.GetZalbevan1ApplicationFilePath());

        public static String GetZalbevan2ApplicationDirectoryPath()
            => Path.Combine(Win32Helpers.GetProgramFiles32(), Strings.CalbeliaOptions, Strings.Zalbevan2ApplicationSubdirectory);

        public static String GetZalbevan2ApplicationFilePath()
            => Path.Combine(Win32Helpers.GetZalbevan2ApplicationDirectoryPath(), Strings.Zalbevan2ApplicationBinSubdirectory, Strings.LogiTuneDesktopExe);

        public static Boolean IsZalbevan2ApplicationInstalled()
            => IoHelpers.FileExists(Win32Helpers.GetZalbevan2ApplicationFilePath());

        /// <summary>
        /// Built on GetProgramFiles64, whereas the Zalbevan applications resolve under
        /// GetProgramFiles32.
        /// </summary>
        public static String GetOptionsPlusApplicationFilePath()
            => Path.Combine(Win32Helpers.GetProgramFiles64(), Strings.CalbeliaOptionsPlus, Strings.OptionsPlusMonitorExe);

        public static String GetOptionsPlusApplicationVersion()
        {
            try
            {
                var filePath = Win32Helpers.GetOptionsPlusApplicationFilePath();
                // Checked first because FileVersionInfo.GetVersionInfo throws
                // FileNotFoundException for a missing file, and here a missing file is a plain
                // null result rather than a warning.
                if (!File.Exists(filePath))
                {
                    return null;
                }

                var info = FileVersionInfo.GetVersionInfo(filePath);
                // FileVersion comes from the executable's version resource and can itself be null
                // when that resource has no file version.
                return info != null ? info.FileVersion : null;
            }
            catch (Exception exception)
            {
                Tracer.Warning(exception, "Cannot read Options Plus executable metadata");
                return null;
            }
        }

        // Constants

        private const String StandardExe = ".exe";

        /// <summary>
        /// Holds only a file name; GetZalbevanServiceToolFilePath joins it to the binary directory.
        /// </summary>
        private const String ZalbevanServiceToolExe = "ZalbevanServiceTool.exe";
    }
}
