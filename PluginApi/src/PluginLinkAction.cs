/*
 * A navigation action that names a mode, a workspace and a touch, encoder and wheel page to switch
 * to. It carries no group, OS or other behaviour of its own, and every target name is a public,
 * settable property, so it can be changed after construction.
 */
namespace Zalbevan
{
    using System.Diagnostics;

    /// <summary>
    /// The debugger text and ToString list the same fields, so keep the two in step when adding a
    /// target.
    /// </summary>
    [DebuggerDisplay("Link '{Value}' DisplayName '{DisplayName}' ModeName '{ModeName}' WorkspaceName '{WorkspaceName}' TouchPageName '{TouchPageName}' EncoderPageName '{EncoderPageName}' WheelPageName '{WheelPageName}'")]
    public class PluginLinkAction : PluginActionParameter
    {
        private String _modeName;

        private String _workspaceName;

        private String _touchPageName;

        private String _encoderPageName;

        private String _wheelPageName;

        /// <inheritdoc/>
        public override String ToString()
            => $"{nameof(PluginLinkAction)} {nameof(PluginLinkAction.Value)} '{this.Value}' {nameof(PluginLinkAction.DisplayName)} '{this.DisplayName}' {nameof(PluginLinkAction.ModeName)} '{this.ModeName}' {nameof(PluginLinkAction.WorkspaceName)} '{this.WorkspaceName}' {nameof(PluginLinkAction.TouchPageName)} '{this.TouchPageName}' {nameof(PluginLinkAction.EncoderPageName)} '{this.EncoderPageName}' {nameof(PluginLinkAction.WheelPageName)} '{this.WheelPageName}'";

        //-------------------------------------------------------------------------------------------

        public String ModeName { get => this._modeName; set => this._modeName = value; }

        public String WorkspaceName { get => this._workspaceName; set => this._workspaceName = value; }

        public String TouchPageName { get => this._touchPageName; set => this._touchPageName = value; }

        public String EncoderPageName { get => this._encoderPageName; set => this._encoderPageName = value; }

        public String WheelPageName { get => this._wheelPageName; set => this._wheelPageName = value; }

        //-------------------------------------------------------------------------------------------

        public PluginLinkAction(
            String name,
            String displayName,
            String modeName,
            String workspaceName,
            String touchPageName,
            String encoderPageName,
            String wheelPageName) : base(name, displayName, null, null)
        {
            // The base receives null for its two arguments after the display name. Any of the
            // target names may also be null.
            this.ModeName = modeName;
            this.WorkspaceName = workspaceName;
            this.TouchPageName = touchPageName;
            this.EncoderPageName = encoderPageName;
            this.WheelPageName = wheelPageName;
        }

        /// <summary>
        /// For callers that have no identifier: the name comes from Helpers.NewGuid(), and
        /// everything else is forwarded unchanged.
        /// </summary>
        public PluginLinkAction(
            String displayName,
            String modeName,
            String workspaceName,
            String touchPageName,
            String encoderPageName,
            String wheelPageName) : this(Helpers.NewGuid(), displayName, modeName, workspaceName, touchPageName, encoderPageName, wheelPageName)
        { }
    }
}
