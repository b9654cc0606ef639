/*
 * A macro for a dial. It holds four action sequences: one for before the turn, one each for a left
 * and a right step, and one for reset. It is marked as not a command so that it can be told apart
 * from PluginMacroCommand, which shares the mode filtering from PluginMacroAction.
 */
namespace Zalbevan
{
    using System.Diagnostics;

    [DebuggerDisplay("Macro A '{Value}' DisplayName '{DisplayName}' GroupName '{GroupName}' SuperGroupName '{SuperGroupName}'")]
    public class PluginMacroAdjustment : PluginMacroAction
    {
        /// <summary>
        /// The arrays are stored as given, not copied, and the properties return them directly.
        /// This means a caller still holding an array can change the macro's contents.
        /// </summary>
        private readonly PluginActionItem[] _actionsBefore;

        private readonly PluginActionItem[] _actionsLeft;

        private readonly PluginActionItem[] _actionsRight;

        private readonly PluginActionItem[] _actionsReset;

        public override String ToString()
            => $"{nameof(PluginMacroAdjustment)} {nameof(PluginMacroAdjustment.Value)} '{this.Value}' {nameof(PluginMacroAdjustment.DisplayName)} '{this.DisplayName}' {nameof(PluginMacroAdjustment.GroupName)} '{this.GroupName}' {nameof(PluginMacroAdjustment.SuperGroupName)} '{this.SuperGroupName}'";

        public PluginActionItem[] ActionsBefore => this._actionsBefore;

        public PluginActionItem[] ActionsLeft => this._actionsLeft;

        public PluginActionItem[] ActionsRight => this._actionsRight;

        public PluginActionItem[] ActionsReset => this._actionsReset;

        public PluginMacroAdjustment(
            String name,
            String displayName,
            String groupName,
            String superGroupName,
            ZalbevanOperatingSystem supportedOs,
            String[] modeNames,
            PluginActionItem[] actionsBefore,
            PluginActionItem[] actionsLeft,
            PluginActionItem[] actionsRight,
            PluginActionItem[] actionsReset)
            : base(name, displayName, groupName, superGroupName, supportedOs, modeNames)
        {
            // This is the only place in these types where IsCommand is set. PluginMacroCommand
            // leaves it at whatever the base sets.
            this.IsCommand = false;
            this._actionsBefore = actionsBefore;
            this._actionsLeft = actionsLeft;
            this._actionsRight = actionsRight;
            this._actionsReset = actionsReset;
        }
    }
}
