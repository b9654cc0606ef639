namespace Zalbevan
{
    using System;

    /// <summary>
    /// The channel through which an action-editor action notifies its plugin and the host. It is
    /// also the <see cref="ActionEditorHost"/> of the action's editor.
    /// </summary>
    public interface IActionEditorInterface : ActionEditorHost
    {
        /// <summary>
        /// The image of action <paramref name="actionName"/> has changed.
        /// </summary>
        void ActionImageChanged(String actionName);

        /// <summary>
        /// The value of adjustment <paramref name="actionName"/> has changed; the host asks for it again.
        /// </summary>
        void AdjustmentValueChanged(String actionName);

        /// <summary>
        /// The value of adjustment <paramref name="actionName"/> has changed to <paramref name="adjustmentValue"/>.
        /// </summary>
        void AdjustmentValueChanged(String actionName, PluginAdjustmentValue adjustmentValue);

        /// <summary>
        /// Multistate command <paramref name="actionName"/> has moved to the state <paramref name="actionState"/> at <paramref name="actionStateIndex"/>.
        /// </summary>
        void ActionStateChanged(String actionName, Int32 actionStateIndex, PluginMultistateDynamicCommandState actionState);
    }
}
