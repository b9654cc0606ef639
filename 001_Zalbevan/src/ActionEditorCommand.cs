namespace Zalbevan
{
    using System;

    /// <summary>
    /// An action-editor action that runs as a command (a button) with the values the user entered
    /// in its editor. Derive from it, set Name, DisplayName, Description and GroupName and add the
    /// editor controls in the constructor, and override <see cref="RunCommand"/>.
    /// </summary>
    public abstract class ActionEditorCommand : ActionEditorAction
    {
        protected ActionEditorCommand(DeviceType supportedDevices = DeviceType.All)
            : base(true, false, supportedDevices)
        {
        }

        /// <summary>
        /// Called by name when the command runs; true when it ran, false when the parameters are
        /// not valid for it.
        /// </summary>
        protected virtual Boolean RunCommand(ActionEditorActionParameters actionParameters) => false;
    }
}
