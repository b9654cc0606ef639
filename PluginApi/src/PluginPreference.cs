/*
 * Defines the base for a named plugin preference that holds one value, tells its owning collection
 * when that value changes, and keeps its own settings through the plugin reached via that
 * collection. Each setting key combines the preference name with a per-setting name, so settings
 * of different preferences don't collide. Subclasses restore saved strings, integers or booleans
 * with a fallback default, write them back as text, and set Value to raise the change notice.
 */
namespace Zalbevan
{
    using System;
    using System.Text.RegularExpressions;

    public abstract class PluginPreference
    {
        private object _value;
        private PluginPreferenceCollection _owner;
        private readonly PluginPreferenceType _type;
        private readonly String _name;
        private String _displayName;
        private String _description;
        private Boolean _isRequired;

        /// <summary>
        /// Owner must be set before Value changes or any setting helper runs, because
        /// GenerateChangedEvent and Plugin both dereference it.
        /// </summary>
        protected PluginPreferenceCollection Owner
        {
            get => this._owner;
            private set => this._owner = value;
        }

        protected Plugin Plugin => this.Owner.Plugin;

        public PluginPreferenceType Type => this._type;

        public String Name => this._name;

        public object Value
        {
            get => this._value;
            protected set
            {
                // The operands are typed object, so they compare by reference; the changed event
                // fires only when a different reference, or null versus non-null, is assigned.
                if(this._value != value)
                {
                    this._value = value;
                    this.GenerateChangedEvent();

                }
            }
        }

        public String DisplayName
        {
            get => this._displayName;
            set => this._displayName = value;
        }

        public String Description
        {
            get => this._description;
            set => this._description = value;
        }

        public Boolean IsRequired
        {
            get => this._isRequired;
            set => this._isRequired = value;
        }

        /// <summary>
        /// True once any non-null value is held; subclasses can override this with stricter checks.
        /// </summary>
        public virtual Boolean IsValid => this._value != null;

        protected PluginPreference(PluginPreferenceType type, String name)
        {
            // The name becomes part of every setting key, so it has to match the pattern; a null
            // name makes Regex.IsMatch throw ArgumentNullException before this check.
            if(!Regex.IsMatch(name, Constants.PluginSettingsNameRegexValidation))
            {
                throw new ArgumentException("Preference name '" + name + "' is invalid.", nameof(name));
            }
            this._type = type;
            this._name = name;
        }

        protected virtual void Load()
        {
        }

        protected virtual void Unload()
        {
        }

        protected void GenerateChangedEvent() => this.Owner.RaiseChangedEvent(this);

        protected Boolean TryRestoreSetting(String settingName, out String settingValue)
            => this.Plugin.TryGetPluginSetting(this.GetSettingName(settingName), out settingValue);

        protected String RestoreSetting(String settingName, String defaultSettingValue)
            => this.Plugin.TryGetPluginSetting(this.GetSettingName(settingName), out String settingValue)
            ? settingValue
            : defaultSettingValue;

        /// <summary>
        /// Falls back to the default both when the key is absent and when the stored text is not an
        /// integer; for example, a stored "abc" returns defaultSettingValue.
        /// </summary>
        protected Int32 RestoreSetting(String settingName, Int32 defaultSettingValue)
            => this.Plugin.TryGetPluginSetting(this.GetSettingName(settingName), out String settingValue) && Int32.TryParse(settingValue, out Int32 parsedValue)
            ? parsedValue
            : defaultSettingValue;

        /// <summary>
        /// Boolean.TryParse ignores case, so the "True" or "False" text written by SaveSetting
        /// reads back; any other text gives the default.
        /// </summary>
        protected Boolean RestoreSetting(String settingName, Boolean defaultSettingValue)
            => this.Plugin.TryGetPluginSetting(this.GetSettingName(settingName), out String settingValue) && Boolean.TryParse(settingValue, out Boolean parsedValue)
            ? parsedValue
            : defaultSettingValue;

        protected void SaveSetting(String settingName, String settingValue)
            => this.Plugin.SetPluginSetting(this.GetSettingName(settingName), settingValue);

        protected void SaveSetting(String settingName, Int32 settingValue)
            => this.SaveSetting(settingName, $"{settingValue}");

        protected void SaveSetting(String settingName, Boolean settingValue)
            => this.SaveSetting(settingName, $"{settingValue}");

        protected void DeleteSetting(String settingName)
            => this.Plugin.DeletePluginSetting(this.GetSettingName(settingName));

        /// <summary>
        /// For preference "Volume" and setting "Level", the key is PluginPreferencePrefix +
        /// "Volume" + PluginPreferenceDelimiter + "Level".
        /// </summary>
        private String GetSettingName(String name)
            => Constants.PluginPreferencePrefix + this.Name + Constants.PluginPreferenceDelimiter + name;
    }
}
