/*
 * Base class for actions whose parameters, names, images and event handling come from a subclass
 * overriding virtual hooks. The host attaches the plugin, native API and Bridge through Init, then
 * calls Load. After that, the public Try* methods call the protected hooks through TryCallSafe,
 * which logs and returns false when a hook is null or the execution helper reports failure within
 * DefaultTimeout. Parameters live in a dictionary keyed by name, filled by AddParameter calls or,
 * during Load, rebuilt from an overridden GetParameters. Change helpers report back to the host
 * through the Bridge and do nothing while no Bridge is set.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using static System.String;

    /// <summary>
    /// Represents plugin dynamic action.
    /// </summary>
    public abstract class PluginDynamicAction : PluginAction
    {
        private bool _isEnabled;
        private Plugin _plugin;
        private INativeApi _nativeApi;
        /// <summary>
        /// Parameters keyed by name; AddParameter overwrites an entry with the same name, and
        /// UpdateParameters rebuilds the whole set during Load when GetParameters is overridden.
        /// </summary>
        private readonly DictionaryNoCase<PluginActionParameter> _parametersDictionary = new DictionaryNoCase<PluginActionParameter>();
        /// <summary>
        /// Init does not check this for null; every notification helper uses ?. so notifications
        /// are dropped while it is null.
        /// </summary>
        private Bridge _bridge;
        private bool _isInitialized;

        /// <summary>
        /// Gets a value indicating whether this <see cref="PluginDynamicAction"/> is initialized.
        /// </summary>
        protected bool IsInitialized
        {
            get => this._isInitialized;
            private set => this._isInitialized = value;
        }

        /// <summary>
        /// Gets a parent <see cref="Plugin"/> instance.
        /// </summary>
        protected Plugin Plugin
        {
            get => this._plugin;
            private set => this._plugin = value;
        }

        /// <summary>
        /// Gets a <see cref="INativeApi"/> instance provided by the application.
        /// </summary>
        protected INativeApi NativeApi
        {
            get => this._nativeApi;
            private set => this._nativeApi = value;
        }

        /// <summary>
        /// Gets the <see cref="PluginLogFile"/> instance provided by the application.
        /// </summary>
        protected PluginLogFile Log => this.Plugin?.Log;

        /// <summary>
        /// Gets or sets a value indicating whether the action button is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get => this._isEnabled;
            // Every assignment, even of the same value, sends an image-change notification for the
            // action with a null parameter.
            protected set
            {
                this._isEnabled = value;
                this.ActionImageChanged();
            }
        }

        /// <summary>
        /// Base class for dynamic actions.
        /// </summary>
        /// <param name="isCommand">Use <see langword="false" /> if the action is an adjustment.</param>
        /// <param name="hasReset">Whether the action supports reset.</param>
        /// <param name="supportedDevices">The devices that the action supports.</param>
        protected PluginDynamicAction(bool isCommand, bool hasReset, DeviceType supportedDevices)
            : base(isCommand, null, null, null, null, false, hasReset, null, null, supportedDevices) { }

        /// <summary>
        /// Base class for dynamic actions.
        /// </summary>
        /// <param name="isCommand">Use <see langword="false" /> if the action is an adjustment.</param>
        /// <param name="hasReset">Whether the action supports reset.</param>
        /// <param name="displayName">The name of the action to be displayed in the UI.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="groupName">The group that contains this plugin action.</param>
        /// <param name="supportedDevices">The devices that the action supports.</param>
        protected PluginDynamicAction(
            bool isCommand,
            bool hasReset,
            string displayName,
            string description,
            string groupName,
            DeviceType supportedDevices
        )
            : base(isCommand, null, displayName, description, groupName, true, hasReset, null, null, supportedDevices) { }

        /// <summary>
        /// plugin and nativeApi throw on null while bridge may be null; IsInitialized becomes true
        /// only after all three are stored.
        /// </summary>
        internal void Init(Plugin plugin, INativeApi nativeApi, Bridge bridge)
        {
            this.Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));
            this.NativeApi = nativeApi ?? throw new ArgumentNullException(nameof(nativeApi));
            this._bridge = bridge;
            this.IsInitialized = true;
        }

        public bool Load()
        {
            // OnLoad runs through the Func<bool> overload of TryCallSafe; if the call fails or
            // OnLoad returns false, nothing below runs and Load returns false.
            var ret = this.TryCallSafe(this.OnLoad, nameof(this.OnLoad));
            if (ret)
            {
                // Parameters are rebuilt before the reset names are filled, so the loop below sees
                // the subclass's current list.
                this.UpdateParameters();

                // The argument is ignored: every header, for the action and for each parameter,
                // comes from the action-level display name at Width90, with DisplayName used when
                // that result is null.
                string MakeHeader(string _)
                {
                    this.TryGetCommandDisplayName(null, PluginImageSize.Width90, out var commandDisplayName);
                    return commandDisplayName ?? this.DisplayName;
                }

                // Only unset reset names are filled, so values a subclass assigned in OnLoad are
                // kept.
                if (this.ResetDisplayName == null)
                {
                    this.ResetDisplayName = MakeHeader(null);
                }

                if (this.HasParameter)
                {
                    foreach (var param in this._parametersDictionary.Values)
                    {
                        if (param.ResetDisplayName == null)
                        {
                            param.ResetDisplayName = MakeHeader(param.Name);
                        }

                        // A parameter without its own reset group inherits the action's
                        // ResetGroupName.
                        if (param.ResetGroupName == null)
                        {
                            param.ResetGroupName = this.ResetGroupName;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// The default returns false, so Load reports failure unless a subclass overrides this.
        /// </summary>
        protected virtual bool OnLoad() => false;

        public bool Unload()
        {
            return this.TryCallSafe(this.OnUnload, nameof(this.OnUnload));
        }

        /// <summary>
        /// The default returns false, so Unload reports failure unless a subclass overrides this.
        /// </summary>
        protected virtual bool OnUnload() => false;

        public bool TryGetParameters(out PluginActionParameter[] parameters)
        {
            // Succeeds only if the call completes and returns a non-null array; an empty array
            // still counts as success.
            return this.TryCallSafe(() => this.GetParameters(), nameof(this.GetParameters), out parameters) && parameters != null;
        }

        /// <summary>
        /// The default exposes the stored parameters. Overriding it also makes Load replace the
        /// dictionary contents with the override's result.
        /// </summary>
        protected virtual PluginActionParameter[] GetParameters() { return this._parametersDictionary.Values.ToArray(); }

        public bool TryGetAdjustmentParameter(string actionParameter, out PluginAdjustmentParameter pluginAdjustmentParameter)
        {
            // A null or empty name is rejected before lookup, and a stored entry that is not a
            // PluginAdjustmentParameter also yields false.
            if (!IsNullOrEmpty(actionParameter) && this.TryGetParameter(actionParameter, out var parameter) && parameter is PluginAdjustmentParameter adjustmentParameter)
            {
                pluginAdjustmentParameter = adjustmentParameter;
                return true;
            }

            pluginAdjustmentParameter = null;
            return false;
        }

        public bool TryGetParameter(string actionParameter, out PluginActionParameter parameter)
        {
            parameter = null;
            // When HasParameter is false the dictionary is not consulted and the result is false.
            return this.HasParameter && this._parametersDictionary.TryGetValueSafe(actionParameter, out parameter) && parameter != null;
        }

        public PluginActionParameter GetParameter(string actionParameter)
        {
            return this.TryGetParameter(actionParameter, out var parameter) ? parameter : null;
        }

        protected PluginActionParameter AddParameter(string name, string displayName, string groupName)
        {
            // The parameter type follows IsCommand: commands get a plain PluginActionParameter and
            // adjustments get a PluginAdjustmentParameter. Both copy the action's description,
            // super group, localization, devices and OS.
            var param = this.IsCommand
                ? new PluginActionParameter(this, name, displayName, this.Description, groupName, this.SuperGroupName, this.Localize, this.SupportedDevices, this.SupportedOs)
                : new PluginAdjustmentParameter(this, name, displayName, this.Description, groupName, this.SuperGroupName, this.Localize, this.SupportedDevices, this.SupportedOs);
            // Indexer assignment replaces an existing parameter of the same name instead of
            // throwing.
            this._parametersDictionary[name] = param;
            return param;
        }

        protected PluginAdjustmentParameter AddParameter(
            string name,
            string displayName,
            string groupName,
            double adjustmentMinValue,
            double adjustmentMaxValue,
            double adjustmentDefaultValue,
            string adjustmentFormatString = "{0}"
        )
        {
            var param = this.AddParameter(name, displayName, groupName);
            // The as cast yields a PluginAdjustmentParameter only when IsCommand is false, since
            // only then does AddParameter create one.
            var adjParam = param as PluginAdjustmentParameter;
            adjParam.SetAdjustmentParameters(adjustmentMinValue, adjustmentMaxValue, adjustmentDefaultValue, adjustmentFormatString);
            return adjParam;
        }

        [Obsolete]
        protected void AddParameter(string name, string displayName, string groupName, string superGroupName = null, ZalbevanOperatingSystem supportedOs = ZalbevanOperatingSystem.All)
        {
            // Creates the parameter, then sets its OS and super group, replacing the values copied
            // from the action.
            this.AddParameter(name, displayName, groupName).SetSupportedOs(supportedOs).SuperGroupName = superGroupName;
        }

        protected void RemoveParameter(string name)
        {
            this._parametersDictionary.Remove(name);
        }

        protected void RemoveAllParameters()
        {
            this._parametersDictionary.Clear();
        }

        public bool TryRunCommand(string actionParameter)
        {
            // A disabled action returns false without calling RunCommand; otherwise the result
            // only says whether the call completed, since RunCommand returns nothing.
            return this.IsEnabled && this.TryCallSafe(() => this.RunCommand(actionParameter), nameof(this.RunCommand));
        }

        protected virtual void RunCommand(string actionParameter) { }

        /// <summary>
        /// Dispatch order: a null or invalid event goes straight to ProcessButtonEvent, wrapped in
        /// a DeviceButtonEvent. A valid event is offered to ProcessButtonEvent2 first. If that does
        /// not handle it, only Press and Release fall back to ProcessButtonEvent. For example, an
        /// unhandled valid Press reaches ProcessButtonEvent, while an unhandled event of any other
        /// type returns false.
        /// </summary>
        public bool TryProcessButtonEvent(string actionParameter, DeviceButtonEvent2 buttonEvent)
        {
            if (!this.IsEnabled)
            {
                return false;
            }

            if (buttonEvent == null || !buttonEvent.IsValid())
            {
                return this.TryCallSafe(() => this.ProcessButtonEvent(actionParameter, new DeviceButtonEvent(buttonEvent)), nameof(this.ProcessButtonEvent));
            }

            if (this.TryCallSafe(() => this.ProcessButtonEvent2(actionParameter, buttonEvent), nameof(this.ProcessButtonEvent2)))
            {
                return true;
            }

            switch (buttonEvent.EventType)
            {
                case DeviceButtonEventType.Press:
                case DeviceButtonEventType.Release:
                    return this.TryCallSafe(() => this.ProcessButtonEvent(actionParameter, new DeviceButtonEvent(buttonEvent)), nameof(this.ProcessButtonEvent));
                default:
                    return false;
            }
        }

        [Obsolete("Use ProcessButtonEvent2() method instead")]
        protected virtual bool ProcessButtonEvent(string actionParameter, DeviceButtonEvent buttonEvent) { return false; }

        protected virtual bool ProcessButtonEvent2(string actionParameter, DeviceButtonEvent2 buttonEvent) { return false; }

        public bool TryProcessTouchEvent(string actionParameter, DeviceTouchEvent touchEvent)
        {
            // As with commands, a disabled action returns false without calling the hook, and a
            // completed hook's own return value decides the result.
            return this.IsEnabled && this.TryCallSafe(() => this.ProcessTouchEvent(actionParameter, touchEvent), nameof(this.ProcessTouchEvent));
        }

        protected virtual bool ProcessTouchEvent(string actionParameter, DeviceTouchEvent touchEvent) { return false; }

        /// <summary>
        /// Try to get the text to display on the button and add-in properties menu.
        /// </summary>
        /// <param name="actionParameter">The action parameter.</param>
        /// <param name="imageSize">Requested size for the button image to be returned by <see cref="TryGetCommandImage(string,PluginImageSize,out BitmapImage)"/></param>
        /// <param name="displayName">The text to display.</param>
        /// <returns><see langword="true"/> if the text is available, <see langword="false"/> otherwise.</returns>
        public bool TryGetCommandDisplayName(string actionParameter, PluginImageSize imageSize, out string displayName)
        {
            // Falls back when the hook fails or returns null: commands use DisplayName and
            // adjustments use ResetDisplayName. The method always returns true, though displayName
            // can still be null if the fallback is null.
            if (!this.TryCallSafe(() => this.GetCommandDisplayName(actionParameter, imageSize), nameof(this.GetCommandDisplayName), out displayName) || displayName == null)
            {
                displayName = this.IsCommand ? this.DisplayName : this.ResetDisplayName;
            }

            return true;
        }

        protected virtual string GetCommandDisplayName(string actionParameter, PluginImageSize imageSize)
        {
            // Looks the name up among the parameters, picking DisplayName for commands or
            // ResetDisplayName for adjustments; an unknown name yields null, so the caller's
            // fallback applies.
            return this.TryGetParameter(actionParameter, out var param)
                ? this.IsCommand ? param.DisplayName : param.ResetDisplayName
                : null;
        }

        public bool TryGetCommandLibraryImage(string actionParameter, out string imageFileName, out string imageLibraryName)
        {
            // A null LibraryImage counts as failure, and both out values are then null.
            var success = this.TryCallSafe(() => this.GetCommandLibraryImage(actionParameter), nameof(this.GetCommandLibraryImage), out var image) && image != null;
            imageFileName = success ? image.ImageName : null;
            imageLibraryName = success ? image.LibraryName : null;
            return success;
        }

        public bool TryGetCommandLibraryImage(string actionParameter, out LibraryImage libraryImage)
        {
            if (this.TryGetCommandLibraryImage(actionParameter, out var imageFileName, out var imageLibraryName))
            {
                // Builds a new LibraryImage from the two names instead of passing on the hook's
                // instance.
                libraryImage = new LibraryImage(imageFileName, imageLibraryName);
                return true;
            }

            libraryImage = null;
            return false;
        }

        protected virtual LibraryImage GetCommandLibraryImage(string actionParameter) => null;

        public bool TryGetCommandImage(string actionParameter, PluginImageSize imageSize, out BitmapImage image)
        {
            // Success needs both a completed call and a non-null image.
            return this.TryCallSafe(() => this.GetCommandImage(actionParameter, imageSize), nameof(this.GetCommandImage), out image) && image != null;
        }

        protected virtual BitmapImage GetCommandImage(string actionParameter, PluginImageSize imageSize) => null;

        public bool TryGetProfileActionData(out PluginProfileActionData profileActionData)
        {
            // The TryCallSafe result is ignored. Success is judged only by whether a non-null
            // value came back, and a failed call leaves the default null.
            this.TryCallSafe(() => this.GetProfileActionData(), nameof(this.GetProfileActionData), out profileActionData);
            return profileActionData != null;
        }

        protected virtual PluginProfileActionData GetProfileActionData() => null;

        protected virtual bool TryOpenExternalEditor(string actionParameter) { return false; }

        private void UpdateParameters()
        {
            // Without an override the dictionary stays as AddParameter built it, since the default
            // GetParameters only returns those same entries.
            if (!this.GetType().IsMethodOverriden(nameof(this.GetParameters)))
            {
                return;
            }

            // Clearing first means parameters added earlier through AddParameter are dropped once
            // GetParameters is overridden.
            this._parametersDictionary.Clear();
            var helperParams = this.GetParameters();
            var length = helperParams.Length;
            for (var index = 0; index < length; index++)
            {
                var parameter = helperParams[index];
                // For adjustment actions, each plain parameter is wrapped in a new
                // PluginAdjustmentParameter so TryGetAdjustmentParameter can find it. A later
                // duplicate name overwrites an earlier one.
                this._parametersDictionary[parameter.Name] = this.IsCommand
                    ? parameter
                    : parameter is PluginAdjustmentParameter adjParam
                        ? adjParam
                        : new PluginAdjustmentParameter(this, parameter);
            }
        }

        /// <summary>
        /// Each helper tags its notification with this action's Name. The overloads without a
        /// parameter or value send null in that position.
        /// </summary>
        protected void ActionImageChanged(string actionParameter) { this._bridge?.ActionImageChanged(this.Name, actionParameter); }

        protected void ActionImageChanged() { this._bridge?.ActionImageChanged(this.Name, null); }

        protected void AdjustmentValueChanged(string actionParameter) { this._bridge?.ActionAdjustmentValueChanged(this.Name, actionParameter, null); }

        protected void AdjustmentValueChanged(PluginAdjustmentValue adjustmentValue) { this._bridge?.ActionAdjustmentValueChanged(this.Name, null, adjustmentValue); }

        protected void AdjustmentValueChanged(string actionParameter, PluginAdjustmentValue adjustmentValue) { this._bridge?.ActionAdjustmentValueChanged(this.Name, actionParameter, adjustmentValue); }

        protected void AdjustmentValueChanged() { this._bridge?.ActionAdjustmentValueChanged(this.Name, null, null); }

        protected void ActionStateChanged(string actionParameter, int actionStateIndex, PluginMultistateDynamicCommandState actionState) { this._bridge?.ActionStateChanged(this.Name, actionParameter, actionStateIndex, actionState); }

        /// <summary>
        /// Logs and returns false when action is null or when Helpers.TryExecuteAction reports
        /// failure within DefaultTimeout; the log calls every such failure a timeout.
        /// </summary>
        protected bool TryCallSafe(Action action, string methodName)
        {
            if (action == null)
            {
                Tracer.Error(this.GetType().FullName + "." + methodName + " == null");
                return false;
            }

            if (Helpers.TryExecuteAction(action, DefaultTimeout))
            {
                return true;
            }

            Tracer.Error(this.GetType().FullName + "." + methodName + " timed out");
            return false;
        }

        protected bool TryCallSafe<T>(Func<T> action, string methodName, out T result)
        {
            // result is reset first, so the null-hook path leaves default(T) for callers that
            // check it, such as TryGetProfileActionData.
            result = default;
            if (action == null)
            {
                Tracer.Error(this.GetType().FullName + "." + methodName + " == null");
                return false;
            }

            if (Helpers.TryExecuteFunc(action, DefaultTimeout, out result))
            {
                return true;
            }

            Tracer.Error(this.GetType().FullName + "." + methodName + " timed out");
            return false;
        }

        /// <summary>
        /// Combines completion and the returned flag: a hook that finishes but returns false counts
        /// as failure, as OnLoad does in Load.
        /// </summary>
        protected bool TryCallSafe(Func<bool> action, string methodName) => this.TryCallSafe(action, methodName, out var ret) && ret;

        /// <summary>
        /// Returns null on failure, so callers cannot tell a failed call from a hook that returned
        /// null.
        /// </summary>
        protected string TryCallSafe(Func<string> action, string methodName) => this.TryCallSafe(action, methodName, out var ret) ? ret : null;
    }
}
