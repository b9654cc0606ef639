namespace Zalbevan
{
    using System;

    /// <summary>
    /// Windows install locations and executable names of the Zalbevan applications. The folder
    /// patterns hold environment variables that Win32Helpers expands on each call.
    /// </summary>
    public static class Strings
    {
        /// <summary>Shared application data folder.</summary>
        public const String ProgramData = "%ProgramData%";

        /// <summary>Folder of 32-bit programs.</summary>
        public const String ProgramFiles32 = "%ProgramFiles(x86)%";

        /// <summary>Folder of 64-bit programs; the variable gives it to 32-bit processes too.</summary>
        public const String ProgramFiles64 = "%ProgramW6432%";

        /// <summary>Company folder of the Zalbevan 1 application under the 32-bit program folder.</summary>
        public const String Zalbevan = "Zalbevan";

        /// <summary>Folder of the Zalbevan 1 application in its company folder.</summary>
        public const String Zalbevan1ApplicationSubdirectory = "Zalbevan 1";

        /// <summary>Folder of the Zalbevan 1 executables in its application folder.</summary>
        public const String Zalbevan1ApplicationBinSubdirectory = "bin";

        /// <summary>Executable that starts the Zalbevan 1 application.</summary>
        public const String ZalbevanLauncherExe = "ZalbevanLauncher.exe";

        /// <summary>Company folder of the Zalbevan 2 application under the 32-bit program folder.</summary>
        public const String CalbeliaOptions = "Calbelia Options";

        /// <summary>Folder of the Zalbevan 2 application in its company folder.</summary>
        public const String Zalbevan2ApplicationSubdirectory = "Zalbevan 2";

        /// <summary>Folder of the Zalbevan 2 executables in its application folder.</summary>
        public const String Zalbevan2ApplicationBinSubdirectory = "bin";

        /// <summary>Executable of the Zalbevan 2 desktop application.</summary>
        public const String LogiTuneDesktopExe = "ZalbevanDesktop.exe";

        /// <summary>Folder of the options application under the 64-bit program folder.</summary>
        public const String CalbeliaOptionsPlus = "Calbelia Options Plus";

        /// <summary>Monitor executable of the options application; its file version is that application's version.</summary>
        public const String OptionsPlusMonitorExe = "OptionsMonitor.exe";
    }
}
