namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("Link '{Value}' DisplayName '{DisplayName}' ModeName '{ModeName}' WorkspaceName '{WorkspaceName}' TouchPageName '{TouchPageName}' EncoderPageName '{EncoderPageName}' WheelPageName '{WheelPageName}'")]
    public class PluginLinkAction : PluginActionParameter
    {
        private String _modeName;
        private String _workspaceName;
        private String _touchPageName;
        private String _encoderPageName;
        private String _wheelPageName;

        /// <summary>
        /// Uses different labels from the debugger display: ModeName appears as ModuleName and
        /// TouchPageName as PageName.
        /// </summary>
        public override String ToString() => $"Value '{this.Value}' DisplayName '{this.DisplayName}' ModuleName '{this.ModeName}' WorkspaceName '{this.WorkspaceName}' PageName '{this.TouchPageName}' EncoderPageName '{this.EncoderPageName}' WheelPageName '{this.WheelPageName}'";

        /// <summary>
        /// Gets or sets the name of the mode.
        /// </summary>
        public String ModeName
        {
            get => this._modeName;
            set => this._modeName = value;
        }

        /// <summary>
        /// Gets or sets the name of the workspace.
        /// </summary>
        public String WorkspaceName
        {
            get => this._workspaceName;
            set => this._workspaceName = value;
        }

        /// <summary>
        /// Gets or sets the name of the touch screen layout.
        /// </summary>
        public String TouchPageName
        {
            get => this._touchPageName;
            set => this._touchPageName = value;
        }

        /// <summary>
        /// Gets or sets the name of the encoder layout.
        /// </summary>
        public String EncoderPageName
        {
            get => this._encoderPageName;
            set => this._encoderPageName = value;
        }

        /// <summary>
        /// Gets or sets the name of the wheel layout.
        /// </summary>
        public String WheelPageName
        {
            get => this._wheelPageName;
            set => this._wheelPageName = value;
        }

        /// <summary>
        /// A link needs a name and the mode it switches to, plus at least one target in that mode:
        /// a workspace or a touch, encoder or wheel page.
        /// </summary>
        public Boolean IsValid()
            => !String.IsNullOrEmpty(this.Value) && !String.IsNullOrEmpty(this.ModeName) &&
               (!String.IsNullOrEmpty(this.WorkspaceName) || !String.IsNullOrEmpty(this.TouchPageName) ||
                !String.IsNullOrEmpty(this.EncoderPageName) || !String.IsNullOrEmpty(this.WheelPageName));

        /// <summary>
        /// Every link goes into the "LinkActions" group with a null super group. Any of the target
        /// names may be null; they are stored unchecked and can be changed later through the public
        /// setters.
        /// </summary>
        public PluginLinkAction(String name, String displayName, String modeName, String workspaceName, String touchPageName, String encoderPageName, String wheelPageName)
            : base(name, displayName, "LinkActions", null)
        {
            this.ModeName = modeName;
            this.WorkspaceName = workspaceName;
            this.TouchPageName = touchPageName;
            this.EncoderPageName = encoderPageName;
            this.WheelPageName = wheelPageName;
        }

        /// <summary>
        /// Takes the name from Helpers.NewGuid() instead of from the caller, so the caller supplies
        /// only the display name and the targets.
        /// </summary>
        public PluginLinkAction(String displayName, String modeName, String workspaceName, String touchPageName, String encoderPageName, String wheelPageName)
            : this(Helpers.NewGuid(), displayName, modeName, workspaceName, touchPageName, encoderPageName, wheelPageName)
        {
        }
    }
}
