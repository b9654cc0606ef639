/*
 * Base class that a plugin subclasses to present a folder of its own commands and adjustments on a
 * device, together with the navigation around it. The constructor derives three unique action
 * names from the runtime type. A private Init later binds the owning plugin and four host
 * callbacks, and every notification helper relies on them. The virtual members are queries and
 * event handlers with neutral defaults such as null, false or the raw parameter, for subclasses to
 * override. The protected helpers push changes back to the host through the stored callbacks.
 */
namespace Zalbevan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Represents a dynamic folder,
    /// groups together a navigation button and a list of commands and adjustments.
    /// </summary>
    [DebuggerDisplay("DynamicFolder '{" + nameof(Name) + "}' '{" + nameof(DisplayName) + "}' '{" + nameof(GroupName) + "}'")]
    public abstract class PluginDynamicFolder
    {
        /// <summary>
        /// Name prefix for all dynamic folder actions.
        /// </summary>
        public const String DynamicFolderNamePrefix = "DynamicFolder#";

        /// <summary>
        /// Name prefix for all dynamic folder command actions.
        /// </summary>
        public const String DynamicFolderCommandNamePrefix = "DynamicFolderCommand#";

        /// <summary>
        /// Name prefix for all dynamic folder adjustment actions.
        /// </summary>
        public const String DynamicFolderAdjustmentNamePrefix = "DynamicFolderAdjustment#";

        /// <summary>
        /// Gets the name of the generic dynamic folder action that navigates up.
        /// </summary>
        public static String NavigateUpActionName { get; } = ActionString.ToString(DynamicFolder.NavigateUp, null);

        /// <summary>
        /// Gets the name of the generic dynamic folder action that navigates left.
        /// </summary>
        public static String NavigateLeftActionName { get; } = ActionString.ToString("dynamicfolder.navigate.left", null);

        /// <summary>
        /// Gets the name of the generic dynamic folder action that navigates right.
        /// </summary>
        public static String NavigateRightActionName { get; } = ActionString.ToString("dynamicfolder.navigate.right", null);

        /// <summary>
        /// Set only by Init and null until then, which also makes Log return null.
        /// </summary>
        private Plugin                       pluginField;
        private String                       nameField;
        private String                       commandNameField;
        private String                       adjustmentNameField;
        /// <summary>
        /// Display name, description and group start as empty strings; Init replaces an empty group
        /// with a localized default.
        /// </summary>
        private String                       displayNameField = "";
        private String                       descriptionField = "";
        private String                       groupNameField = "";
        /// <summary>
        /// Defaults to all operating systems.
        /// </summary>
        private ZalbevanOperatingSystem     osField = ZalbevanOperatingSystem.All;
        /// <summary>
        /// Backs the obsolete Navigation property; GetNavigationArea returns it by default.
        /// </summary>
        private PluginDynamicFolderNavigation navigationField = PluginDynamicFolderNavigation.None;
        /// <summary>
        /// Computed separately for each instance when the object is constructed.
        /// </summary>
        private DeviceType                   supportedDevicesField = DeviceHelpers.GetDevicesWithDisplay();
        /// <summary>
        /// Left at the enum's default value unless a subclass sets it.
        /// </summary>
        private DeviceType                   unsupportedDevicesField;

        /// <summary>
        /// Null until SetSupportedModes is called; it then holds a private array copy, not the
        /// caller's sequence.
        /// </summary>
        private String[]                 supportedModes;
        /// <summary>
        /// The four host callbacks are assigned together by Init, which rejects null for each of
        /// them.
        /// </summary>
        private Action<String, String, DeviceControlType> buttonActionNamesChangedAction;
        private Action<String, String, String>            commandImageChangedAction;
        private Action<String, String, String>            adjustmentValueChangedAction;
        private Action<String, String, Int32>             executeGenericActionAction;

        /// <summary>
        /// Produces the same text as the DebuggerDisplay attribute on the class.
        /// </summary>
        public override String ToString()
        {
            return $"DynamicFolder '{this.Name}' '{this.DisplayName}' '{this.GroupName}'";
        }

        /// <summary>
        /// Gets the parent <see cref="Plugin"/> instance.
        /// </summary>
        public Plugin Plugin
        {
            get => this.pluginField;
            // Private setter, so only Init can assign the plugin.
            private set => this.pluginField = value;
        }

        /// <summary>
        /// Gets the unique action name of the <see cref="PluginDynamicFolder"/>.
        /// The name should start with <see cref="PluginDynamicFolder.DynamicFolderNamePrefix"/>.
        /// If the name starts with another prefix; the action's name will show up under that group in the editor.
        /// </summary>
        public String Name
        {
            get => this.nameField;
            // A subclass constructor runs after this base constructor, so assigning Name,
            // CommandName or AdjustmentName there replaces the type-derived default.
            protected set => this.nameField = value;
        }

        /// <summary>
        /// Gets the unique command action name of the <see cref="PluginDynamicFolder"/>.
        /// </summary>
        public String CommandName
        {
            get => this.commandNameField;
            protected set => this.commandNameField = value;
        }

        /// <summary>
        /// Gets the unique adjustment action name of the <see cref="PluginDynamicFolder"/>.
        /// </summary>
        public String AdjustmentName
        {
            get => this.adjustmentNameField;
            protected set => this.adjustmentNameField = value;
        }

        /// <summary>
        /// Gets the display name of the <see cref="PluginDynamicFolder"/>,
        /// visible to the user in Zalbevan options UI.
        /// </summary>
        public String DisplayName
        {
            get => this.displayNameField;
            protected set => this.displayNameField = value;
        }

        /// <summary>
        /// Gets the plugin's description; displayed in the Zalbevan UI when the user is adding actions.
        /// </summary>
        public String Description
        {
            get => this.descriptionField;
            protected set => this.descriptionField = value;
        }

        /// <summary>
        /// Gets a value indicating the <see cref="PluginDynamicFolder"/> group in the Zalbevan.
        /// </summary>
        public String GroupName
        {
            get => this.groupNameField;
            protected set => this.groupNameField = value;
        }

        /// <summary>
        /// Gets supported operating systems for specific <see cref="PluginDynamicFolder"/>. By default is set to all OSes.
        /// </summary>
        public ZalbevanOperatingSystem SupportedOs
        {
            get => this.osField;
            protected set => this.osField = value;
        }

        /// <summary>
        /// Gets or sets a value indicating the <see cref="PluginDynamicFolder"/> folder navigation.
        /// </summary>
        [Obsolete("Please override GetNavigationArea method instead")]
        public PluginDynamicFolderNavigation Navigation
        {
            get => this.navigationField;
            // Still writable by subclasses; the value is GetNavigationArea's default result.
            protected set => this.navigationField = value;
        }

        /// <summary>
        /// Gets the localized supported modes (e.g. Photoshop paint brushes)
        /// <para> To be added in each plugin's metadata JSON dynamicFolders section as shown in the below snippet: </para>
        /// <para>
        /// {
        ///   "name": "MyDynamicFolder",
        ///   "displayName": "My Dynamic Folder",
        ///   "description": "My Dynamic Folder description.",
        ///   "groupName": "SupportedModesDemo",
        ///   "supportedModes":
        ///   [
        ///     "dynamicfolder.supportedmodes.demoplugin.folder.supportedmodes.mode1#Mode1 display name",
        ///     "dynamicfolder.supportedmodes.demoplugin.folder.supportedmodes.mode2#Mode2 display name",
        ///     "dynamicfolder.supportedmodes.demoplugin.folder.supportedmodes.mode3#Mode3 display name"
        ///   ]
        /// }
        /// </para>
        /// <para> If localization used, the list should not be null or empty when the this method is called </para>
        /// </summary>
        public IEnumerable<String> SupportedModes => this.supportedModes;

        /// <summary>
        /// Gets supported devices for specific <see cref="PluginDynamicFolder"/>. By default is set to all devices that have displays
        /// </summary>
        public DeviceType SupportedDevices
        {
            get => this.supportedDevicesField;
            protected set => this.supportedDevicesField = value;
        }

        /// <summary>
        /// Gets unsupported devices for specific <see cref="PluginDynamicFolder"/>. By default nothing is set.
        /// </summary>
        public DeviceType UnsupportedDevices
        {
            get => this.unsupportedDevicesField;
            protected set => this.unsupportedDevicesField = value;
        }

        /// <summary>
        /// Gets the plugin's <see cref="PluginLogFile"/>.
        /// </summary>
        protected PluginLogFile Log => this.Plugin?.Log;

        /// <summary>
        /// Binds the folder to its plugin and host callbacks and throws ArgumentNullException for
        /// any null argument. It must run before the notification helpers and before
        /// CreateCommandName and CreateAdjustmentName, because all of them read Plugin or the
        /// stored callbacks.
        /// </summary>
        private void Init(
            Plugin plugin,
            Action<String, String, DeviceControlType> buttonActionNamesChangedAction,
            Action<String, String, String> commandImageChangedAction,
            Action<String, String, String> adjustmentValueChangedAction,
            Action<String, String, Int32> executeGenericActionAction)
        {
            // The plugin is assigned first because the group-name fallback just below reads its
            // Localization.
            this.Plugin = plugin
                ?? throw new ArgumentNullException(nameof(plugin));

            // Only a null or empty group gets the localized default; a group that a subclass set
            // earlier is kept.
            if (String.IsNullOrEmpty(this.GroupName))
            {
                this.GroupName = this.Plugin.Localization.GetString("pluginaction.dynamicfolder.defaultgroupname");
            }

            // If a callback is null, the exception comes after Plugin, and possibly GroupName,
            // have already been assigned, so a failed Init leaves the object partly bound.
            this.buttonActionNamesChangedAction = buttonActionNamesChangedAction
                ?? throw new ArgumentNullException(nameof(buttonActionNamesChangedAction));

            this.commandImageChangedAction = commandImageChangedAction
                ?? throw new ArgumentNullException(nameof(commandImageChangedAction));

            this.adjustmentValueChangedAction = adjustmentValueChangedAction
                ?? throw new ArgumentNullException(nameof(adjustmentValueChangedAction));

            this.executeGenericActionAction = executeGenericActionAction
                ?? throw new ArgumentNullException(nameof(executeGenericActionAction));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginDynamicFolder"/> class.
        /// </summary>
        public PluginDynamicFolder()
        {
            // GetType returns the most derived type even inside this base constructor, so each
            // subclass gets its own names. For example, a subclass Demo.VolumeFolder gets Name
            // DynamicFolder#Demo.VolumeFolder, CommandName DynamicFolderCommand#Demo.VolumeFolder
            // and AdjustmentName DynamicFolderAdjustment#Demo.VolumeFolder.
            var fullTypeName = this.GetType().FullName;
            this.Name = PluginDynamicFolder.DynamicFolderNamePrefix + fullTypeName;
            this.CommandName = PluginDynamicFolder.DynamicFolderCommandNamePrefix + fullTypeName;
            this.AdjustmentName = PluginDynamicFolder.DynamicFolderAdjustmentNamePrefix + fullTypeName;
        }

        /// <inheritdoc cref="Plugin.LoadAsync" />
        public virtual Boolean Load()
        {
            // The lifecycle hooks do nothing and return false by default; Unload, Activate and
            // Deactivate follow the same pattern.
            return false;
        }

        /// <inheritdoc cref="Plugin.UnloadAsync" />
        public virtual Boolean Unload()
        {
            return false;
        }

        /// <inheritdoc cref="Plugin.ActivateAsync" />
        public virtual Boolean Activate()
        {
            return false;
        }

        /// <inheritdoc cref="Plugin.DeactivateAsync" />
        public virtual Boolean Deactivate()
        {
            return false;
        }

        /// <summary>
        /// Sets the localized supported modes (e.g. Photoshop paint brushes)
        /// <para> To be added in each plugin's metadata JSON dynamicFolders section as shown in the below snippet: </para>
        /// <para>
        /// {
        ///   "name": "MyDynamicFolder",
        ///   "displayName": "My Dynamic Folder",
        ///   "description": "My Dynamic Folder description.",
        ///   "groupName": "SupportedModesDemo",
        ///   "supportedModes":
        ///   [
        ///     "dynamicfolder.supportedmodes.demoplugin.folder.supportedmodes.mode1#Mode1 display name",
        ///     "dynamicfolder.supportedmodes.demoplugin.folder.supportedmodes.mode2#Mode2 display name",
        ///     "dynamicfolder.supportedmodes.demoplugin.folder.supportedmodes.mode3#Mode3 display name"
        ///   ]
        /// }
        /// </para>
        /// <para> If localization used, the list should not be null or empty when the this method is called </para>
        /// </summary>
        protected void SetSupportedModes(IEnumerable<String> supportedModes)
        {
            // ToArray takes a snapshot, so a lazy query is evaluated once here and later changes
            // to the source do not show through. Passing null resets the modes to null.
            this.supportedModes = supportedModes != null ? supportedModes.ToArray() : null;
        }

        /// <summary>
        /// Gets the localized display name for specific image size.
        /// </summary>
        /// <param name="imageSize">One of the <see cref="PluginImageSize"/> values</param>
        /// <returns>Localized button caption</returns>
        public virtual String GetButtonDisplayName(PluginImageSize imageSize)
        {
            // Ignores imageSize and returns the same DisplayName for every size.
            return this.DisplayName;
        }

        /// <summary>
        /// Gets a <see cref="LibraryImage"/> that is displayed by host application
        /// as an image related to the button.
        /// <para>
        /// Note: If the same <see cref="LibraryImage"/> returned from multiple functions,
        /// the <see cref="LibraryImage.CacheKey"/> of each image must be identical.
        /// </para>
        /// </summary>
        /// <returns><see cref="LibraryImage"/></returns>
        public virtual LibraryImage GetButtonLibraryImage()
        {
            // Returning null here, like null from GetButtonImage, means the folder supplies no
            // image of its own.
            return null;
        }

        /// <summary>
        /// Gets the button <see cref="BitmapImage"/> to be presented to user.
        /// </summary>
        /// <param name="imageSize">One of the <see cref="PluginImageSize"/> values</param>
        /// <returns><see cref="BitmapImage"/></returns>
        public virtual BitmapImage GetButtonImage(PluginImageSize imageSize)
        {
            // No bitmap for any size by default, so together with the null library image above,
            // this class gives the folder button no image.
            return null;
        }

        /// <summary>
        /// Gets the folder navigation.
        /// <para>If this method is overridden, the <see cref="Navigation"/> property's value will be ignored.</para>
        /// <para>Use this method instead of <see cref="Navigation"/> for multi-device support.</para>
        /// </summary>
        /// <param name="deviceType">Device type</param>
        /// <returns>One of the <see cref="PluginDynamicFolderNavigation"/> values</returns>

        public virtual PluginDynamicFolderNavigation GetNavigationArea(DeviceType deviceType)
        {
            // Returns the value of the obsolete Navigation property for every device type.
            return this.navigationField;
        }

        /// <summary>
        /// Gets actions associated with button press.
        /// <para>Relevant for dynamic folders implemented by plugin</para>
        /// </summary>
        /// <returns><see cref="IEnumerable{String}"/> of tools</returns>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetButtonPressActionNames()
        {
            // The obsolete parameterless variant returns null and is not consulted by the
            // DeviceType overload below.
            return null;
        }

        /// <inheritdoc cref="GetButtonPressActionNames()"/>
        public virtual IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
        {
            // Each DeviceType overload is independent of its obsolete counterpart. Overriding only
            // the old version leaves this one returning null for every device.
            return null;
        }

        /// <summary>
        /// Gets actions associated with encoder rotation.
        /// <para>Relevant for dynamic folders implemented by plugin</para>
        /// </summary>
        /// <returns>action names</returns>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetEncoderRotateActionNames()
        {
            // Default rotate actions: none.
            return null;
        }

        /// <inheritdoc cref="GetEncoderRotateActionNames()"/>
        public virtual IEnumerable<String> GetEncoderRotateActionNames(DeviceType deviceType)
        {
            return null;
        }

        /// <summary>
        /// Gets actions associated with encoder press.
        /// <para>Relevant for dynamic folders implemented by plugin</para>
        /// </summary>
        /// <returns>action names</returns>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetEncoderPressActionNames()
        {
            // Default encoder press actions: none.
            return null;
        }

        /// <inheritdoc cref="GetEncoderPressActionNames()"/>
        public virtual IEnumerable<String> GetEncoderPressActionNames(DeviceType deviceType)
        {
            return null;
        }

        /// <summary>
        /// Gets wheel tool names, relevant for plugins implementing dynamic folders
        /// <para>Relevant for dynamic folders implemented by plugin</para>
        /// </summary>
        /// <returns>tool names</returns>
        [Obsolete("Please use overload with DeviceType parameter")]
        public virtual IEnumerable<String> GetWheelToolNames()
        {
            return null;
        }

        /// <inheritdoc cref="GetWheelToolNames()"/>
        public virtual IEnumerable<String> GetWheelToolNames(DeviceType deviceType)
        {
            // Like the other action-name queries, this returns null by default for any device
            // type.
            return null;
        }

        /// <summary>
        /// Gets the display name of command for the specified image size.
        /// </summary>
        /// <param name="actionParameter">Command ID</param>
        /// <param name="imageSize">Image size</param>
        /// <returns>Display name</returns>
        public virtual String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
        {
            // The raw parameter is the label by default, so a command with parameter mute is shown
            // as mute.
            return actionParameter;
        }

        /// <summary>
        /// Gets a <see cref="LibraryImage"/> for the specified command.
        /// <para>
        /// Note: If the same <see cref="LibraryImage"/> returned from multiple functions,
        /// the <see cref="LibraryImage.CacheKey"/> of each image must be identical.
        /// </para>
        /// </summary>
        /// <param name="actionParameter">Command ID</param>
        /// <returns>Library image</returns>
        public virtual LibraryImage GetCommandLibraryImage(String actionParameter)
        {
            // No library image for any command parameter by default.
            return null;
        }

        /// <summary>
        /// Gets the command image for the specified image size.
        /// </summary>
        /// <param name="actionParameter">Command ID</param>
        /// <param name="imageSize">Image size</param>
        /// <returns>BitmapImage</returns>
        public virtual BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // No bitmap for any command parameter or size by default.
            return null;
        }

        /// <summary>
        /// Gets the display name of the adjustment for the specified image size.
        /// </summary>
        /// <param name="actionParameter">Adjustment ID</param>
        /// <param name="imageSize">Image size</param>
        /// <returns>Display name</returns>
        public virtual String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize)
        {
            // Uses the same fallback as GetCommandDisplayName: the adjustment ID itself is the
            // label.
            return actionParameter;
        }

        /// <summary>
        /// Gets a <see cref="LibraryImage"/> for the specified adjustment.
        /// <para>
        /// Note: If the same <see cref="LibraryImage"/> returned from multiple functions,
        /// the <see cref="LibraryImage.CacheKey"/> of each image must be identical.
        /// </para>
        /// </summary>
        /// <param name="actionParameter">Adjustment ID</param>
        /// <returns>Library image</returns>
        public virtual LibraryImage GetAdjustmentLibraryImage(String actionParameter)
        {
            // No library image for any adjustment parameter by default.
            return null;
        }

        /// <summary>
        /// Gets the adjustment image for the specified image size.
        /// </summary>
        /// <param name="actionParameter">Adjustment ID</param>
        /// <param name="imageSize">Image size</param>
        /// <returns>BitmapImage</returns>
        public virtual BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize)
        {
            // No bitmap for any adjustment parameter or size by default.
            return null;
        }

        /// <summary>
        /// Gets a value of adjustment for the specified adjustment.
        /// </summary>
        /// <param name="actionParameter">Adjustment ID</param>
        /// <returns>Value of the adjustment. If provided, value is displayed under the image.</returns>
        public virtual String GetAdjustmentValue(String actionParameter)
        {
            // GetAdjustmentValue and GetAdjustmentValueData are separate hooks that are not linked
            // here, so overriding one does not fill in the other. An override can build this text
            // with PluginAdjustmentValue.GetValueString.
            return null;
        }

        /// <summary>
        /// Gets data of adjustment for the specified adjustment.
        /// </summary>
        /// <param name="actionParameter">Adjustment ID</param>
        /// <returns>Value of the adjustment. If provided, value is displayed under the image.</returns>
        public virtual PluginAdjustmentValue GetAdjustmentValueData(String actionParameter)
        {
            // Null means no structured value data. A returned object whose ValueString and Value
            // are both null yields null from GetValueString.
            return null;
        }

        /// <summary>
        /// Performs a specific <see cref="PluginCommand"/> action represented by the command parameter.
        /// </summary>
        /// <param name="actionParameter">Currently selected parameter of <see cref="PluginCommand"/> action</param>
        public virtual void RunCommand(String actionParameter)
        {
        }

        /// <summary>
        /// This method is called by the framework to apply the amount of adjustment provided with <paramref name="diff"/>.
        /// Each tick of the dial or roller represents a diff value of one associated with the plugin's <see cref="PluginAdjustment"/> action.
        /// </summary>
        /// <param name="actionParameter">Currently selected parameter of <see cref="PluginAdjustment"/> action</param>
        /// <param name="diff">Value to apply to the dial or roller associated with the plugin's <see cref="PluginAdjustment"/> action.</param>
        public virtual void ApplyAdjustment(String actionParameter, Int32 diff)
        {
        }

        /// <summary>
        /// Handles button press and hold events of a generic dynamic folder's navigation button.
        /// <para>Close the dynamic folder by calling <see href="Close"/> method.</para>
        /// <para>Navigate up in the dynamic folder tree view by calling <see href="ExecuteGenericAction"/> method,
        /// passing <see href="DynamicFolder.NavigateUp"/> as action name and 0 as actionParameter.</para>
        /// </summary>
        /// <param name="actionParameter">Action parameter (not in use, always null).</param>
        /// <param name="buttonEvent">One of the <see cref="DeviceButtonEvent"/> values</param>
        /// <returns>True if event was handled</returns>
        [Obsolete("Use ProcessButtonEvent2() method instead")]
        public virtual Boolean ProcessButtonEvent(String actionParameter, DeviceButtonEvent buttonEvent)
        {
            // Returning false reports the event as not handled; the other event handlers below
            // default to false in the same way.
            return false;
        }

        /// <summary>
        /// Newer button handler that takes DeviceButtonEvent2. It does not forward to the obsolete
        /// ProcessButtonEvent, so the two are overridden separately.
        /// </summary>
        public virtual Boolean ProcessButtonEvent2(String actionParameter, DeviceButtonEvent2 buttonEvent)
        {
            return false;
        }

        /// <summary>
        /// Handles encoder events.
        /// </summary>
        /// <param name="actionParameter">Action parameter (not in use, always null).</param>
        /// <param name="encoderEvent">One of the <see cref="DeviceEncoderEvent"/> values</param>
        /// <returns>True if event was handled</returns>
        public virtual Boolean ProcessEncoderEvent(String actionParameter, DeviceEncoderEvent encoderEvent)
        {
            // Encoder events are left unhandled by default.
            return false;
        }

        public virtual Boolean ProcessTouchEvent(String actionParameter, DeviceTouchEvent touchEvent)
        {
            // Touch events are likewise left unhandled by default.
            return false;
        }

        /// <summary>
        /// Must be called if the result of <see cref="GetButtonPressActionNames()"/> has changed.
        /// </summary>
        protected void ButtonActionNamesChanged()
        {
            // The folder Name, not CommandName, identifies the sender here. Because of ?., the
            // call does nothing before Init has stored the callback, and this.Plugin.Name is not
            // evaluated in that case either.
            this.buttonActionNamesChangedAction?.Invoke(this.Plugin.Name, this.Name, DeviceControlType.Button);
        }

        /// <summary>
        /// Must be called if the result of <see cref="GetEncoderRotateActionNames()"/> has changed.
        /// <para>Should be used by plugins that provide dynamic folders</para>
        /// </summary>
        protected void EncoderActionNamesChanged()
        {
            // Uses the same callback as ButtonActionNamesChanged; only the DeviceControlType
            // argument tells the host which control's names changed.
            this.buttonActionNamesChangedAction?.Invoke(this.Plugin.Name, this.Name, DeviceControlType.Encoder);
        }

        /// <summary>
        /// Must be called when a new image is available for the specified command.
        /// </summary>
        /// <param name="actionParameter">Command ID</param>
        protected void CommandImageChanged(String actionParameter)
        {
            // Before Init this throws NullReferenceException, unlike the ?. calls above, which
            // silently do nothing.
            this.commandImageChangedAction.Invoke(this.Plugin.Name, this.CommandName, actionParameter);
        }

        /// <summary>
        /// Must be called when a new image is available for the specified adjustment.
        /// </summary>
        /// <param name="actionParameter">Adjustment ID</param>
        protected void AdjustmentImageChanged(String actionParameter)
        {
            // Shares the image callback with CommandImageChanged; passing AdjustmentName instead
            // of CommandName is what marks the ID as an adjustment.
            this.commandImageChangedAction.Invoke(this.Plugin.Name, this.AdjustmentName, actionParameter);
        }

        /// <summary>
        /// Must be called when the value of the specified adjustment has changed.
        /// </summary>
        /// <param name="actionParameter">Adjustment ID</param>
        protected void AdjustmentValueChanged(String actionParameter)
        {
            // Only names are sent, not the new value itself; the value stays available through
            // GetAdjustmentValue and GetAdjustmentValueData.
            this.adjustmentValueChangedAction.Invoke(this.Plugin.Name, this.AdjustmentName, actionParameter);
        }

        /// <summary>
        /// Executes a generic action.
        /// </summary>
        /// <param name="actionName">Action to run</param>
        /// <param name="actionParameter">Required parameter for navigating within dynamic folders. Use null or 0 for all other generic actions.</param>
        /// <param name="diff">Always 0</param>
        protected void ExecuteGenericAction(String actionName, String actionParameter, Int32 diff)
        {
            // Unlike the notification helpers, this passes no plugin name; the callback receives
            // exactly the three arguments given.
            this.executeGenericActionAction(actionName, actionParameter, diff);
        }

        /// <summary>
        /// Closes active dynamic folder.
        /// </summary>
        protected void Close()
        {
            // Closing is sent as the generic DynamicFolder.Close action with no parameter and a
            // diff of zero.
            this.ExecuteGenericAction(DynamicFolder.Close, null, 0);
        }

        protected String CreateCommandName(String actionParameter)
        {
            // A null or empty parameter yields null instead of an action string.
            if (!String.IsNullOrEmpty(actionParameter))
            {
                // Combines the plugin name, CommandName and the parameter, so Init must already
                // have set Plugin.
                return ActionString.ToString(this.Plugin.Name, this.CommandName, actionParameter);
            }
            return null;
        }

        protected String CreateAdjustmentName(String actionParameter)
        {
            if (!String.IsNullOrEmpty(actionParameter))
            {
                // Works like CreateCommandName but under AdjustmentName, so a command and an
                // adjustment with the same ID get different action strings.
                return ActionString.ToString(this.Plugin.Name, this.AdjustmentName, actionParameter);
            }
            return null;
        }
    }
}
