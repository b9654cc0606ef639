namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// The metadata and identity of one plugin action (a command or an adjustment), with the naming
    /// rules that derive its "reset" companion command. Dynamic actions pass no name; they are
    /// named after their type.
    /// </summary>
    [DebuggerDisplay("Name '{Name}' DisplayName '{DisplayName}' IsCommand '{IsCommand}'")]
    public class PluginAction : PluginActionBase<PluginAction>
    {
        /// <summary>
        /// Timeout in milliseconds for calls into plugin code (loading, running, drawing).
        /// </summary>
        public const Int32 DefaultTimeout = 5000;

        /// <summary>
        /// Prefix that turns an action name into the name of its reset command, for example
        /// "Volume" into "Reset#Volume".
        /// </summary>
        public static String ResetActionPrefix { get; } = "Reset#";

        /// <summary>
        /// True when the action takes a parameter; set by the constructor.
        /// </summary>
        public Boolean HasParameter { get; }

        /// <summary>
        /// The keyboard shortcut bound to the action, or null.
        /// </summary>
        public KeyboardShortcut KeyboardShortcut { get; }

        /// <summary>
        /// True for actions whose parameter is picked from a profile tree; see MakeProfileAction.
        /// </summary>
        public Boolean IsProfileAction { get; private set; }

        /// <summary>
        /// Describes the parameter of a profile action; null for other actions.
        /// </summary>
        public String ProfileActionParameterDescription { get; private set; }

        /// <summary>
        /// True for actions shown as a widget; see SetWidget.
        /// </summary>
        public Boolean IsWidget { get; private set; }

        /// <summary>
        /// A null or empty name is replaced by the full name of the runtime type, so every dynamic action
        /// (which passes null) gets a unique name under which the plugin's action table keeps it.
        /// A null super group keeps the empty default of the base.
        /// </summary>
        public PluginAction(
            Boolean isCommand,
            String name,
            String displayName,
            String description,
            String groupName,
            Boolean hasParameter,
            Boolean hasReset,
            KeyboardShortcut keyboardShortcut = null,
            String superGroupName = null,
            DeviceType supportedDevices = DeviceType.All)
            : base(isCommand, name, displayName, description, groupName, superGroupName ?? "")
        {
            if (String.IsNullOrEmpty(this.Name))
            {
                this.Name = this.GetType().FullName;
            }

            this.HasParameter = hasParameter;
            this.KeyboardShortcut = keyboardShortcut;
            this.SetHasReset(hasReset);
            this.SetSupportedDevices(supportedDevices);
        }

        public override String ToString()
            => $"Name '{this.Name}' DisplayName '{this.DisplayName}' IsCommand '{this.IsCommand}'";

        // Reset naming

        /// <summary>
        /// True when the name carries the reset prefix (ignoring case) followed by the name of the
        /// action it resets.
        /// </summary>
        public static Boolean IsResetAction(String actionName)
            => actionName != null && actionName.Length > ResetActionPrefix.Length && actionName.StartsWithNoCase(ResetActionPrefix);

        /// <summary>
        /// The reset command name of an action. A name that is already a reset name, and a null or
        /// empty name, are returned unchanged.
        /// </summary>
        public static String GetResetActionName(String actionName)
            => String.IsNullOrEmpty(actionName) || IsResetAction(actionName) ? actionName : ResetActionPrefix + actionName;

        /// <summary>
        /// Turns a reset name into the name of the action it resets and returns true; any other
        /// name is left as it is and false is returned.
        /// </summary>
        public static Boolean TryRemoveResetPrefix(ref String actionName)
        {
            if (!IsResetAction(actionName))
            {
                return false;
            }

            actionName = actionName.Substring(ResetActionPrefix.Length);
            return true;
        }

        public Boolean IsResetAction() => PluginAction.IsResetAction(this.Name);

        public String GetResetActionName() => PluginAction.GetResetActionName(this.Name);

        /// <summary>
        /// The reset label set for this action, otherwise one made from its display name.
        /// </summary>
        public String GetResetDisplayName() => this.ResetDisplayName ?? this.GetResetDisplayName(this.DisplayName);

        /// <summary>
        /// The reset label for the given display name ("Volume" gives "Reset: Volume"); null for a
        /// null or empty display name.
        /// </summary>
        public String GetResetDisplayName(String displayName)
            => String.IsNullOrEmpty(displayName) ? null : CommonStrings.MakeResetDisplayName(displayName);

        /// <summary>
        /// The display name to show for a parameter of this action: a reset action shows it as a
        /// reset label, every other action shows it unchanged.
        /// </summary>
        public String GetFixedDisplayName(String displayName)
            => this.IsResetAction() ? this.GetResetDisplayName(displayName) ?? displayName : displayName;

        /// <summary>
        /// The reset companion of this adjustment: a command under <paramref name="name"/> in the
        /// reset group (or the adjustment's group), with the adjustment's description, parameter
        /// flag, devices, operating systems, modes and visibility.
        /// </summary>
        public PluginAction CreateResetAction(String name, String displayName)
            => new PluginAction(true, name, displayName, this.Description, this.ResetGroupName ?? this.GroupName, this.HasParameter, false, null, this.SuperGroupName, this.SupportedDevices)
                .SetSupportedOs(this.SupportedOs)
                .SetSupportedModes(this.SupportedModes)
                .SetLocalize(this.Localize)
                .SetHidden(this.IsHidden);

        // Fluent setters

        /// <summary>
        /// Marks the action as a profile action, whose parameter is described by
        /// parameterDescription.
        /// </summary>
        public PluginAction MakeProfileAction(String parameterDescription)
        {
            this.IsProfileAction = true;
            this.ProfileActionParameterDescription = parameterDescription;
            return this;
        }

        public PluginAction SetWidget(Boolean isWidget)
        {
            this.IsWidget = isWidget;
            return this;
        }
    }
}
