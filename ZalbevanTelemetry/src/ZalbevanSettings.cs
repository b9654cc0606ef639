namespace Zalbevan
{
    using System;
    using System.IO;

    /// <summary>
    /// The application's persistent user settings (such as EnableTelemetry and
    /// PersonalDataConsent): named Boolean values kept in a settings file in the Settings folder
    /// under the application's data folder; each Set writes the file at once.
    /// </summary>
    public class ZalbevanSettings
    {
        private const String GroupName = "Settings";

        private static readonly Lazy<ZalbevanSettings> _lazy = new Lazy<ZalbevanSettings>(() => new ZalbevanSettings());

        public static ZalbevanSettings Instance => _lazy.Value;

        private readonly ConfigurationFile _configurationFile;

        private ZalbevanSettings()
        {
            var directoryPath = Path.Combine(Helpers.GetZalbevanDataDirectory(), "Settings");
            IoHelpers.EnsureDirectoryExists(directoryPath);
            var filePath = Path.Combine(directoryPath, "ZalbevanSettings.ini");

            this._configurationFile = new ConfigurationFile(filePath);
            // A first run has no file yet: every Get then returns its default.
            if (File.Exists(filePath))
            {
                this._configurationFile.Load();
            }
        }

        public Boolean Get(String key, Boolean defaultValue)
        {
            lock (this._configurationFile)
            {
                return this._configurationFile.GetBoolean(GroupName, key, defaultValue);
            }
        }

        public void Set(String key, Boolean value)
        {
            lock (this._configurationFile)
            {
                this._configurationFile.SetBoolean(GroupName, key, value);
            }
        }
    }
}
