namespace Zalbevan
{
    using System;

    public abstract class PluginMacroAction : PluginActionParameter
    {
        private readonly String[] _modeNames;

        /// <summary>
        /// Gets the name of the mode whose layout belongs to this action.
        /// </summary>
        public String[] ModeNames => this._modeNames;

        /// <summary>
        /// Determines whether the action belongs to the layout of the mode.
        /// </summary>
        public Boolean HasMode(String modeName)
        {
            // A null or empty mode list means the action belongs to every mode. A non-empty list
            // matches the given mode name with EqualsNoCase.
            if (this.ModeNames == null)
            {
                return true;
            }
            if (this.ModeNames.Length == 0)
            {
                return true;
            }
            return Array.FindIndex(this.ModeNames, mode => mode.EqualsNoCase(modeName)) >= 0;
        }

        public PluginMacroAction(String name, String displayName, String groupName, String superGroupName, ZalbevanOperatingSystem supportedOs, String[] modeNames)
            : base(name, displayName, groupName, superGroupName, supportedOs)
        {
            // The array is stored by reference, so ModeNames returns the caller's array. Later
            // changes to it change what HasMode matches.
            this._modeNames = modeNames;
        }
    }
}
