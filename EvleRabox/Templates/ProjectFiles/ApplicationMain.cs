// ${ZalbevanCopyright}

namespace Zalbevan.${ZalbevanPluginApplicationName}
{
    using System;

    /// <summary>
    /// The client application of the ${ZalbevanPluginApplicationName} plugin: the desktop application it controls.
    /// </summary>
    public class ${ZalbevanApplicationName} : ClientApplication
    {
        /// <summary>
        /// The process name of the application on Windows, e.g. "editor.exe"; null for none.
        /// </summary>
        protected override String GetProcessName() => null;

        /// <summary>
        /// The bundle name of the application on macOS; null for none.
        /// </summary>
        protected override String GetBundleName() => null;
    }
}
