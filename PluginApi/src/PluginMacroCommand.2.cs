/*
 * Defines a macro command: a mode-filtered macro action holding one list of action items, passing
 * its name, grouping, OS and mode arguments to the base class.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("Macro C '{Value}' DisplayName '{DisplayName}' GroupName '{GroupName}' SuperGroupName '{SuperGroupName}'")]
    public class PluginMacroCommand : PluginMacroAction
    {
        private readonly PluginActionItem[] _actions;

        /// <summary>
        /// Shows only the identity and grouping values; mode names and actions are left out.
        /// </summary>
        public override String ToString() => $"Value '{this.Value}' DisplayName '{this.DisplayName}' GroupName '{this.GroupName}' SuperGroupName '{this.SuperGroupName}'";

        /// <summary>
        /// Gets the instruction list.
        /// </summary>
        public PluginActionItem[] Actions => this._actions;

        public PluginMacroCommand(String name, String displayName, String groupName, String superGroupName, ZalbevanOperatingSystem supportedOs, String[] modeNames, PluginActionItem[] actions)
            : base(name, displayName, groupName, superGroupName, supportedOs, modeNames)
        {
            // Keeps the caller's array reference as is, so null stays null.
            this._actions = actions;
        }
    }
}
