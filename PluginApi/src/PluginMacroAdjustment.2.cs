namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// The debugger display tags adjustments "Macro A" and commands "Macro C" so they can be told
    /// apart at a glance.
    /// </summary>
    [DebuggerDisplay("Macro A '{Value}' DisplayName '{DisplayName}' GroupName '{GroupName}' SuperGroupName '{SuperGroupName}'")]
    public class PluginMacroAdjustment : PluginMacroAction
    {
        private readonly PluginActionItem[] _actionsBefore;
        private readonly PluginActionItem[] _actionsLeft;
        private readonly PluginActionItem[] _actionsRight;
        private readonly PluginActionItem[] _actionsReset;

        public override String ToString() => $"Value '{this.Value}' DisplayName '{this.DisplayName}' GroupName '{this.GroupName}' SuperGroupName '{this.SuperGroupName}'";

        /// <summary>
        /// Gets the list of action items before the left-right adjustment operation.
        /// </summary>
        public PluginActionItem[] ActionsBefore => this._actionsBefore;

        /// <summary>
        /// Gets the action list that decreases the adjustment.
        /// </summary>
        public PluginActionItem[] ActionsLeft => this._actionsLeft;

        /// <summary>
        /// Gets the action list that increases the adjustment.
        /// </summary>
        public PluginActionItem[] ActionsRight => this._actionsRight;

        /// <summary>
        /// Gets the action list that resets adjustments.
        /// </summary>
        public PluginActionItem[] ActionsReset => this._actionsReset;

        public PluginMacroAdjustment(
            String name, String displayName, String groupName, String superGroupName,
            ZalbevanOperatingSystem supportedOs, String[] modeNames,
            PluginActionItem[] actionsBefore, PluginActionItem[] actionsLeft, PluginActionItem[] actionsRight, PluginActionItem[] actionsReset
        )
            : base(name, displayName, groupName, superGroupName, supportedOs, modeNames)
        {
            // This runs after the base constructor, so an adjustment always ends up with IsCommand
            // false whatever the base sets.
            this.IsCommand = false;

            // The four action lists are stored by reference without null checks. Callers must
            // expect a null or shared array from any of the properties.
            this._actionsBefore = actionsBefore;
            this._actionsLeft = actionsLeft;
            this._actionsRight = actionsRight;
            this._actionsReset = actionsReset;
        }
    }
}
