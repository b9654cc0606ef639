/*
 * A base class for macros that can be limited to certain modes by name. HasMode is the check for
 * whether a macro applies in a given mode.
 */
namespace Zalbevan
{
    using System;

    public abstract class PluginMacroAction : PluginActionParameter
    {
        private readonly String[] _modeNames;

        public String[] ModeNames => this._modeNames;

        public Boolean HasMode(String modeName)
        {
            if (this.ModeNames == null || this.ModeNames.Length == 0)
            {
                return true; // Array is missing or empty means "all modes"
            }
            // With ModeNames set to Edit and Mix, asking for Mix finds index 1 and gives true.
            // Asking for Play gives -1 and so false.
            return Array.FindIndex(this.ModeNames, a => a.EqualsNoCase(modeName)) >= 0;
        }

        public PluginMacroAction(String name, String displayName, String groupName, String superGroupName, ZalbevanOperatingSystem supportedOs, String[] modeNames)
            : base(name, displayName, groupName, superGroupName, supportedOs)
            => this._modeNames = modeNames;
    }
}
