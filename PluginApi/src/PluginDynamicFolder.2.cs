namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    ///     Represents dynamic folder.
    /// </summary>
    [DebuggerDisplay("DynamicFolder '{Name}' '{DisplayName}' '{GroupName}'")]
    public abstract class PluginDynamicFolder
    {
        /// <summary>
        /// These prefixes are joined with the full runtime type name in the constructor. A folder
        /// of type Ns.MyFolder gets Name "DynamicFolder#Ns.MyFolder", CommandName
        /// "DynamicFolderCommand#Ns.MyFolder" and AdjustmentName
        /// "DynamicFolderAdjustment#Ns.MyFolder". Two instances of one type share all three names.
        /// </summary>
        public const String DynamicFolderNamePrefix = "DynamicFolder#";
        public const String DynamicFolderCommandNamePrefix = "DynamicFolderCommand#";
        public const String DynamicFolderAdjustmentNamePrefix = "DynamicFolderAdjustment#";
        /// <summary>
        /// These are built once in the static constructor and shared by every folder.
        /// </summary>
        private static readonly String navigateUpActionName;
        private static readonly String navigateLeftActionName;
        private static readonly String navigateRightActionName;

        /// <summary>
        /// This is set only by Init and is null before it. The helpers that read Plugin.Name throw
        /// NullReferenceException until then, and Log returns null.
        /// </summary>
        private Plugin plugin;
        private String name;
        private String commandName;
        private String adjustmentName;
        private String displayName = "";
        private String description = "";
        private String groupName = "";
        /// <summary>
        /// These defaults apply to every folder: Windows only, and the device types with a display.
        /// Subclasses change them through the protected setters.
        /// </summary>
        private ZalbevanOperatingSystem supportedOs = ZalbevanOperatingSystem.Windows;
        private PluginDynamicFolderNavigation navigation = PluginDynamicFolderNavigation.None;
        private DeviceType supportedDevices = DeviceHelpers.GetDevicesWithDisplay();
        private DeviceType unsupportedDevices;
        /// <summary>
        /// This stays null until SetSupportedModes is called, so SupportedModes returns null by
        /// default.
        /// </summary>
        private String[] supportedModes;

        /// <summary>
        /// The host callbacks are null before Init. Only the action-names notifications use "?.",
        /// so they are silent no-ops then, and the whole call is skipped, including Plugin.Name.
        /// The other notifications throw before Init.
        /// </summary>
        private Action<String, String, DeviceControlType> actionNamesChangedAction;
        private Action<String, String, String> updateCommandImageAction;
        private Action<String, String, String> adjustmentValueChangedAction;
        private Action<String, String, Int32> executeGenericActionAction;
        protected PluginLogFile Log => this.Plugin?.Log;

        /// <summary>
        ///     Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override String ToString()
            => $"DynamicFolder '{this.Name}' '{this.DisplayName}' '{this.GroupName}'";

        /// <summary>
        ///     Gets the plugin associated with this dynamic folder.
        /// </summary>
        public Plugin Plugin
        {
            get => this.plugin;
            private set => this.plugin = value;
        }

        /// <summary>
        ///     Gets the name of this dynamic folder.
        /// </summary>
        public String Name
        {
            get => this.name;
            protected set => this.name = value;
        }

        /// <summary>
        /// This is the second part of every command action string built by CreateCommandName, and
        /// it is passed to the command image callback.
        /// </summary>
        public String CommandName
        {
            get => this.commandName;
            protected set => this.commandName = value;
        }

        /// <summary>
        /// This is the second part of every adjustment action string, and it is passed to the
        /// adjustment image and value callbacks.
        /// </summary>
        public String AdjustmentName
        {
            get => this.adjustmentName;
            protected set => this.adjustmentName = value;
        }

        /// <summary>
        ///     Gets the display name of this dynamic folder.
        /// </summary>
        public String DisplayName
        {
            get => this.displayName;
            protected set => this.displayName = value;
        }

        /// <summary>
        ///     Gets the description of this dynamic folder.
        /// </summary>
        public String Description
        {
            get => this.description;
            protected set => this.description = value;
        }

        /// <summary>
        ///     Gets the name of group for this dynamic folder.
        /// </summary>
        public String GroupName
        {
            get => this.groupName;
            protected set => this.groupName = value;
        }

        /// <summary>
        ///     Gets the operating system(s) this dynamic folder supports.
        /// </summary>
        public ZalbevanOperatingSystem SupportedOs
        {
            get => this.supportedOs;
            protected set => this.supportedOs = value;
        }

        /// <summary>
        ///     Gets the navigation type for this dynamic folder.
        /// </summary>
        [Obsolete("Please override GetNavigationArea method instead")]
        public PluginDynamicFolderNavigation Navigation
        {
            get => this.navigation;
            protected set => this.navigation = value;
        }

        public static String NavigateUpActionName => navigateUpActionName;

        public static String NavigateLeftActionName => navigateLeftActionName;

        public static String NavigateRightActionName => navigateRightActionName;

        /// <summary>
        /// The default is taken per instance from DeviceHelpers.GetDevicesWithDisplay at
        /// construction.
        /// </summary>
        public DeviceType SupportedDevices
        {
            get => this.supportedDevices;
            protected set => this.supportedDevices = value;
        }

        /// <summary>
        /// This defaults to the zero value of DeviceType until a subclass sets it.
        /// </summary>
        public DeviceType UnsupportedDevices
        {
            get => this.unsupportedDevices;
            protected set => this.unsupportedDevices = value;
        }

        /// <summary>
        /// Each name is Plugin.CommandNamePrefix plus a fixed suffix, with a null parameter. Close
        /// relies on the navigate-up name.
        /// </summary>
        static PluginDynamicFolder()
        {
            navigateUpActionName = ActionString.ToString(Plugin.CommandNamePrefix + "navigateup.navigateup", null);
            navigateLeftActionName = ActionString.ToString(Plugin.CommandNamePrefix + "navigateleft.navigateleft", null);
            navigateRightActionName = ActionString.ToString(Plugin.CommandNamePrefix + "navigateright.navigateright", null);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PluginDynamicFolder" /> class.
        /// </summary>
        public PluginDynamicFolder()
        {
            // FullName is taken from the runtime type, so each subclass gets distinct names.
            // Because this runs before the derived constructor body, a subclass can still
            // overwrite the names there.
            var t = this.GetType().FullName;
            this.Name = DynamicFolderNamePrefix + t;
            this.CommandName = DynamicFolderCommandNamePrefix + t;
            this.AdjustmentName = DynamicFolderAdjustmentNamePrefix + t;
        }

        /// <summary>
        ///     Span plugin dynamic folder.
        /// </summary>
        /// <returns>True if folder is loaded, false otherwise.</returns>
        public virtual Boolean Load() => true;

        /// <summary>
        ///     Stop plugin dynamic folder.
        /// </summary>
        /// <returns>True if folder is unloaded, false otherwise.</returns>
        public virtual Boolean Unload() => true;

        /// <summary>
        ///     Called when this dynamic folder is started.
        /// </summary>
        /// <returns>True if folder is activated, false otherwise.</returns>
        public virtual Boolean Activate() => true;

        /// <summary>
        ///     Called when this dynamic folder is stopped.
        /// </summary>
        /// <returns>True if folder is deactivated, false otherwise.</returns>
        public virtual Boolean Deactivate() => true;

        /// <summary>
        /// This returns the array copied at set time, or null when the modes were never set or were
        /// set to null.
        /// </summary>
        public IEnumerable<String> SupportedModes => this.supportedModes;

        /// <summary>
        /// ToArray takes a snapshot, so later changes to the source sequence are not seen. Passing
        /// null clears the modes.
        /// </summary>
        protected void SetSupportedModes(IEnumerable<String> supportedModes) =>
            this.supportedModes = supportedModes?.ToArray();

        /// <summary>
        ///     Gets the button display name based on the <see cref="PluginImageSize" />.
        /// </summary>
        /// <param name="imageSize">Title image size the host needed.</param>
        /// <returns>The button display name based the <see cref="PluginImageSize" />.</returns>
        public virtual String GetButtonDisplayName(PluginImageSize imageSize) => this.DisplayName;

        /// <summary>
        ///     Get the associated <see cref="LibraryImage"/> of the button
        /// </summary>
        /// <returns>The button image.</returns>
        public virtual LibraryImage GetButtonLibraryImage() => null;

        /// <summary>
        ///     Gets the button's image based on the <see cref="PluginImageSize" />.
        /// </summary>
        /// <param name="imageSize">Image size the host needed.</param>
        /// <returns>The button image based the <see cref="PluginImageSize" />.</returns>
        public virtual BitmapImage GetButtonImage(PluginImageSize imageSize) => null;

        /// <summary>
        ///     Gets dynamic folder navigation area
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public virtual PluginDynamicFolderNavigation GetNavigationArea(DeviceType deviceType) =>
            this.navigation;

        /// <summary>
        ///     Gets the button's action names.
        /// </summary>
        /// <returns>The button's action names.</returns>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetButtonPressActionNames() => null;

        /// <summary>
        /// The base returns null and never falls back to the obsolete parameterless overload.
        /// Overriding only that overload has no effect through this one.
        /// </summary>
        public virtual IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType) => null;

        /// <summary>
        ///     Gets the encoder's rotate(right and left) action names.
        /// </summary>
        /// <returns>The encoder's action names.</returns>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetEncoderRotateActionNames() => null;

        /// <summary>
        /// The base returns null and never calls the obsolete parameterless overload.
        /// </summary>
        public virtual IEnumerable<String> GetEncoderRotateActionNames(DeviceType deviceType) => null;

        /// <summary>
        ///     Gets the encoder's click aciton names.
        /// </summary>
        /// <returns>The encoder's action names.</returns>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetEncoderPressActionNames() => null;

        /// <summary>
        /// The base returns null and never calls the obsolete parameterless overload.
        /// </summary>
        public virtual IEnumerable<String> GetEncoderPressActionNames(DeviceType deviceType) => null;

        /// <summary>
        ///     Gets the encoder's tool action names.
        /// </summary>
        /// <returns>The encoder's action names.</returns>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetWheelToolNames() => null;

        /// <summary>
        /// The base returns null and never calls the obsolete parameterless overload.
        /// </summary>
        public virtual IEnumerable<String> GetWheelToolNames(DeviceType deviceType) => null;

        /// <summary>
        ///     Gets the command's display name based on the <see cref="actionParameter" /> and <see cref="PluginImageSize" />.
        /// </summary>
        /// <param name="actionParameter">Command's action parameter.</param>
        /// <param name="imageSize">Image size the host needed.</param>
        /// <returns>The command's display name based on the <see cref="actionParameter" /> and <see cref="PluginImageSize" />.</returns>
        public virtual String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => actionParameter;

        /// <summary>
        /// Get the associated <see cref="LibraryImage" />.
        /// </summary>
        /// <param name="actionParameter">Command's action parameter.</param>
        /// <returns>The command's image.</returns>
        public virtual LibraryImage GetCommandLibraryImage(String actionParameter) => null;

        /// <summary>
        ///     Gets the command's image based on the <see cref="actionParameter" /> and <see cref="PluginImageSize" />.
        /// </summary>
        /// <param name="actionParameter">Command's action parameter.</param>
        /// <param name="imageSize">Image size the host needed.</param>
        /// <returns>The command's image based on the <see cref="actionParameter" /> and <see cref="PluginImageSize" />.</returns>
        public virtual BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize) => null;

        /// <summary>
        ///     Gets the adjustment's display name based on the <see cref="actionParameter" /> and <see cref="PluginImageSize" />.
        /// </summary>
        /// <param name="actionParameter">Adjustment's action parameter.</param>
        /// <param name="imageSize">Image size the host needed.</param>
        /// <returns>The adjustment's display name based on the <see cref="actionParameter" /> and <see cref="PluginImageSize" />.</returns>
        public virtual String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize) => actionParameter;

        /// <summary>
        /// Get the associated <see cref="LibraryImage"/> of the adjustment.
        /// </summary>
        /// <param name="actionParameter">Adjustment's action parameter.</param>
        /// <returns>The adjustment's image.</returns>
        public virtual LibraryImage GetAdjustmentLibraryImage(String actionParameter) => null;

        /// <summary>
        ///     Gets the adjustment's image based on the <see cref="actionParameter" /> and <see cref="PluginImageSize" />.
        /// </summary>
        /// <param name="actionParameter">Adjustment's action parameter.</param>
        /// <param name="imageSize">Image size the host needed.</param>
        /// <returns>The adjustment's image based on the <see cref="actionParameter" /> and <see cref="PluginImageSize" />.</returns>
        public virtual BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize) => null;

        /// <summary>
        ///     Gets the adjustment's display value.
        ///     This value may not change on host until <see cref="AdjustmentValueChanged" /> is called.
        ///     Return null will make the display value empty.
        /// </summary>
        /// <param name="actionParameter">Adjustment's action parameter.</param>
        /// <returns>The display value of adjustment.</returns>
        public virtual String GetAdjustmentValue(String actionParameter) => null;

        /// <summary>
        ///     Gets the adjustment's value data.
        ///     This value may not change on host until <see cref="AdjustmentValueChanged" /> is called.
        ///     Return null will make the display value empty.
        /// </summary>
        /// <param name="actionParameter">Adjustment's action parameter.</param>
        /// <returns>The value of adjustment.</returns>
        public virtual PluginAdjustmentValue GetAdjustmentValueData(String actionParameter) => null;

        /// <summary>
        ///     Runs command with the given action parameter.
        /// </summary>
        /// <param name="actionParameter">Command's action parameter.</param>
        public virtual void RunCommand(String actionParameter)
        {
        }

        /// <summary>
        ///     Applies the adjustment value with the given action parameter.
        /// </summary>
        /// <param name="actionParameter">Adjustment's action parameter.</param>
        /// <param name="diff">
        ///     The difference value to current adjustment value. Positive value if turn right, otherwise negative
        ///     value.
        /// </param>
        public virtual void ApplyAdjustment(String actionParameter, Int32 diff)
        {
        }

        /// <summary>
        /// Handles the <paramref name="buttonEvent" /> for given <paramref name="actionParameter" />.
        /// </summary>
        /// <param name="actionParameter">Actions button parameter.</param>
        /// <param name="buttonEvent">The <see cref="DeviceButtonEvent" /> this folder execution target is.</param>
        /// <returns>true if event is handled otherwise returns false</returns>
        [Obsolete("Use ProcessButtonEvent2() method instead")]
        public virtual Boolean ProcessButtonEvent(String actionParameter, DeviceButtonEvent buttonEvent) => false;

        /// <summary>
        /// Handles the <paramref name="buttonEvent" /> for given <paramref name="actionParameter" />.
        /// </summary>
        /// <param name="actionParameter">Actions button parameter.</param>
        /// <param name="buttonEvent">The <see cref="DeviceButtonEvent2" /> this folder execution target is.</param>
        /// <returns>true if event is handled otherwise returns false</returns>
        public virtual Boolean ProcessButtonEvent2(String actionParameter, DeviceButtonEvent2 buttonEvent) => false;

        /// <summary>
        /// Handles the <paramref name="encoderEvent" /> for given <paramref name="actionParameter" />.
        /// </summary>
        /// <param name="actionParameter">Actions encoder parameter.</param>
        /// <param name="encoderEvent">The <see cref="DeviceEncoderEvent" /> this folder execution target is.</param>
        /// <returns>true if event is handled otherwise returns false</returns>
        public virtual Boolean ProcessEncoderEvent(string actionParameter, DeviceEncoderEvent encoderEvent) => false;


        /// <summary>
        /// By default touch events are reported as unhandled.
        /// </summary>
        public virtual Boolean ProcessTouchEvent(string actionParameter, DeviceTouchEvent touchEvent) => false;

        /// <summary>
        ///     Notifies the host that the folder's press/rotate actions have been changed.
        /// </summary>
        protected void ButtonActionNamesChanged()
            => this.actionNamesChangedAction?.Invoke(this.Plugin.Name, this.Name, DeviceControlType.Button);

        /// <summary>
        ///     Notifies the host that the folder's encoder actions have been changed.
        /// </summary>
        protected void EncoderActionNamesChanged()
            => this.actionNamesChangedAction?.Invoke(this.Plugin.Name, this.Name, DeviceControlType.Encoder);

        /// <summary>
        ///     Notifies the host that the command image has been changed.
        /// </summary>
        /// <param name="actionParameter">Command's action parameter.</param>
        protected void CommandImageChanged(String actionParameter)
            => this.updateCommandImageAction.Invoke(this.Plugin.Name, this.CommandName, actionParameter);

        /// <summary>
        ///     Notifies the host that the adjustment image has been changed.
        /// </summary>
        /// <param name="actionParameter">Adjustment's action parameter.</param>
        protected void AdjustmentImageChanged(String actionParameter)
            => this.updateCommandImageAction.Invoke(this.Plugin.Name, this.AdjustmentName, actionParameter);

        /// <summary>
        ///     Notifies the host that the adjustment value has been changed.
        /// </summary>
        /// <param name="actionParameter">Adjustment's action parameter.</param>
        protected void AdjustmentValueChanged(String actionParameter)
            => this.adjustmentValueChangedAction.Invoke(this.Plugin.Name, this.AdjustmentName, actionParameter);

        /// <summary>
        /// The name, parameter and diff pass to the host unchanged. This throws
        /// NullReferenceException before Init.
        /// </summary>
        protected void ExecuteGenericAction(String actionName, String actionParameter, Int32 diff) =>
            this.executeGenericActionAction.Invoke(actionName, actionParameter, diff);

        /// <summary>
        /// The folder closes by requesting the shared navigate-up action, with no parameter and a
        /// zero diff.
        /// </summary>
        protected void Close() => this.ExecuteGenericAction(navigateUpActionName, null, 0);

        /// <summary>
        /// Creates the action name based on <see cref="actionParameter"/>.
        /// </summary>
        /// <param name="actionParameter">Command's action parameter.</param>
        /// <returns>The action name based on <see cref="actionParameter"/>.</returns>
        protected String CreateCommandName(String actionParameter)
            => String.IsNullOrEmpty(actionParameter) ? null : ActionString.ToString(this.Plugin.Name, this.CommandName, actionParameter);

        /// <summary>
        /// Creates the action name based on <see cref="actionParameter"/>.
        /// </summary>
        /// <param name="actionParameter">Adjustment's action parameter.</param>
        /// <returns>The action name based on <see cref="actionParameter"/>.</returns>
        protected String CreateAdjustmentName(String actionParameter)
            => String.IsNullOrEmpty(actionParameter) ? null : ActionString.ToString(this.Plugin.Name, this.AdjustmentName, actionParameter);

        /// <summary>
        /// This wires the folder to its plugin and host callbacks. Each argument must be non-null
        /// or ArgumentNullException is thrown. The plugin is checked first. If a later callback is
        /// null, Plugin and GroupName are already set when the exception is thrown.
        /// </summary>
        private void Init(Plugin plugin, Action<String, String, DeviceControlType> actionNamesChangedAction, Action<String, String, String> updateCommandImageAction, Action<String, String, String> adjustmentValueChangedAction, Action<String, String, Int32> executeGenericActionAction)
        {
            this.Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));

            // The default group has to wait until Plugin is assigned, because it reads
            // Plugin.Localization. Only an empty or null group is replaced, so a group set by the
            // subclass is kept.
            if (String.IsNullOrEmpty(this.GroupName))
            {
                this.GroupName = this.Plugin.Localization.GetString(Plugin.DefaultGroupName);
            }

            this.actionNamesChangedAction = actionNamesChangedAction ?? throw new ArgumentNullException(nameof(actionNamesChangedAction));
            this.updateCommandImageAction = updateCommandImageAction ?? throw new ArgumentNullException(nameof(updateCommandImageAction));
            this.adjustmentValueChangedAction = adjustmentValueChangedAction ?? throw new ArgumentNullException(nameof(adjustmentValueChangedAction));
            this.executeGenericActionAction = executeGenericActionAction ?? throw new ArgumentNullException(nameof(executeGenericActionAction));
        }
    }
}
