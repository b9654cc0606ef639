/*
 * Names a plugin and one of its preferences for a change notification.
 * PluginPreferenceCollection.RaiseChangedEvent fills these with the owning plugin's name and the
 * changed preference.
 */
namespace Zalbevan
{
    using System;

    public class PluginPreferenceChangedEventArgs : EventArgs
    {
        public string PluginName
        {
            get
            {
                return this.m_pluginName;
            }
        }

        public PluginPreference PluginPreference
        {
            get
            {
                return this.m_pluginPreference;
            }
        }

        public PluginPreferenceChangedEventArgs(string pluginName, PluginPreference pluginPreference)
        {
            this.m_pluginName = pluginName;
            this.m_pluginPreference = pluginPreference;
        }

        private readonly string m_pluginName;

        private readonly PluginPreference m_pluginPreference;
    }
}
