namespace Zalbevan
{
    using System;

    /// <summary>
    /// A plugin's request to the host to get, set, delete or list one of its stored settings. The
    /// plugin raises it synchronously; the host handler answers a Get by filling SettingExists and
    /// SettingValue, and a List by filling SettingNames.
    /// </summary>
    public class PluginSettingRequestEventArgs : EventArgs
    {
        public PluginSettingRequestType RequestType { get; }

        public String PluginName { get; }

        /// <summary>
        /// Null for a List request.
        /// </summary>
        public String SettingName { get; }

        /// <summary>
        /// The value to store for a Set request; the value found, filled by the host, for a Get.
        /// </summary>
        public String SettingValue { get; set; }

        /// <summary>
        /// Whether the host should back the setting up online as well (Set requests).
        /// </summary>
        public Boolean BackupOnline { get; }

        /// <summary>
        /// Filled by the host for a Get request; false until then.
        /// </summary>
        public Boolean SettingExists { get; set; }

        /// <summary>
        /// Filled by the host for a List request; null until then.
        /// </summary>
        public String[] SettingNames { get; set; }

        public PluginSettingRequestEventArgs(PluginSettingRequestType requestType, String pluginName, String settingName, String settingValue, Boolean backupOnline)
        {
            this.RequestType = requestType;
            this.PluginName = pluginName;
            this.SettingName = settingName;
            this.SettingValue = settingValue;
            this.BackupOnline = backupOnline;
        }
    }
}
