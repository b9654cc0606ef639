namespace Zalbevan
{
    using System;

    /// <summary>
    /// An action-editor action that runs as a command (a button) with the values the user entered
    /// in its editor. Derive from it, add the editor controls in the constructor (with
    /// ActionEditor.AddControlEx), and override <see cref="RunCommand"/>.
    /// </summary>
    public abstract class ActionEditorCommand : ActionEditorAction
    {
        /// <summary>
        /// A command named after its type; set DisplayName, Description and GroupName in the
        /// constructor.
        /// </summary>
        protected ActionEditorCommand(DeviceType supportedDevices = DeviceType.All)
            : base(true, null, null, null, null, false, supportedDevices)
        {
        }

        /// <summary>
        /// A command named after its type.
        /// </summary>
        protected ActionEditorCommand(String displayName, String description, String groupName, DeviceType supportedDevices = DeviceType.All)
            : base(true, null, displayName, description, groupName, false, supportedDevices)
        {
        }

        /// <summary>
        /// Called by name when the command runs; true when it ran, false when the parameters are
        /// not valid for it.
        /// </summary>
        protected virtual Boolean RunCommand(ActionEditorActionParameters actionParameters) => false;
    }
}
