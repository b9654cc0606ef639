// Part of the stand-in for the host software (see Program.cs): its store of plugin settings.
namespace Zalbevan.Host
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The host's store of plugin settings: answers each plugin's PluginSettingRequest (get, set,
    /// delete, list) from a JSON file of its own, per plugin name.
    /// </summary>
    public class HostPluginSettings
    {
        private readonly String _filePath;

        private readonly Object _lock = new Object();

        private readonly Dictionary<String, Dictionary<String, String>> _settings;

        public HostPluginSettings(String filePath)
        {
            this._filePath = filePath;
            this._settings = JsonHelpers.TryDeserializeAnyObjectFromFile<Dictionary<String, Dictionary<String, String>>>(filePath, out var settings) && settings != null
                ? settings
                : new Dictionary<String, Dictionary<String, String>>();
        }

        public void Process(PluginSettingRequestEventArgs e)
        {
            lock (this._lock)
            {
                if (!this._settings.TryGetValue(e.PluginName, out var pluginSettings))
                {
                    pluginSettings = new Dictionary<String, String>();
                    this._settings[e.PluginName] = pluginSettings;
                }

                switch (e.RequestType)
                {
                    case PluginSettingRequestType.Get:
                        e.SettingExists = pluginSettings.TryGetValue(e.SettingName, out var value);
                        e.SettingValue = value;
                        break;
                    case PluginSettingRequestType.Set:
                        pluginSettings[e.SettingName] = e.SettingValue;
                        this.Save();
                        break;
                    case PluginSettingRequestType.Delete:
                        e.SettingExists = pluginSettings.Remove(e.SettingName);
                        this.Save();
                        break;
                    case PluginSettingRequestType.List:
                        e.SettingNames = pluginSettings.Keys.OrderBy(k => k).ToArray();
                        break;
                }
            }

            Console.WriteLine($"[setting] {e.RequestType} {e.PluginName} {e.SettingName}");
        }

        private void Save()
        {
            IoHelpers.EnsureDirectoryExists(System.IO.Path.GetDirectoryName(this._filePath));
            // Plain Newtonsoft settings keep the plugin and setting names as they are (the helpers'
            // camel-case names would turn "Example" into "example", which no lookup finds).
            IoHelpers.WriteTextFile(this._filePath, Newtonsoft.Json.JsonConvert.SerializeObject(this._settings));
        }
    }
}
