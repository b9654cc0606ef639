/*
 * A macro command that runs one sequence of action items. It takes its name, group, OS support and
 * mode restriction from PluginMacroAction and adds only the action list.
 */
namespace Zalbevan
{
    using System.Diagnostics;

    [DebuggerDisplay("Macro C '{Value}' DisplayName '{DisplayName}' GroupName '{GroupName}' SuperGroupName '{SuperGroupName}'")]
    public class PluginMacroCommand : PluginMacroAction
    {
        /// <summary>
        /// Stored as the array the caller passed, so later changes to that array show up in
        /// Actions. A null array is kept as null.
        /// </summary>
        private readonly PluginActionItem[] _actions;

        public override String ToString()
            => $"{nameof(PluginMacroCommand)} {nameof(PluginMacroCommand.Value)} '{this.Value}' {nameof(PluginMacroCommand.DisplayName)} '{this.DisplayName}' {nameof(PluginMacroCommand.GroupName)} '{this.GroupName}' {nameof(PluginMacroCommand.SuperGroupName)} '{this.SuperGroupName}'";

        public PluginActionItem[] Actions => this._actions;

        public PluginMacroCommand(
            String name,
            String displayName,
            String groupName,
            String superGroupName,
            ZalbevanOperatingSystem supportedOs,
            String[] modeNames,
            PluginActionItem[] actions) : base(name, displayName, groupName, superGroupName, supportedOs, modeNames)
            => this._actions = actions;
    }
}
