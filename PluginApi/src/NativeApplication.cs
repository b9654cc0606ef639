/*
 * Describes an application by its names, description, executable path and icon bytes, along with
 * runtime details such as process id and main window handle. How the application is identified
 * depends on the platform: the two helper methods pick the process name or executable path on
 * Windows, and the bundle name on other systems. All properties are plain mutable fields, so an
 * instance can be completed after construction.
 */
namespace Zalbevan
{
    using System;

    public class NativeApplication
    {
        private string displayName;
        private string description;
        private string processName;
        private string bundleName;
        private string executablePath;
        private Byte[] icon;
        /// <summary>
        /// Starts at -1 until a process id is assigned.
        /// </summary>
        private Int32 processId = -1;
        /// <summary>
        /// Stays IntPtr.Zero until a window handle is assigned.
        /// </summary>
        private IntPtr mainWindowHandle = IntPtr.Zero;
        private String executeApplicationActionParameter;

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                this.displayName = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        public string ProcessName
        {
            get
            {
                return this.processName;
            }
            set
            {
                this.processName = value;
            }
        }

        public string BundleName
        {
            get
            {
                return this.bundleName;
            }
            set
            {
                this.bundleName = value;
            }
        }

        public string ExecutablePath
        {
            get
            {
                return this.executablePath;
            }
            set
            {
                this.executablePath = value;
            }
        }

        public Byte[] Icon
        {
            get
            {
                return this.icon;
            }
            set
            {
                this.icon = value;
            }
        }

        public Int32 ProcessId
        {
            get
            {
                return this.processId;
            }
            set
            {
                this.processId = value;
            }
        }

        public IntPtr MainWindowHandle
        {
            get
            {
                return this.mainWindowHandle;
            }
            set
            {
                this.mainWindowHandle = value;
            }
        }

        public String ExecuteApplicationActionParameter
        {
            get
            {
                return this.executeApplicationActionParameter;
            }
            set
            {
                this.executeApplicationActionParameter = value;
            }
        }

        /// <summary>
        /// ProcessId and MainWindowHandle keep their starting values of -1 and zero, and the
        /// optional arguments default to null. The icon array is stored by reference, so later
        /// changes to the caller's array show through Icon.
        /// </summary>
        public NativeApplication(String displayName, String processName, String bundleName, Byte[] icon, String executablePath = null, String description = null, String executeApplicationActionParameter = null)
        {
            this.DisplayName = displayName;
            this.Description = description;
            this.ProcessName = processName;
            this.BundleName = bundleName;
            this.ExecutablePath = executablePath;
            this.Icon = icon;
            this.ExecuteApplicationActionParameter = executeApplicationActionParameter;
        }

        /// <summary>
        /// Returns ProcessName on Windows and BundleName on every other platform. Either one may be
        /// null if it was never supplied.
        /// </summary>
        public String GetProcessOrBundleName()
        {
            if (!Helpers.IsWindows())
            {
                return this.BundleName;
            }

            return this.ProcessName;
        }

        /// <summary>
        /// Returns ExecutablePath on Windows, which is null unless it was passed in or set later,
        /// and BundleName on other platforms.
        /// </summary>
        public String GetExecutablePathOrBundleName()
        {
            if (!Helpers.IsWindows())
            {
                return this.BundleName;
            }

            return this.ExecutablePath;
        }
    }
}
