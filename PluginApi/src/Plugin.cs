namespace Zalbevan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;

    using LogiEventTracing;

    // #################################################### PLUGIN #####################################################

    /// <summary>
    /// This is the main base class for the plugin.
    /// Every plugin needs to extend this class, and instantiate the extended class.
    /// </summary>
    [DebuggerDisplay("Name '{Name}' CurrentMode '{CurrentMode?.Name}' CurrentSubMode '{CurrentSubMode?.Name}'")]
    public abstract class Plugin : IDisposable
    {
        private EventHandler<PluginActionEditorListboxItemsChangedEventArgs> _actionEditorListboxItemsChangedEventHandler;
        private EventHandler<PluginActionEditorControlsInvalidatedEventArgs> _actionEditorControlsInvalidatedEventHandler;

        private const Int32 ActionTimeout = 5000;

        private ActionEditorInterface actionEditorInterface;

        public const UInt32 DefaultBackgroundColor = 0xFF000000;
        public const UInt32 DefaultForegroundColor = 0xFFFFFFFF;
        public const UInt32 DefaultTextColor = 0xFFFFFFFF;

        /// <summary>
        /// ActionEditor commands, provided by this plugin
        /// </summary>
        public ActionEditorCommandCollection ActionEditorCommands { get; } = new ActionEditorCommandCollection();

        /// <summary>
        /// ActionEditor adjustments, provided by this plugin
        /// </summary>
        public ActionEditorAdjustmentCollection ActionEditorAdjustments { get; } = new ActionEditorAdjustmentCollection();

        /// <summary>
        /// This event is to be raised when an UI item in the Action Editor is changed, that affects other UI items in the Action editor.
        /// </summary>
        public event EventHandler<PluginActionEditorListboxItemsChangedEventArgs> ActionEditorListboxItemsChanged
        {
            add
            {
                // Lock-free subscribe. The current delegate is read and combined with the new
                // handler, and the result is published only if no other thread replaced the field
                // in between. Otherwise the loop retries with the value CompareExchange returned.
                EventHandler<PluginActionEditorListboxItemsChangedEventArgs> handler, initialValue = this._actionEditorListboxItemsChangedEventHandler;
                do
                {
                    handler = initialValue;
                    var newHandler = (EventHandler<PluginActionEditorListboxItemsChangedEventArgs>)Delegate.Combine(handler, value);
                    // CompareExchange returns the field's value from before the call. That value
                    // equals handler only when this thread's swap succeeded, which ends the loop.
                    initialValue = Interlocked.CompareExchange(ref this._actionEditorListboxItemsChangedEventHandler, newHandler, handler);
                }
                while (initialValue != handler);
            }
            remove
            {
                // Unsubscribe uses the same retry loop. Delegate.Remove gives null once the last
                // handler is gone, so the field returns to null and the raise sites skip the call.
                EventHandler<PluginActionEditorListboxItemsChangedEventArgs> handler, initialValue = this._actionEditorListboxItemsChangedEventHandler;
                do
                {
                    handler = initialValue;
                    var newHandler = (EventHandler<PluginActionEditorListboxItemsChangedEventArgs>)Delegate.Remove(handler, value);
                    initialValue = Interlocked.CompareExchange(ref this._actionEditorListboxItemsChangedEventHandler, newHandler, handler);
                }
                while (initialValue != handler);
            }
        }

        /// <summary>
        /// This event is to be raised when one or more controls in the Action Editor has been invalidated,
        /// meaning that the controls has been changed in a different way than what the ActionEditor control already knows.
        /// </summary>
        public event EventHandler<PluginActionEditorControlsInvalidatedEventArgs> ActionEditorControlsInvalidated
        {
            add
            {
                // Same lock-free add as ActionEditorListboxItemsChanged, for the
                // controls-invalidated handler.
                EventHandler<PluginActionEditorControlsInvalidatedEventArgs> handler, initialValue = this._actionEditorControlsInvalidatedEventHandler;
                do
                {
                    handler = initialValue;
                    var newHandler = (EventHandler<PluginActionEditorControlsInvalidatedEventArgs>)Delegate.Combine(handler, value);
                    initialValue = Interlocked.CompareExchange(ref this._actionEditorControlsInvalidatedEventHandler, newHandler, handler);
                }
                while (initialValue != handler);
            }
            remove
            {
                // Lock-free remove; it retries until no concurrent add or remove slipped in
                // between the read and the exchange.
                EventHandler<PluginActionEditorControlsInvalidatedEventArgs> handler, initialValue = this._actionEditorControlsInvalidatedEventHandler;
                do
                {
                    handler = initialValue;
                    var newHandler = (EventHandler<PluginActionEditorControlsInvalidatedEventArgs>)Delegate.Remove(handler, value);
                    initialValue = Interlocked.CompareExchange(ref this._actionEditorControlsInvalidatedEventHandler, newHandler, handler);
                }
                while (initialValue != handler);
            }
        }

        /// <summary>
        /// IF an ActionEditorAction has ben configured with the specified name, then that action will be returned.
        /// Otherwise a warning is logged and null is returned.
        /// </summary>
        /// <param name="actionName">Name of an action</param>
        /// <returns>The ActionEditorAction with the specified name</returns>
        public ActionEditorAction GetActionEditorAction(String actionName)
        {
            // A missing name logs a warning and gives null, instead of throwing.
            if (!this.TryGetActionEditorAction(actionName, out var actionEditorAction))
            {
                Tracer.Warning($"Plugin '{this.Name}' has no action editor with name '{actionName}'");
                return null;
            }

            return actionEditorAction;
        }

        /// <summary>
        /// Try to retrieve the ActionEditorAction with the specified action name. The method returns "true" if the action was found, otherwise "false"
        /// </summary>
        /// <param name="actionName">Name of an action</param>
        /// <param name="actionEditorAction">Output variable. The found action will be written here</param>
        /// <returns>True if the specified action was found, otherwise false</returns>
        public bool TryGetActionEditorAction(String actionName, out ActionEditorAction actionEditorAction)
        {
            // Commands are searched before adjustments, so a name present in both yields the
            // command.
            actionEditorAction = this.ActionEditorCommands.TryGetAction(actionName, out var actionEditorCommand) 
                                         ? actionEditorCommand 
                                         : this.ActionEditorAdjustments.TryGetAction(actionName, out var actionEditorAdjustment) 
                                             ? actionEditorAdjustment 
                                             : null;
            
            return actionEditorAction != null;
        }

        private void LoadActionEditorActions()
        {
            // Created once and reused on reload, so actions from every load report to the same
            // interface instance.
            this.actionEditorInterface = this.actionEditorInterface ?? new ActionEditorInterface(this);
            var baseTypeName = typeof(ActionEditorAction).FullName;
            // Both collections are emptied before scanning, so a second load starts from an empty
            // set of action-editor actions.
            this.ActionEditorAdjustments.Clear();
            this.ActionEditorCommands.Clear();
            Tracer.Verbose($"Loading action definitions");

            foreach (var type in this.Assembly.EnumerateConcreteClasses(baseTypeName))
            {
                try
                {
                    Tracer.Verbose($"Initializing {this.GetType().Name} action type '{type.FullName}'");

                    // An instance that is not an ActionEditorAction is skipped with a warning.
                    if (!(type.CreateInstance() is ActionEditorAction definition))
                    {
                        Tracer.Warning("Failed to create instance of action type '" + type.FullName + "'");
                        continue;
                    }

                    // Initialize must come before OnLoad. OnLoad is invoked with ActionTimeout,
                    // and when TryInvokeMethodWithTimeout reports false the action is skipped
                    // without a warning.
                    definition.Initialize(this, this.actionEditorInterface);

                    // If Init didn't work, then skip instance
                    if (!definition.TryInvokeMethodWithTimeout("OnLoad", ActionTimeout))
                    {
                        continue;
                    }

                    if (definition is ActionEditorCommand actionEditorCommand)
                    {
                        this.ActionEditorCommands.AddAction(actionEditorCommand);
                    }
                    else if (definition is ActionEditorAdjustment actionEditorAdjustment)
                    {
                        this.ActionEditorAdjustments.AddAction(actionEditorAdjustment);
                        // The reset companion goes only into the action list, under
                        // GetResetActionName. Its display name is ResetCommandDisplayName when
                        // set, otherwise GetResetDisplayName. It is added before the adjustment
                        // itself.
                        if (actionEditorAdjustment.HasReset)
                        {
                            var resetAction = actionEditorAdjustment.CreateResetAction(actionEditorAdjustment.GetResetActionName(),
                                                                                       actionEditorAdjustment.ResetCommandDisplayName ?? actionEditorAdjustment.GetResetDisplayName());
                            this.AddAction(resetAction, true);
                        }
                    }

                    // Add action to the plugin action system
                    this.AddAction(definition, true);
                }
                catch (Exception exception)
                {
                    // A failing type is logged and skipped; the other types still load.
                    Tracer.Warning(exception, $"Failed to initialize {this.GetType().Name} action type with name '{type.Name}'");
                }
            }
        }

        private void UnloadActionEditorActions()
        {
            Tracer.Verbose($"Unloading action definitions");

            // Clear all actions from our executors
            this.UnloadActionEditorActions(this.ActionEditorCommands);
            this.UnloadActionEditorActions(this.ActionEditorAdjustments);
        }

        /// <summary>
        /// Each action is first removed from the action list and every mode layout, then gets
        /// OnUnload with ActionTimeout, then Terminate. A throw skips only the rest of that action.
        /// </summary>
        private void UnloadActionEditorActions<T>(ActionEditorActionCollection<T> collection) where T : ActionEditorAction
        {
            foreach (var action in collection.GetActions())
            {
                try
                {
                    this.RemoveAction(action.Name);
                    action.TryInvokeMethodWithTimeout("OnUnload", ActionTimeout);
                    action.Terminate();
                }
                catch (Exception exception)
                {
                    Tracer.Warning(exception, "Failed to terminate action " + action.Name + " definition.");
                }
            }

            // Cleared after the loop, so the enumeration is not modified while it runs.
            collection.Clear();
        }

        /// <summary>
        /// Return the ActionEditor action parameter values required by this plugin, for the specified action.
        /// </summary>
        /// <param name="actionName">Name of predefined action</param>
        public virtual PluginActionParameter[] GetActionParameterValues(String actionName)
        {
            return null;
        }

        /// <summary>
        /// Call GetActionParameterValues(actionId) and if an exception is thrown, log the exception instead.
        /// </summary>
        private PluginActionParameter[] GetActionParameterValuesSafe(String actionName)
        {
            // An exception in the override is logged. The null result then lets
            // GetActionParameters fall back to GenericActions.
            if (!Helpers.TryExecuteFunc(() => this.GetActionParameterValues(actionName), out var result))
            {
                Tracer.Error($"Plugin '{this.Name}' failed to retrieve action parameters for action '{actionName}'");
                return null;
            }

            return result;
        }

        /// <summary>
        ///  Return a list of all ActionEditor action parameter values required by this plugin, for the specified action.
        /// </summary>
        /// <param name="actionName">Name of predefined action</param>
        /// <param name="deviceType">(Optional) Parameter that can be used to filter the parameters to this specific device.</param>
        public PluginActionParameter[] GetActionParameters(String actionName, DeviceType deviceType = DeviceType.All)
        {
            // Reset actions share the parameters of the action they reset. The requested
            // deviceType is dropped here and all devices are used.
            if (PluginAction.IsResetAction(actionName))
            {
                return this.GetActionParameters(actionName?.Substring(PluginAction.ResetActionPrefix.Length), DeviceType.All);
            }
            else if (actionName.EqualsNoCase(Constants.CommandFolderName))
            {
                // The command-folder action lists every loaded folder page, with no OS or device
                // filter.
                return this.CommandFolders.GetPages().ToArray();
            }

            // Let's load the action parameters either from the dynamiccommands, dynamicadjustments or from the plugin or generic actions.
            if (!this.DynamicCommands.TryGetParameterValues(actionName, out var actionParameters) &&
                !this.DynamicAdjustments.TryGetParameterValues(actionName, out actionParameters))
            {
                // The plugin override is asked only when neither dynamic collection knows the
                // action. GenericActions fills in only when the override returns null or fails.
                actionParameters = this.GetActionParameterValuesSafe(actionName) ?? GenericActions.GetActionParameters(actionName);
            }

            // No parameter collection returned
            if (actionParameters.IsNullOrEmpty())
            {
                // Callers get an empty array, never null, when there are no parameters.
                return Array.Empty<PluginActionParameter>();
            }

            // Make a filtered list, and filter out if the parameter is not supported on the current OS
            var osName = Helpers.GetOperatingSystem();
            // Parameters that do not support the current OS are always removed. The device filter
            // below applies only to a specific DeviceType.
            var filteredParameters = actionParameters.Where(parameter => parameter.IsOsSupported(osName));

            // If DeviceType is set, filter again based on the specific device
            if (deviceType != DeviceType.All)
            {
                filteredParameters = filteredParameters.Where(parameter => parameter.IsDeviceSupported(deviceType));
            }

            return filteredParameters.ToArray();
        }

        /// <summary>
        /// Return the ActionEditor action parameter value, which is sent for for the specific action and value combination.
        /// </summary>
        /// <param name="actionName">Name of predefined action</param>
        /// <param name="parameterValue">Parameter value</param>
        public virtual PluginActionParameter GetActionParameterValue(String actionName, String parameterValue)
        {
            return null;
        }

        /// <summary>
        /// Convenience method to get the ActionEditor action parameter value, which is settled for for the specific action and value combination.
        /// </summary>
        /// <param name="actionName">Name of predefined action</param>
        /// <param name="parameterValue">Parameter value</param>
        public PluginActionParameter GetActionParameter(String actionName, String parameterValue)
        {
            // Command-folder names resolve to the folder page first. After that come the plugin
            // override, then the OS-filtered parameter list matched on Value ignoring case, then
            // GenericActions.
            if (actionName.EqualsNoCase(Constants.CommandFolderName) &&
                this.CommandFolders.TryGetPage(parameterValue, out var page))
            {
                return page;
            }

            // Get the parameter from either a custom method in the plugin or via the central client repository.
            return this.GetActionParameterValue(actionName, parameterValue) ??
                   this.GetActionParameters(actionName)?.FirstOrDefault(p => p.Value.EqualsNoCase(parameterValue)) ??
                   GenericActions.GetActionParameter(actionName, parameterValue);
        }

        public bool TryGetActionParameter(String actionName, String parameterValue, out PluginActionParameter actionParameter)
        {
            actionParameter = this.GetActionParameter(actionName, parameterValue);

            return actionParameter != null;
        }

        /// <summary>
        /// Returns the groups that are associated with given action. Return null if not supported.
        /// </summary>
        /// <param name="actionName">Name of predefined action.</param>
        public virtual String[] GetActionParameterGroups(String actionName)
        {
            // GetActionParameters never returns null, so this yields an empty array for actions
            // without parameters. Duplicate group names collapse into one, compared
            // case-sensitively.
            var actionParameters = this.GetActionParameters(actionName);
            return actionParameters?.Select(p => p.GroupName).Distinct().ToArray();
        }

        /// <summary>
        /// Return a list of ActionEditor action parameter values, which is settled for for the specific action and grouname combination.
        /// </summary>
        /// <param name="actionName">Name of predefined action</param>
        /// <param name="groupName">Name of predefined action group</param>
        public virtual PluginActionParameter[] GetActionParameterValues(String actionName, String groupName)
        {
            var values = this.GetActionParameters(actionName);
            // Group names compare case-insensitively here, unlike the Distinct in
            // GetActionParameterGroups.
            return values?.Where(v => v.GroupName.EqualsNoCase(groupName)).ToArray();
        }
        
        /// <summary>
        /// This method will return the profile action data for the specified action.
        /// </summary>
        /// <param name="actionName">Unique action name</param>
        /// <param name="profileActionData">Profile (group) action data for supported action</param>
        /// <returns>True if action was found and is supported, false if otherwise</returns>
        public Boolean TryGetProfileActionData(String actionName, out PluginProfileActionData profileActionData)
        {
            // Commands are tried before adjustments.
            return this.DynamicCommands.TryGetProfileActionData(actionName, out profileActionData) || 
                this.DynamicAdjustments.TryGetProfileActionData(actionName, out profileActionData);
        }

        #region ActionList

        /// <summary>Get array of all the actions in the plugin</summary>
        public PluginAction[] GetActions()
        {
            // A snapshot copy; later changes to the action list do not affect it.
            return this._commandList.Values.ToArray();
        }

        /// <summary>Get array of all the actions in the plugin that are supported by the specified device</summary>
        public PluginAction[] GetActions(DeviceType deviceType)
        {
            return this.ApplyDeviceFilter(this._commandList.Values, deviceType).ToArray();
        }

        public Boolean TryGetAction(String actionName, out PluginAction action)
        {
            return this._commandList.TryGetValue(actionName, out action);
        }

        public PluginAction GetAction(String actionName)
        {
            return this.TryGetAction(actionName, out var action)
                       ? action
                       : null;
        }

        /// <summary>Get an enumerator for all actions in the plugin</summary>
        public IEnumerable<PluginAction> EnumerateActions()
        {
            // A live view of the dictionary. Adding or removing actions while a caller enumerates
            // it throws InvalidOperationException.
            return this._commandList.Values;
        }

        /// <summary>Does this plugin have a command with the specified action name?</summary>
        public Boolean HasAction(String actionName)
        {
            return this._commandList.ContainsKey(actionName);
        }

        /// <summary>Get an enumerator for all action names in the plugin</summary>
        public IEnumerable<String> EnumerateActionNames()
        {
            // A live key view, with the same restriction as EnumerateActions.
            return this._commandList.Keys;
        }

        /// <summary>Get an enumerator for all the action names in the plugin with isProfileAction as given</summary>
        public IEnumerable<String> EnumerateActionNames(Boolean isProfileAction)
        {
            // Deferred: the filter runs while the caller enumerates, against the live dictionary.
            foreach (var action in this._commandList.Values)
            {
                if (action.IsProfileAction != isProfileAction)
                {
                    continue;
                }

                yield return action.Name;
            }
        }

        /// <summary>
        /// Returns false if the action is always supported in the specified plugin mode.
        /// Otherwise tries to identify a command for the action string. Send false if the action does not exist anymore in this
        /// plugin or if its not supported in the choosen mode
        /// </summary>
        public Boolean ShouldActionBeUnassigned(String actionName, String modeName)
        {
            if (String.IsNullOrEmpty(actionName))
            {
                // No action assigned
                return false;
            }

            // Empty assignments, other plugins' actions and the none action are never unassigned.
            // Otherwise the result is true when the action is gone, is unsupported in modeName, or
            // has a parameter shape that differs from the string. When both sides have a
            // parameter, the result is true only if the value no longer resolves.
            var actionString = new ActionString(actionName);

            // Check if action belongs to us
            if (!actionString.PluginName.EqualsNoCase(this.Name))
            {
                return false;
            }

            // Special case for No (=none) action
            if (actionString.ActionName.EqualsNoCase(Constants.NoActionName))
            {
                return false;
            }

            // Check if the action still exists
            if (!this.TryGetAction(actionString.ActionName, out var action))
            {
                return true;
            }

            // Check if the action is supported in this mode
            if (!action.IsModeSupported(modeName))
            {
                return true;
            }

            // Check if the action has/should have the parameter in the command string
            if (!actionString.HasParameter && !action.HasParameter)
            {
                return false;
            }

            // If the action and the action string have parameters, the action will be unassigned if the parameter value doesnt exist anymore
            return actionString.HasParameter && action.HasParameter
                       ? this.GetActionParameter(actionString.ActionName, actionString.ActionParameter) == null
                       : true;
        }

        /// <summary>
        /// Adding an action, which enables loading from a profile or being assigned to a button or a dial.
        /// </summary>
        /// <param name="action">The PluginAction to be added.</param>
        /// <param name="addLayoutItems">The plugin should have layout items defined in code rather than a XML file.
        /// If this is True, the action supporting the command will be added to the modes.
        /// If the action is not meant to be visible in the Zalbevan actions list, send False.
        /// Set to False in all cases where the XML file is used to declare the layout.</param>
        public void AddAction(PluginAction action, Boolean addLayoutItems)
        {
            this.AddActions(new[] { action }, addLayoutItems);
        }

        /// <summary>
        /// Adding an action, which enables loading from a profile or being assigned to a button or a dial.
        /// </summary>
        /// <param name="actions">A list of PluginAction item to be added.</param>
        /// <param name="addLayoutItems">The plugin should have layout items defined in code rather than a XML file.
        /// If this is True, the action supporting the command will be added to the modes.
        /// If the action is not meant to be visible in the Zalbevan actions list, send False.
        /// Set to False in all cases where the XML file is used to declare the layout.</param>
        public void AddActions(IEnumerable<PluginAction> actions, Boolean addLayoutItems)
        {
            // Add to our internal command list
            this._commandList.AddRange(actions, x => x.Name);

            // Commands become button layout items and adjustments become dial layout items, added
            // to every mode and every submode.
            if (addLayoutItems)
            {
                this.AddLayoutItems(true, DeviceControlType.Button, actions);
                this.AddLayoutItems(false, DeviceControlType.Dial, actions);
            }
        }

        private void AddLayoutItems(Boolean isCommand, DeviceControlType controlType, IEnumerable<PluginAction> actions)
        {
            // Actions whose IsCommand differs from isCommand are skipped. When none remain, no
            // mode is touched.
            var layoutItems = new List<PluginModeLayoutItem>();
            foreach (var action in actions)
            {
                if (action.IsCommand == isCommand)
                {
                    // New layout items carry no assigned device controls.
                    layoutItems.Add(new PluginModeLayoutItem(action.Name, null, Array.Empty<DeviceControl>(), Array.Empty<DeviceControl>()));
                }
            }

            if (layoutItems.Count == 0)
            {
                return;
            }

            // Reads Modes without a null check, so Modes must be set before any action is added
            // with addLayoutItems true.
            var modes = this.Modes;
            for (var i = 0; i < modes.Length; i++)
            {
                var mode = modes[i];
                mode.AddLayoutItems(controlType, layoutItems);
                var submodes = mode.GetSubModes();
                for (var z = 0; z < submodes.Length; z++)
                {
                    submodes[z].AddLayoutItems(controlType, layoutItems);
                }
            }
        }

        /// <summary>
        /// Remove the action associated with the specified name, the removal is convenient when
        /// other copies of the action is removed from a mode that the action supports.
        /// </summary>
        /// <param name="actionName">Unique name identifying an action.</param>
        public void RemoveAction(String actionName)
        {
            // Unknown names are ignored.
            if (!this._commandList.ContainsKey(actionName))
            {
                return;
            }

            // The control type must be read before the entry is removed below. It matches
            // AddActions: commands were laid out as buttons, adjustments as dials.
            var controlType = this._commandList[actionName].IsCommand ? DeviceControlType.Button : DeviceControlType.Dial;
            var modes = this.Modes;
            for (var i = 0; i < modes.Length; i++)
            {
                var mode = modes[i];
                mode.RemoveLayoutItem(controlType, actionName);
                var submodes = mode.GetSubModes();
                for (var z = 0; z < submodes.Length; z++)
                {
                    submodes[z].RemoveLayoutItem(controlType, actionName);
                }
            }

            this._commandList.Remove(actionName);
        }

        /// <summary>Remove all actions from this plugin</summary>
        public void ClearActions()
        {
            // The keys are copied first because RemoveAction changes the dictionary, and
            // enumerating it directly would throw.
            var commandList = this._commandList.Keys.ToArray();
            for (var i = 0; i < commandList.Length; i++)
            {
                var actionName = commandList[i];
                this.RemoveAction(actionName);
            }
        }

        /// <summary>
        /// Return the action's display name, based on the description in the configuration file,
        /// or use the display name of the action itself.
        /// </summary>
        public String GetActionDisplayName(ActionString actionString, PluginImageSize imageSize = PluginImageSize.None)
        {
            if (actionString == null)
            {
                return null;
            }

            // With PluginImageSize.None, the configuration strings and the "No action" text are
            // skipped, and lookup goes straight to the actions.
            if (imageSize != PluginImageSize.None)
            {
                // When image size is given, check if any actionString value found is meant to be used
                if (actionString.IsNoAction() || actionString.IsNoActionReset())
                {
                    return "No action";
                }

                // Configuration2 exists only when the assembly embeds PluginConfiguration2.xml.
                // Otherwise this is null and the empty check below falls through.
                var actionStringValue = this.Configuration2?.ActionStrings.GetString(actionString.ActionName, actionString.ActionParameter, imageSize);
                if (!String.IsNullOrEmpty(actionStringValue))
                {
                    return actionStringValue;
                }
            }

            // Continue by testing if any command or dynamiccommand matches with the supplied parameter
            var actionName = actionString.ActionName;
            var actionParameter = actionString.ActionParameter;

            // Names missing from the action list give null, even when a dynamic collection or page
            // could name them.
            if (!this.TryGetAction(actionName, out var nonDynamicAction))
            {
                return null;
            }

            // The dynamic lookups run only for actions that take a parameter and were given one.
            // Parameterless actions use their own display name below.
            if (nonDynamicAction.HasParameter && !String.IsNullOrEmpty(actionParameter))
            {
                // Any collection that answers true ends the search, even with a null name, because
                // PluginDynamicAdjustments.TryGetAdjustmentDisplayName returns true for every
                // known adjustment.
                if (this.DynamicCommands.TryGetCommandDisplayName(actionString, imageSize, out var displayName) ||
                    this.DynamicAdjustments.TryGetCommandDisplayName(actionString, imageSize, out displayName) ||
                    this.DynamicAdjustments.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out displayName) ||
                    this.CommandFolders.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName) ||
                    this.DynamicButtonPages.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName) ||
                    this.DynamicEncoderPages.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName) ||
                    this.DynamicEncoderPages.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out displayName))
                {
                    return displayName;
                }

                var dynamicDisplayName = default(String);
                // These lookups run under TryExecuteFunc. A failure reported by Helpers sets
                // failed and is logged below, and the search continues with the parameter lookups.
                if (this.TryExecuteFunc(() =>
                    this.CommandFolders.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out dynamicDisplayName) ||
                    this.DynamicButtonPages.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out dynamicDisplayName) ||
                    this.DynamicEncoderPages.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out dynamicDisplayName) ||
                    this.DynamicEncoderPages.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out dynamicDisplayName) ||
                    this.DynamicCommands.TryGetCommandDisplayName(actionString, imageSize, out dynamicDisplayName) ||
                    this.DynamicAdjustments.TryGetCommandDisplayName(actionString, imageSize, out dynamicDisplayName) ||
                    this.DynamicAdjustments.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out dynamicDisplayName),
                    out var failed))
                {
                    return dynamicDisplayName;
                }

                if (failed)
                {
                    Tracer.Error($"Plugin '{this.Name}' failed to get display name for action '{actionName}' with parameter '{actionParameter}'");
                }

                // Next is the parameter's own display name, formatted through the action's
                // GetFixedDisplayName.
                var parameterDisplayName = this.GetActionParameter(actionName, actionParameter)?.DisplayName;
                if (!String.IsNullOrEmpty(parameterDisplayName))
                {
                    return nonDynamicAction.GetFixedDisplayName(parameterDisplayName);
                }

                // As a last try, only the text before the first ActionParameterSeparatorChar is
                // looked up, and its display name is returned unformatted. For a parameter
                // "a<sep>b", "a" is looked up.
                var parameterSeparator = actionParameter.IndexOf(Constants.ActionParameterSeparatorChar);
                if (parameterSeparator >= 0)
                {
                    var param = this.GetActionParameter(actionName, actionParameter.Substring(0, parameterSeparator));
                    return param != null ? param.DisplayName : null;
                }

                return null;
            }

            // Reset actions have their own display name.
            return nonDynamicAction.IsResetAction()
                       ? nonDynamicAction.GetResetDisplayName()
                       : nonDynamicAction.DisplayName;
        }

        #endregion ActionList

        #region ActionImage

        /// <summary>
        /// This event is to be raised when the image of an action has been changed together with
        /// the containing plugin, action name and action parameter name
        /// </summary>
        public event EventHandler<ActionImageChangedEventArgs> ActionImageChanged;

        /// <summary>
        /// Convenience method
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="actionParameter"></param>
        /// <param name="affectsAllParameters"></param>
        public void OnActionImageChanged(String actionName, String actionParameter, Boolean affectsAllParameters)
        {
            var handler = this.ActionImageChanged;
            if (handler == null)
            {
                return;
            }

            // When affectsAllParameters is true the parameter is sent as null, so receivers see no
            // parameter for a change that covers all of them.
            Helpers.BeginInvoke(handler, this, new ActionImageChangedEventArgs(this.Name, actionName, affectsAllParameters ? null : actionParameter, affectsAllParameters));
        }

        /// <summary>
        /// Convenience method
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="actionParameter"></param>
        protected void OnActionImageChanged(String actionName, String actionParameter)
        {
            this.OnActionImageChanged(actionName, actionParameter, this.DoesAffectAllParameters(actionName, actionParameter));
        }
        #endregion ActionImage

        #region AdjustmentValue
        
        /// <summary>
        /// This event is to be raised with the actionName and actionParameter,
        /// when the Adjustment value for an action has been changed.
        /// </summary>
        public event EventHandler<AdjustmentValueChangedEventArgs> AdjustmentValueChanged;

        /// <summary>
        /// Convenience method
        /// </summary>
        protected void OnAdjustmentValueChanged(String actionName, String actionParameter, Boolean affectsAllParameters)
        {
            // Sends default(PluginAdjustmentValue), which is null, so no value is attached to the
            // notification.
            this.OnAdjustmentValueChanged(actionName, actionParameter, affectsAllParameters, default(PluginAdjustmentValue));
        }

        protected void OnAdjustmentValueChanged(String actionName, String actionParameter)
        {
            this.OnAdjustmentValueChanged(actionName, actionParameter, this.DoesAffectAllParameters(actionName, actionParameter), default(PluginAdjustmentValue));
        }

        protected void OnAdjustmentValueChanged(String actionName, String actionParameter, PluginAdjustmentValue adjustmentValue)
        {
            this.OnAdjustmentValueChanged(actionName, actionParameter, this.DoesAffectAllParameters(actionName, actionParameter), adjustmentValue);
        }

        protected void OnAdjustmentValueChanged(String actionName, String actionParameter, Boolean affectsAllParameters, PluginAdjustmentValue adjustmentValue)
        {
            var handler = this.AdjustmentValueChanged;
            if (handler == null)
            {
                return;
            }

            Helpers.BeginInvoke(handler, this, new AdjustmentValueChangedEventArgs(this.Name, actionName, actionParameter, affectsAllParameters, adjustmentValue));
        }

        /// <summary>
        /// True only for a known action that is a profile action or takes a parameter, and only
        /// when no parameter is given. A parameterized action with parameter "" gives true; with
        /// "x" it gives false. Unknown and parameterless actions always give false.
        /// </summary>
        private Boolean DoesAffectAllParameters(String actionName, String actionParameter)
        {
            if (this._commandList.TryGetValue(actionName, out var action))
            {
                if (action.IsProfileAction)
                {
                    return String.IsNullOrEmpty(actionParameter);
                }

                if (action.HasParameter)
                {
                    return String.IsNullOrEmpty(actionParameter);
                }
            }

            return false;
        }

        #endregion AdjustmentValue

        #region ActionState

        /// <summary>
        /// This event is to be raised when the state of an action has been changed together with
        /// the containing plugin, action name and action parameter name
        /// </summary>
        public event EventHandler<ActionStateChangedEventArgs> ActionStateChanged;

        public void OnActionStateChanged(String actionName, String actionParameter, Int32 actionStateIndex, PluginMultistateDynamicCommandState actionState)
        {
            Helpers.BeginInvoke(this.ActionStateChanged, this, new ActionStateChangedEventArgs(this.Name, actionName, actionParameter, actionStateIndex, actionState));
        }
        #endregion ActionState

        #region Image

        /// <summary>
        /// Loads an image for the specified action identification in the specified size.
        /// The method returns true if successful, otherwise it returns false.
        /// </summary>
        /// <param name="actionName">Name of an action</param>
        /// <param name="actionParameter">Action parameter</param>
        /// <param name="imageSize">Image size</param>
        /// <param name="image">Output image</param>
        protected virtual Boolean TryGetActionImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image)
        {
            image = default(BitmapImage);
            return false;
        }

        /// <summary>
        /// Convenience method
        /// </summary>
        public Boolean TryGetActionImageProxy(ActionString actionString, PluginImageSize imageSize, out BitmapImage image)
        {
            if (actionString == null)
            {
                image = null;
                return false;
            }

            var actionName = actionString.ActionName;
            var actionParameter = actionString.ActionParameter;

            var foundImage = default(BitmapImage);
            // Order matters because the first source returning true wins. Dynamic commands and
            // adjustments shadow action-editor actions, folders and pages. The plugin's own
            // TryGetActionImage override is asked last.
            if (this.TryExecuteFunc(() =>
            {
                // Check for generic plugin commands.
                if (this.DynamicCommands.TryGetCommandImage(actionString, imageSize, out foundImage))
                {
                    return true;
                }

                if (this.DynamicAdjustments.TryGetAdjustmentImage(actionName, actionParameter, imageSize, out foundImage))
                {
                    return true;
                }

                if (this.DynamicAdjustments.TryGetCommandImage(actionString, imageSize, out foundImage))
                {
                    return true;
                }

                // Action-editor actions are matched by name only; the string parameter is not
                // passed on.
                if (this.ActionEditorCommands.TryGetCommandImage(actionString.ActionName, null, imageSize, out foundImage))
                {
                    return true;
                }

                if (this.ActionEditorAdjustments.TryGetAdjustmentImage(actionString.ActionName, null, imageSize, out foundImage))
                {
                    return true;
                }

                if (this.ActionEditorAdjustments.TryGetCommandImage(actionString.ActionName, null, imageSize, out foundImage))
                {
                    return true;
                }

                if (this.CommandFolders.TryGetButtonImage(actionName, actionParameter, imageSize, out foundImage))
                {
                    return true;
                }

                if (this.CommandFolders.TryGetCommandImage(actionName, actionParameter, imageSize, out foundImage))
                {
                    return true;
                }

                if (this.DynamicButtonPages.TryGetCommandImage(actionName, actionParameter, imageSize, out foundImage))
                {
                    return true;
                }

                if (this.DynamicEncoderPages.TryGetAdjustmentImage(actionName, actionParameter, imageSize, out foundImage))
                {
                    return true;
                }

                if (this.DynamicEncoderPages.TryGetCommandImage(actionName, actionParameter, imageSize, out foundImage))
                {
                    return true;
                }

                return this.TryGetActionImage(actionName, actionParameter, imageSize, out foundImage);
            }, out var failed)) 
            {
                image = foundImage;
                return true;
            }

            // failed is set only when the lookup itself failed. A plain miss returns false without
            // a log entry.
            if (failed)
            {
                Tracer.Error($"Plugin {this.Name} failed to get image for action " + actionName + " with parameter " + actionParameter);
            }

            image = null;
            return false;
        }

        /// <summary>
        /// Return the library image for the specified action definition, with the specified size. If the action is using a custom created image, then it will be declared as library unless its returned through this method.
        /// The method returns true if successful, otherwise it returns false.
        /// </summary>
        /// <param name="actionName">Name of an action</param>
        /// <param name="actionParameter">Action parameter</param>
        /// <param name="imageFileName">Out parameter with the name of the image</param>
        /// <param name="imageLibraryName">Out parameter with the name of the library, which the image is part of.</param>
        protected virtual Boolean TryGetActionLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
        {
            imageFileName = null;
            imageLibraryName = null;
            return false;
        }

        /// <summary>
        /// Convenience method
        /// </summary>
        public Boolean TryGetActionLibraryImageProxy(ActionString actionString, out String imageFileName, out String imageLibraryName)
        {
            if (actionString == null)
            {
                imageFileName = null;
                imageLibraryName = null;
                return false;
            }

            var actionName = actionString.ActionName;
            var actionParameter = actionString.ActionParameter;

            var foundFileName = default(String);
            var foundLibraryName = default(String);

            // The library-image order differs from TryGetActionImageProxy: command folders and
            // pages come before dynamic commands and adjustments. The plugin override is still
            // last.
            if (this.TryExecuteFunc(() =>
            {
                // Check for generic plugin commands.
                if (this.CommandFolders.TryGetButtonLibraryImage(actionName, actionParameter, out foundFileName, out foundLibraryName))
                {
                    return true;
                }

                if (this.CommandFolders.TryGetCommandLibraryImage(actionName, actionParameter, out foundFileName, out foundLibraryName))
                {
                    return true;
                }

                if (this.DynamicButtonPages.TryGetCommandLibraryImage(actionName, actionParameter, out foundFileName, out foundLibraryName))
                {
                    return true;
                }

                if (this.DynamicEncoderPages.TryGetCommandLibraryImage(actionName, actionParameter, out foundFileName, out foundLibraryName))
                {
                    return true;
                }

                if (this.DynamicEncoderPages.TryGetAdjustmentLibraryImage(actionName, actionParameter, out foundFileName, out foundLibraryName))
                {
                    return true;
                }

                if (this.DynamicCommands.TryGetCommandLibraryImage(actionString, out foundFileName, out foundLibraryName))
                {
                    return true;
                }

                if (this.DynamicAdjustments.TryGetCommandLibraryImage(actionString, out foundFileName, out foundLibraryName))
                {
                    return true;
                }

                if (this.DynamicAdjustments.TryGetAdjustmentLibraryImage(actionName, actionParameter, out foundFileName, out foundLibraryName))
                {
                    return true;
                }

                return this.TryGetActionLibraryImage(actionName, actionParameter, out foundFileName, out foundLibraryName);
            }, out var failed))
            {
                imageFileName = foundFileName;
                imageLibraryName = foundLibraryName;
                return true;
            }

            if (failed)
            {
                Tracer.Error($"Plugin {this.Name} failed to get library image for action " + actionName + " with parameter " + actionParameter);
            }

            // Fall back to the images declared in the configuration file.
            var configurationImage = this.Configuration2?.ActionImages?.GetImage(actionString.ActionName, actionString.ActionParameter);
            imageFileName = configurationImage?.ImageName;
            imageLibraryName = configurationImage?.ImageLibrary;
            // True only when the configuration supplies a non-empty image name; a library name
            // alone is not enough.
            return !String.IsNullOrEmpty(imageFileName);
        }

        /// <summary>
        /// Return the action display name.
        /// The method returns true if successful, otherwise it returns false.
        /// </summary>
        /// <param name="actionName">Name of an action</param>
        /// <param name="actionParameter">Action parameter</param>
        /// <param name="imageSize">Sise of image (if relevant)</param>
        /// <param name="displayName">Output parameter with the action display name</param>
        protected virtual Boolean TryGetActionDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName)
        {
            displayName = default(String);
            return false;
        }

        /// <summary>
        /// Convenience method
        /// </summary>
        public Boolean TryGetActionDisplayNameProxy(ActionString actionString, PluginImageSize imageSize, out String displayName)
        {
            if (actionString == null)
            {
                displayName = null;
                return false;
            }

            // Unknown actions return false without consulting the configuration strings.
            if (!this.TryGetAction(actionString.ActionName, out var action))
            {
                displayName = null;
                return false;
            }

            var foundDisplayName = default(String);
            // Success needs both a true result from the lookup and a non-empty name. Anything else
            // falls through to the configuration strings.
            if (this.TryExecuteFunc(() =>
            {
                // Reset actions take the command display-name path, even though the action they
                // reset is an adjustment.
                var isResetAction = actionString.IsResetAction();
                if (action.IsCommand || isResetAction)
                {
                    // A reset action that neither dynamic collection names gets the action's
                    // generic reset display name.
                    if (!this.DynamicCommands.TryGetCommandDisplayName(actionString, imageSize, out foundDisplayName) &&
                        !this.DynamicAdjustments.TryGetCommandDisplayName(actionString, imageSize, out foundDisplayName) &&
                        isResetAction)
                    {
                        foundDisplayName = action.GetResetDisplayName();
                    }
                }
                else
                {
                    // The result is not checked. A found adjustment may still yield a null name,
                    // which the next step treats as not found.
                    this.DynamicAdjustments.TryGetAdjustmentDisplayName(actionString.ActionName, actionString.ActionParameter, imageSize, out foundDisplayName);
                }

                // The plugin's TryGetActionDisplayName override is asked only when nothing above
                // produced a name.
                if (foundDisplayName == null)
                {
                    foundDisplayName = this.TryGetActionDisplayName(actionString.ActionName, actionString.ActionParameter, imageSize, out var pluginDisplayName)
                                           ? pluginDisplayName
                                           : null;
                }

                return !String.IsNullOrEmpty(foundDisplayName);
            }, out var failed) && !String.IsNullOrEmpty(foundDisplayName))
            {
                displayName = foundDisplayName;
                return true;
            }

            if (failed)
            {
                Tracer.Error($"Plugin {this.Name} failed to get display name for action " + actionString);
            }

            // Fall back to the strings declared in the configuration file.
            displayName = this.Configuration2?.ActionStrings?.GetString(actionString.ActionName, actionString.ActionParameter, imageSize);
            // The configuration strings are the last resort. The result is false when there is no
            // Configuration2, or no string for this name, parameter and size.
            return !String.IsNullOrEmpty(displayName);
        }

        #endregion Image

        #region AdjustmentValue

        /// <summary>
        /// Return the AdjustmentValue for the specified action and actionParameter.
        /// The method returns true if successful, otherwise it returns false.
        /// </summary>
        /// <param name="actionName">Name of an action</param>
        /// <param name="actionParameter">Action parameter</param>
        /// <param name="adjustmentValue">Adjustment value</param>
        /// <param name="adjustmentValueString">Formatted adjustment value</param>
        protected virtual Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out Double adjustmentValue, out String adjustmentValueString)
        {
            adjustmentValue = 0;
            adjustmentValueString = null;
            return false;
        }
        /// <summary>
        /// Return the AdjustmentValue for the specified action and actionParameter.
        /// The method returns true if successful, otherwise it returns false.
        /// </summary>
        /// <param name="actionName">Name of an action</param>
        /// <param name="actionParameter">Action parameter</param>
        /// <param name="adjustmentValue">Adjustment value</param>
        protected virtual Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out PluginAdjustmentValue adjustmentValue)
        {
            adjustmentValue = null;
            return false;
        }

        /// <summary>
        /// Convenience method
        /// </summary>
        public Boolean TryGetAdjustmentValueProxy(String actionName, String actionParameter, out PluginAdjustmentValue pluginAdjustmentValue)
        {
            var adjustmentValueString = default(String);
            var foundAdjustmentValue = default(PluginAdjustmentValue);

            // Lookup order is encoder pages, then dynamic adjustments, then the plugin's
            // PluginAdjustmentValue override. The first that returns true wins.
            if (this.TryExecuteFunc(() => this.DynamicEncoderPages.TryGetAdjustmentValue(actionName, actionParameter, out foundAdjustmentValue) ||
                                          this.DynamicAdjustments.TryGetAdjustmentValue(actionName, actionParameter, out foundAdjustmentValue) ||
                                          this.TryGetAdjustmentValue(actionName, actionParameter, out foundAdjustmentValue), out var failed)) 
            {
                pluginAdjustmentValue = foundAdjustmentValue;
                return true;
            }

            // Check for plugin implemented method
            if (this.TryExecuteFunc(() => this.TryGetAdjustmentValue(actionName, actionParameter, out var adjustmentValue, out adjustmentValueString), out failed))
            {
                pluginAdjustmentValue = new PluginAdjustmentValue(adjustmentValueString);
                return true;
            }

            if (failed)
            {
                Tracer.Error("Plugin " + this.Name + " failed to get adjustment value for action " + actionName + " with parameter " + actionParameter);
            }

            pluginAdjustmentValue = null;
            return false;
        }

        protected BitmapImage GetLibraryImage(String imageName, String imageLibrary, PluginImageSize imageSize)
        {
            return PluginImages.Instance.GetImage(imageName, imageLibrary, imageSize);
        }

        protected BitmapImage GetLibraryImage(String imageName, String imageLibrary, PluginImageSize imageSize, String languageCode)
        {
            return PluginImages.Instance.GetImage(imageName, imageLibrary, imageSize, languageCode);
        }

        #endregion AdjustmentValue

        #region Internal

        public PluginAction[] GetPluginActions(PluginMode pluginMode, Boolean isCommand, DeviceType deviceType)
        {
            if (pluginMode == null)
            {
                // A null mode gives an empty array.
                return Array.Empty<PluginAction>();
            }

            var filteredActionsList = this._commandList.Values.Where(i => i.IsCommand == isCommand && i.IsModeSupported(pluginMode.Name) && i.IsDeviceSupported(deviceType)).ToList();

            // Only show these actions for button-type devices.
            if (!isCommand || deviceType < DeviceType.MicLogi)
            {
                return filteredActionsList.ToArray();
            }

            if (!this.CommandFolders.IsEmpty)
            {
                // Add information action for any defined command folders
                var commandFolderAction = new PluginAction(true, Constants.CommandFolderName, "Command Folder", "", "", true, false, null, null, DeviceType.All);
                filteredActionsList.Add(commandFolderAction);
            }

            // Add information action for the plugin
            var pluginInformationAction = new PluginAction(true, Constants.PluginActionName, "Plugin information", "", "", false, false, null, null, DeviceType.None);
            // The plugin-information entry is always appended to these button lists, with
            // DeviceType.None.
            filteredActionsList.Add(pluginInformationAction);

            return filteredActionsList.ToArray();
        }

        /// <summary>
        /// Profile actions are dropped unless includeProfileActions is true. GetActions(deviceType)
        /// therefore omits them while GetActions() keeps them.
        /// </summary>
        private IEnumerable<PluginAction> ApplyDeviceFilter(IEnumerable<PluginAction> actions, DeviceType deviceType, Boolean includeProfileActions = false)
        {
            return actions.Where(a => a.IsDeviceSupported(deviceType) &&
                                      (includeProfileActions || !a.IsProfileAction));
        }

        private Boolean TryExecuteFunc(Func<Boolean> func, out Boolean failed)
        {
            // failed only reports that Helpers.TryExecuteFunc returned false. A function that ran
            // and returned false leaves failed false, and callers treat that as a plain miss
            // without logging.
            failed = !Helpers.TryExecuteFunc(func, PluginAction.DefaultTimeout, out var result);

            // True only when the call completed and the function itself returned true.
            return !failed && result;
        }
        #endregion Internal

        #region Configuration

        public PluginConfiguration2 Configuration2 { get; protected set; }

        /// <summary>
        /// Reads the relevant configuration XML files
        /// </summary>
        protected virtual void LoadConfiguration()
        {
            // SVG, PNG or GIF file.
            var defaultImageName = this.Name;
            // Defaults come from the assembly attributes first, so Info is complete even when
            // PluginConfiguration.xml is absent.
            var defaultDisplayName = this.GetAttribute<AssemblyTitleAttribute>()?.Title ?? this.Name;
            var defaultDescription = this.GetAttribute<AssemblyDescriptionAttribute>()?.Description ?? "";
            var defaultAuthor = this.GetAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
            var defaultCopyright = this.GetAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? $"Copyright © {DateTime.Now.Year} {this.Info.Author}";
            var defaultVersion = this.Assembly.GetName().Version.ToString();
            var defaultHomepage = "";
            this.Info = new PluginInfo(defaultImageName, defaultDisplayName, defaultDescription, defaultAuthor, defaultCopyright, defaultVersion, defaultHomepage);

            // Read the Xml files
            var xml = this.ReadResourceFile("PluginConfiguration.xml");
            // ReadResourceFile returns null and logs a warning when the file is missing. The block
            // is then skipped and the attribute defaults stay.
            if (!String.IsNullOrEmpty(xml))
            {
                Tracer.Trace($"Reading \"PluginConfiguration.xml\" file of plugin '{this.Name}'.");

                // The XML is validated before it is parsed.
                new PluginActionsVerifier().Verify(xml);
                var pluginConfiguration = new MessageDefinitions();
                pluginConfiguration.Read(this.Name, xml);

                this.Info = new PluginInfo(pluginConfiguration.PluginInfo);
                this.Modes = pluginConfiguration.PluginModes;
                // The first declared mode becomes current, together with its first submode when it
                // has any. The file must declare at least one mode, or this indexing throws.
                this.CurrentMode = this.Modes[0];

                this.CurrentSubMode = this.CurrentMode.HasSubModes
                                          ? this.CurrentMode.GetSubModes()[0]
                                          : null;

                // Add the plugin actions, but don't display them in the UI
                this.AddActions(pluginConfiguration.PluginActions, false);
            }

            // Set default values for all derived properties, if they have not been set by a configuration file.
            this.Info.DisplayName = this.Info.DisplayName ?? this.GetAttribute<AssemblyTitleAttribute>()?.Title ?? this.Name;
            // The null-coalescing fill only touches fields the configuration left null; an empty
            // string from the file is kept.
            this.Info.Description = this.Info.Description ?? this.GetAttribute<AssemblyDescriptionAttribute>()?.Description ?? "";
            this.Info.Author = this.Info.Author ?? this.GetAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
            this.Info.Copyright = this.Info.Copyright ?? this.GetAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? $"Copyright © {DateTime.Now.Year} {this.Info.Author}";
            // The version always comes from the assembly, whatever the file says.
            this.Info.Version = this.Assembly.GetName().Version.ToString();
            this.Info.Homepage = this.Info.Homepage ?? "";
        }

        /// <summary>
        /// Returns generic attribute
        /// </summary>
        /// <typeparam name="T">Type of attribute searched for</typeparam>
        private T GetAttribute<T>()
        {
            var attributes = this.Assembly.GetCustomAttributes(typeof(T), false);
            // Only the first attribute of type T is used. Casting null requires T to be a
            // reference type.
            return (T)(attributes.Length == 0 ? null : attributes[0]);
        }

        /// <summary>
        /// Loads a PluginConfiguration2.xml file from the plugin embedded resources, if it exists.
        /// </summary>
        protected virtual void LoadConfiguration2()
        {
            // Without the embedded file, Configuration2 stays null, which every Configuration2?.
            // access in this class allows for.
            if (!this.Assembly.FileExists("PluginConfiguration2.xml"))
            {
                return;
            }

            // Create new configuration
            this.Configuration2 = new PluginConfiguration2(this, DeviceType.MicLogi);

            // Must run before Info is replaced below, because its fallbacks read the Info that
            // LoadConfiguration built.
            CreateConfiguration(this.Configuration2);
            // From here on, Info is the info held by Configuration2.
            this.Info = this.Configuration2.PluginInfo;

            void CreateConfiguration(PluginConfiguration2 pluginConfiguration2)
            {
                // Load the configuration from user's local folder, or if not available or invalid, use embedded xml as the default values.
                if (!pluginConfiguration2.LoadLocal())
                {
                    // Loading failed, or not available. Load the embedded PluginConfiguration2.xml as the default value.
                    this.LoadDefaultConfiguration2(pluginConfiguration2);
                }

                // If any info properties are not set, use the Plugin's attribute values
                pluginConfiguration2.PluginInfo.DisplayName = pluginConfiguration2.PluginInfo.DisplayName ?? this.Info.DisplayName;
                pluginConfiguration2.PluginInfo.Description = pluginConfiguration2.PluginInfo.Description ?? this.Info.Description;
                pluginConfiguration2.PluginInfo.Author = pluginConfiguration2.PluginInfo.Author ?? this.Info.Author;
                pluginConfiguration2.PluginInfo.Copyright = pluginConfiguration2.PluginInfo.Copyright ?? this.Info.Copyright;
                pluginConfiguration2.PluginInfo.Version = pluginConfiguration2.PluginInfo.Version ?? this.Info.Version;
                pluginConfiguration2.PluginInfo.Homepage = pluginConfiguration2.PluginInfo.Homepage ?? this.Info.Homepage;
            }
        }

        public String GetDefaultConfigurationXml()
        {
            var configFile = this.Assembly.FindFile("PluginConfiguration2.xml");
            return this.ReadResourceFile(configFile);
        }

        private void LoadDefaultConfiguration2(PluginConfiguration2 pluginConfiguration2)
        {
            var xml = this.GetDefaultConfigurationXml();

            pluginConfiguration2.LoadXml(xml);
            // The embedded default is written as the local copy, so a local file exists for later
            // loads.
            pluginConfiguration2.SaveLocal();
        }
        #endregion

        #region Resource Files

        public String ReadResourceFile(String fileName)
        {
            // A missing file gives null and a warning.
            var actualFileName = this.Assembly.FindFile(fileName);

            if (String.IsNullOrEmpty(actualFileName))
            {
                Tracer.Warning($"The file \"{fileName}\" does not exist in plugin '{this.Name}'.");
                return null;
            }

            return this.Assembly.ReadTextFile(actualFileName);
        }
        #endregion

        #region Properties

        /// <summary>This is your access to the methods exposed by Zalbevan Core 2.0</summary>
        protected INativeMethods NativeMethods { get; private set; }

        protected INativeGui NativeGui { get; private set; }

        public virtual Boolean IsEnabled => true;

        /// <summary>Provides access to the generic API methods and properties</summary>
        public INativeApi NativeApi { get; private set; }

        /// <summary>Provides access to keyboard functionallity</summary>
        public KeyboardApi KeyboardApi { get; private set; }

        /// <summary>Provides access to configure keyboard shortcut settings for accessibility</summary>
        public KeyboardShortcutSettings KeyboardShortcutSettings { get; } = new KeyboardShortcutSettings();

        /// <summary>Provides access to the client application connected to this plugin</summary>
        public ClientApplication ClientApplication { get; private set; }

        /// <summary>Provides access to the raw assembly object</summary>
        public Assembly Assembly { get; }

        /// <summary>Get the path where the assembly of this plugin is placed</summary>
        public String AssemblyFilePath { get; private set; }

        /// <summary>Get the name of this plugin as defined in the assembly class (without any spaces inside)</summary>
        public String Name { get; protected set; }

        /// <summary>Plugin's general info</summary>
        public PluginInfo Info { get; private set; }

        /// <summary>Get an array of all assigned modes for this plugin</summary>
        public PluginMode[] Modes { get; protected set; }

        /// <summary>Current mode of the plugin. This can only be changed by calling SetCurrentMode.</summary>
        public PluginMode CurrentMode { get; protected set; }

        /// <summary>Current submode of the plugin.</summary>
        public PluginMode CurrentSubMode { get; protected set; }

        public PluginMode CurrentModeOrSubmode => this.CurrentSubMode ?? this.CurrentMode;

        /// <summary>
        /// Keys compare case-insensitively, so "Volume" and "volume" are one action in every lookup
        /// in this class.
        /// </summary>
        private readonly Dictionary<String, PluginAction> _commandList = new Dictionary<String, PluginAction>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// This event is to be raised when the plugin mode or plugin submode has been changed, after SetCurrentMode has been called.
        /// </summary>
        public event EventHandler<PluginModeChangedEventArgs> ModeChanged;

        /// <summary>The Device types this plugin supports</summary>
        public DeviceType SupportedDevices { get; set; } = DeviceType.All;

        /// <summary>
        /// Provides access to localized strings.
        /// </summary>
        public PluginLocalizationEngine Localization { get; private set; }

        /// <summary>
        /// If the plugin has no UI, the plugin will then be marked as hidden, and not be listed in the Actions panel,
        /// neither in the Plugin tab in the Settings panel.
        /// </summary>
        public virtual Boolean IsHiddenPlugin => false;

        /// <summary>Derive this to return true if this plugin does not require any application.</summary>
        public virtual Boolean HasNoApplication => false;

        /// <summary>
        /// If the plugin reqires an application context, the plugin can advertise to use the ApplicationAPI for 
        /// accessing application inforamtion and events. If the plugin uses litterally no communication with the 
        /// application, then set this to true, to make the plugin available as an additional plugin, when the plugin
        /// also has a single mode.
        /// </summary>
        public virtual Boolean UsesApplicationApiOnly => false;

        /// <summary>
        /// Convenience property for async plugins to access their unload status
        /// </summary>
        public Boolean IsUnloadable { get; set; }

        /// <summary>Get whether this plugin can be used as an additinal plugin</summary>
        public Boolean CanBeUsedAsAdditionalPlugin => this.UsesApplicationApiOnly
                                                      && !this.IsHiddenPlugin
                                                      && this.HasOnlyOneMode();

        /// <summary>
        /// Provides access to the service events.
        /// </summary>
        public PluginServiceEvents ServiceEvents { get; private set; }

        /// <summary>Return the collection of preferences (settings) specified in this plugin. The collection can be initialized in the Load() method overridden in the derived class</summary>
        public PluginPreferenceCollection PluginPreferences { get; } = new PluginPreferenceCollection();

        /// <summary>
        /// Login-account definitions supplied through attributes.
        /// Metadata accounts are created and added to <see cref="PluginPreferences"/>
        /// before the plugin <c>Load()</c> method is called. Manually added accounts
        /// with the same name are left untouched.
        /// </summary>
        public IReadOnlyList<PluginPreferenceAccountDefinition> AccountDefinitions { get; private set; } = Array.Empty<PluginPreferenceAccountDefinition>();

        /// <summary>Returns a class for sending various event types to the client (e.g. plugin notifications and actions)</summary>
        public PluginEventSender PluginEvents { get; }

        /// <summary>Returns a class for writing this plugin's own log file</summary>
        public PluginLogFile Log { get; }

        /// <summary>Plugin package information</summary>
        public PluginPackage PluginPackage { get; }

        /// <summary>
        /// This property indicates whether a plugin should have a DLL associated with it or not.
        /// </summary>
        public virtual Boolean IsVirtualPlugin => false;

        [Obsolete("Use IsVirtualPlugin property instead")]
        public virtual Boolean IsRemotePlugin => this.IsVirtualPlugin;

        /// <summary>Maximum number of queued commands</summary>
        public virtual Int32 MaxCommandQueueSize => 10;

        /// <summary>Maximum number of queued adjustments</summary>
        public virtual Int32 MaxAdjustmentQueueSize => 4;

        /// <summary>Minimum lag of the adjustment queue</summary>
        public virtual Int32 MinAdjustmentQueueLag => 50;

        private Boolean disposed;

        private Bridge actionImageChangedHandler;

        private PluginCommandQueue commandQueue;

        private PluginAdjustmentQueue adjustmentQueue;

        #endregion Properties

        #region Constructor etc.

        /// <summary>
        /// Constructor
        /// </summary>
        public Plugin()
        {
            var type = this.GetType();
            // Every occurrence of "Plugin" in the type name is removed, not only a suffix.
            // "DemoPlugin" becomes "Demo", and "PluginXPlugin" becomes "X". This name keys the log
            // file, the data directory, setting and status messages, and ActionString ownership
            // checks.
            this.Name = type.Name.Replace("Plugin", "");

            this.Log = new PluginLogFile(this.Name);

            // This is the assembly of the derived type. Resources, configuration files and action
            // types are therefore looked up in the plugin's own DLL, not in the one holding this
            // base class.
            this.Assembly = Assembly.GetAssembly(type);
            this.AssemblyFilePath = this.Assembly.GetFilePathName();

            Tracer.Trace($"Entering constructor for plugin '{this.Name}' (DLL '{this.Assembly?.FullName}')");

            // Set default provisional status
            this.Info = new PluginInfo(this.Name, this.Name.MakeDisplayName());

            this.PluginEvents = new PluginEventSender(this);

            this.PluginPackage = new PluginPackage();

            // Raised from the base constructor, before any caller can have subscribed to this
            // instance, so the event reaches no handler. The status stays readable through
            // PluginStatus.
            this.OnPluginStatusChanged(global::Zalbevan.PluginStatus.Normal, "Pending");
        }

        private void InternalLoad(INativeApi nativeApi, ClientApplication clientApplication)
        {
            // The order is: native API and client application first, then the configuration (which
            // sets Info and Modes), then the default mode, then the per-device layouts (read per
            // mode), then the queues.
            this.NativeApi = nativeApi;
            this.NativeMethods = this.NativeApi.GetNativeMethods();
            this.NativeGui = this.NativeApi.GetNativeGui();

            // Called once the plugin is initialized and all setup is done
            this.ClientApplication = clientApplication;

            this.KeyboardApi = new KeyboardApi(nativeApi.GetNativeKeyboard(), this.KeyboardShortcutSettings);
            this.ServiceEvents = new PluginServiceEvents(this.Name);
            this.Localization = new PluginLocalizationEngine(this);

            // Load the Plugin configuration xml-files.
            this.LoadConfiguration();

            // If there are no plugin modes declared in the PluginConfiguration.xml file, then auto install one.
            if (this.Modes == null)
            {
                this.Modes = new[]
                {
                    new PluginMode(this.Name, "Default", "Default mode name", "", true, default(String), default(PluginMode[]))
                };
            }

            this.LoadConfiguration2();
            // Overrides any version the configuration files supplied.
            this.Info.Version = this.Assembly.GetName().Version.ToString();

            // Instantiate the queues associated to the rotational and non-rotational devices.
            this.commandQueue = new PluginCommandQueue(this.Name, this.ProcessCommandQueue, this.MaxCommandQueueSize);
            this.adjustmentQueue = new PluginAdjustmentQueue(this.Name, this.ProcessAdjustmentQueue, this.MaxAdjustmentQueueSize, this.MinAdjustmentQueueLag);
        }

        #endregion Constructor etc.

        /// <summary>Return an array of process names that should be terminated before application is installed</summary>
        public virtual String[] GetProcessNamesToCloseBeforeInstall() => this.ClientApplication.GetRunningAndSupportedProcessNames();

        /// <summary>Return an array of process names that should be terminated before application is uninstalled</summary>
        public virtual String[] GetProcessNamesToCloseBeforeUninstall() => this.ClientApplication.GetRunningAndSupportedProcessNames();

        /// <summary>Called when install or update is initiated by the Helios application manager. Should be overriden in plugin classes supporting this functionallity.</summary>
        /// <returns>True if install/update action was successful</returns>
        public virtual Boolean Install() => true;

        /// <summary>Called when uninstall is initiated by the Helios application manager. Should be overriden in plugin classes supporting this functionallity.</summary>
        /// <returns>True if uninstall action was successful</returns>
        public virtual Boolean Uninstall() => true;

        /// <summary>Called when install or update is initiated by the Helios application manager. This will make Helios prompt for administrator access. Should be overriden in plugin classes supporting this functionallity.</summary>
        /// <returns>True if install/update action was successful</returns>
        public virtual Boolean InstallAdmin() => true;

        /// <summary>Called when uninstall is initiated by the Helios application manager. This will make Helios prompt for administrator access. Should be overriden in plugin classes supporting this functionallity.</summary>
        /// <returns>True if uninstall action was successful</returns>
        public virtual Boolean UninstallAdmin() => true;

        /// <summary>Can the plugin be loaded in the current context/version of the operating system? (Returns true by default)</summary>
        public virtual Boolean CanLoad() => true;

        /// <summary>
        /// Called when the plugin is initialized by the Zalbevan software.
        /// </summary>
        public virtual Boolean TryLoad()
        {
            // Create the accounts declared through attributes before Load() runs.
            this.CreateMetadataAccounts();

            // Load the action page(s) implementations for this plugin
            this.PluginPreferences.InvokeMethod("Load", this);

            // Load the action localization
            this.Localization?.Load();

            // Virtual plugins skip all type scanning for folders, pages and actions.
            if (!this.IsVirtualPlugin)
            {
                // Let CommandFolders load first, since they are assigned to action images in actions added later.
                this.CommandFolders.Load(this);
                this.DynamicButtonPages.Load(this);
                this.DynamicEncoderPages.Load(this);
                // Dynamic actions load after the pages. Both register names in the same
                // case-insensitive action list.
                this.LoadDynamicActions();
                this.LoadActionEditorActions();
            }

            try
            {
                // Load runs last, so an override can find every page and action already
                // registered. If it throws, the method returns false, but pages and actions stay
                // loaded.
                this.Load();
                return true;
            }
            catch (Exception ex)
            {
                this.Log.Error(ex, $"Got an exception when calling Load() in plugin '{this.Name}'");
                return false;
            }
        }

        /// <summary>
        /// Load all declared metadata accounts (from attributes) exactly once.
        /// Called from <see cref="TryLoad"/> before <see cref="Load"/>.
        /// </summary>
        private void CreateMetadataAccounts()
        {
            // The body runs at most once per instance, so a repeated TryLoad does not add the
            // accounts again.
            if (this.metadataAccountsCreated)
            {
                return;
            }

            if (this.AccountDefinitions == null)
            {
                return;
            }

            // Nothing declared — leave the collection untouched.
            if (this.AccountDefinitions.Count == 0)
            {
                return;
            }

            // Set before the loop, so definitions that fail are logged and not retried on a later
            // TryLoad.
            this.metadataAccountsCreated = true;

            var createdAccounts = new List<String>();
            foreach (var definition in this.AccountDefinitions)
            {
                try
                {
                    // One failing definition does not stop the others.
                    this.CreateMetadataAccount(definition, createdAccounts);
                }
                catch (Exception ex)
                {
                    this.Log.Error(ex, $"Could not create metadata account '{definition?.Name}' in plugin '{this.Name}'");
                }
            }
        }

        private void CreateMetadataAccount(PluginPreferenceAccountDefinition definition, List<String> createdAccounts)
        {
            var accountName = definition?.Name;
            // Definitions without a name are logged and skipped.
            if (String.IsNullOrEmpty(accountName))
            {
                this.Log.Error($"A login-account attribute on plugin '{this.Name}' does not declare a valid Name.");
                return;
            }

            // The same metadata account name cannot be declared twice on one plugin.
            if (createdAccounts.Any(n => n.EqualsNoCase(accountName)))
            {
                this.Log.Error($"Account '{accountName}' is declared more than once on plugin '{this.Name}'. Each account attribute must have a unique Name.");
                return;
            }

            // An account already in PluginPreferences is kept, and the metadata definition is
            // skipped with a warning.
            if (this.PluginPreferences.Exists(accountName))
            {
                this.Log.Warning($"Metadata account '{accountName}' was not created because another account with that name already exists on plugin '{this.Name}'.");
                return;
            }

            this.PluginPreferences.Add(new PluginPreferenceAccount(definition));
            // Recorded only after a successful Add, so the duplicate check sees only accounts
            // created from metadata.
            createdAccounts.Add(accountName);
        }

        private Boolean metadataAccountsCreated;

        /// <summary>
        /// Called when the plugin is unloaded by the Zalbevan software.
        /// </summary>
        public virtual void TryUnload()
        {
            // The queues stop before the actions they dispatch to are removed. This needs the
            // queues that InternalLoad created.
            this.commandQueue.Stop();
            this.adjustmentQueue.Stop();

            if (!this.IsVirtualPlugin)
            {
                // Unload the actions
                this.UnloadActionEditorActions();
                this.UnloadDynamicActions(this.DynamicCommands);
                this.UnloadDynamicActions(this.DynamicAdjustments);
                this.CommandFolders.Unload();
                this.DynamicButtonPages.Unload();
                this.DynamicEncoderPages.Unload();
            }

            // Unload the action localization.
            this.Localization?.Unload();

            // Unload the plugin
            try
            {
                // An exception from Unload is logged, and PluginPreferences are still unloaded
                // after it.
                this.Unload();
            }
            catch (Exception ex)
            {
                this.Log.Error(ex, $"Got an exception when calling Unload() in plugin '{this.Name}'");
            }

            // Unload the the action page implementations for this plugin
            this.PluginPreferences.InvokeMethod("Unload");
        }

        /// <summary>
        /// Override for initializing plugin function
        /// </summary>
        public virtual void Load()
        {
        }

        /// <summary>
        /// Override for terminating plugin function
        /// </summary>
        public virtual void Unload()
        {
        }

        /// <summary>
        /// Returns true if the client application is running
        /// </summary>
        public Boolean IsApplicationRunning() => this.ClientApplication.IsRunning();

        /// <summary>
        /// Returns true if the client application is the active process/window
        /// </summary>
        public Boolean IsApplicationActive() => this.ClientApplication.IsActive();

        /// <summary>
        /// Returns true if the client application is installed
        /// </summary>
        public Boolean IsApplicationInstalled() => Helpers.TryExecuteSafe(this.ClientApplication.GetApplicationStatus, out var status)
                                                   && status == ClientApplicationStatus.Installed;

        [Obsolete("Use IsApplicationRunning() method instead")]
        public Boolean IsRunning() => this.IsApplicationRunning();

        [Obsolete("Use IsApplicationActive() method instead")]
        public Boolean IsActive() => this.IsApplicationActive();
        /// <summary>
        /// Set current mode of the plugin (in the modes specified in the configuration file)
        /// </summary>
        /// <param name="modeName">Name of mode to set as current</param>
        /// <returns>True if mode is found and set, false if otherwise</returns>
        public virtual Boolean SetCurrentMode(String modeName)
        {
            return false;
        }

        /// <summary>
        /// Method used by the plugin to dynamically add a mode to the this.Modes array.
        /// </summary>
        /// <param name="mode"></param>
        /// <exception cref="ArgumentNullException">Thrown when the parameter is null</exception>
        /// <exception cref="ArgumentException">Thrown when the mode already exists</exception>
        public void AddMode(PluginMode mode)
        {
            mode.CheckNullArgument(nameof(mode));

            // The name is checked through GetMode, which also writes a trace line when the name is
            // still free.
            if (this.GetMode(mode.Name) != null)
            {
                throw new ArgumentException("Mode '" + mode.Name + "' already exists.", nameof(mode));
            }

            // A new array replaces Modes, so arrays handed out earlier keep the old contents.
            var list = new List<PluginMode>();
            list.AddRange(this.Modes);
            list.Add(mode);

            this.Modes = list.ToArray();
        }

        /// <summary>
        /// Removes a mode from the list of modes supported by the plugin.
        /// </summary>
        /// <param name="mode"></param>
        public void RemoveMode(PluginMode mode)
        {
            // Absent modes leave the list unchanged. List.Remove uses Equals and drops only the
            // first match.
            var list = new List<PluginMode>();
            list.AddRange(this.Modes);
            list.Remove(mode);

            this.Modes = list.ToArray();
        }

        /// <summary>
        /// Setup of all modes that the plugin supports.
        /// </summary>
        /// <param name="modes">IEnumerable list of modes that the plugin supports</param>
        public void SetModes(IEnumerable<PluginMode> modes)
        {
            // Replaces the whole set; CurrentMode and CurrentSubMode are not updated here.
            this.Modes = modes.ToArray();
        }

        /// <summary>
        /// Try to retrieve the plugin mode with the specified mode name. Returns "true" if the mode was found, otherwise "false"
        /// </summary>
        /// <param name="modeName">Common name of the mode</param>
        /// <param name="pluginMode">Output variable. The available plugin mode with this name will be written here.</param>
        /// <returns>True if mode is found with this name, otherwise false.</returns>
        public Boolean TryGetMode(String modeName, out PluginMode pluginMode)
        {
            pluginMode = this.Modes.ByName(modeName);

            if (pluginMode == null)
            {
                Tracer.Trace($"Plugin mode not found with ID: '{modeName}'. Review the mode strings in PluginConfiguration.xml file.");
            }
            
            return pluginMode != null;
        }

        /// <summary>
        /// Try to retrieve the plugin mode with the specified mode name.
        /// </summary>
        /// <param name="modeName">Common name of the mode</param>
        /// <returns>Plugin mode object with the name, or null if mode doesn't exist</returns>
        public PluginMode GetMode(String modeName)
        {
            return this.TryGetMode(modeName, out var pluginMode)
                       ? pluginMode
                       : null;
        }

        /// <summary>
        /// Try to retrieve the plugin submode with the specified mode and submode name.
        /// </summary>
        /// <param name="modeName">Common name of the mode</param>
        /// <param name="subModeName">Common name of the submode</param>
        /// <returns>Plugin submode object with the name, or null if mode or submode doesn't exist</returns>
        public PluginMode GetSubMode(String modeName, String subModeName)
        {
            var pluginSubMode = this.GetMode(modeName)?.GetSubMode(subModeName);
            if (pluginSubMode == null)
            {
                Tracer.Trace($"Plugin submode '{subModeName}' of mode '{modeName}' not found.");
            }

            return pluginSubMode;
        }

        /// <summary>
        /// Try to retrieve a mode or submode of a mode with the specified modeOrSubModeName.
        /// </summary>
        /// <param name="modeOrSubModeName">Common name of a mode, or common name of a submode</param>
        /// <param name="pluginModeOrSubMode">Output variable with the found mode or submode</param>
        /// <returns>True if the mode or submode was found, otherwise false</returns>
        public Boolean TryGetModeOrSubMode(String modeOrSubModeName, out PluginMode pluginModeOrSubMode)
        {
            var pluginModes = this.Modes;
            // Each mode is checked before its own submodes, and earlier modes before later ones;
            // the first name match wins. A submode of the first mode shadows a later mode with the
            // same name.
            for (var k = 0; k < pluginModes.Length; k++)
            {
                var pluginMode = pluginModes[k];
                if (pluginMode.HasName(modeOrSubModeName))
                {
                    pluginModeOrSubMode = pluginMode;
                    return true;
                }

                var pluginSubModes = pluginMode.GetSubModes();
                for (var i = 0; i < pluginSubModes.Length; i++)
                {
                    var pluginSubMode = pluginSubModes[i];
                    if (pluginSubMode.HasName(modeOrSubModeName))
                    {
                        pluginModeOrSubMode = pluginSubMode;
                        return true;
                    }
                }
            }

            pluginModeOrSubMode = null;
            Tracer.Trace($"Plugin mode, or submode '{modeOrSubModeName}' not found. Review the submode strings in PluginConfiguration.xml file.");
            return false;
        }

        /// <summary>
        /// Try to retrieve a mode or submode of a mode with the specified modeOrSubModeName.
        /// </summary>
        /// <param name="modeOrSubModeName">Common name of a mode, or common name of a submode</param>
        /// <returns>Plugin mode or submode object with the name, or null if mode doesn't exist</returns>
        public PluginMode GetModeOrSubMode(String modeOrSubModeName)
        {
            return this.TryGetModeOrSubMode(modeOrSubModeName, out var pluginMode)
                       ? pluginMode
                       : null;
        }

        /// <summary>Check if the plugin has the specified name, even though name casing is different.</summary>
        public Boolean HasName(String name) => this.Name?.EqualsNoCase(name) ?? false;

        /// <summary>Returns true if it's the same plugin</summary>
        public Boolean IsSameAs(Plugin that) => this.HasName(that?.Name);

        protected virtual void OnModeChanged(PluginMode newMode, PluginMode newSubMode)
        {
            // A null newMode never counts as a mode change.
            var modeChanged = newMode != null && !newMode.IsSameAs(this.CurrentMode);
            // A submode change counts from either side. Current submode "A" with new null counts
            // as a change; both null does not.
            var submodeChanged = (newSubMode != null && !newSubMode.IsSameAs(this.CurrentSubMode)) ||
                                 (this.CurrentSubMode != null && !this.CurrentSubMode.IsSameAs(newSubMode));

            if (!modeChanged && !submodeChanged)
            {
                return;
            }

            // Both values are stored even when only the submode changed. A null newMode with a
            // changed submode clears CurrentMode and raises no event.
            this.CurrentMode = newMode;
            this.CurrentSubMode = newSubMode;
            if (this.CurrentMode == null)
            {
                return;
            }

            if (modeChanged)
            {
                Tracer.Trace($"Changed plugin mode to '{newMode.Name}' and plugin submode to '{newSubMode?.Name}'.");
            }
            else
            {
                Tracer.Trace($"Plugin mode '{newMode.Name}' changed plugin submode to '{newSubMode?.Name}'.");
            }

            // Invoked directly on the calling thread.
            this.ModeChanged?.Invoke(this, new PluginModeChangedEventArgs(this, this.CurrentMode, this.CurrentSubMode));
        }

        #region Directories

        /// <summary>Returns the directory where the plugin is supposed to store files</summary>
        public String GetPluginDataDirectory()
        {
            // One folder per plugin Name under the "Plugins" folder of the Zalbevan data directory.
            // The path is only built here, not created.
            return Path.Combine(Helpers.GetZalbevanDataDirectory(), "Plugins", this.Name);
        }
        #endregion Directories

        /// <summary>
        /// Returns the names of all submodes and of all modes that have no submodes.
        /// </summary>
        public String[] GetPluginModeNames()
        {
            // All submode names come first, then modes without submodes. Modes A (with submodes a1
            // and a2) and B give a1, a2, B. Modes that have submodes are not listed themselves.
            var modeList = new List<PluginMode>();

            // Loop through the mode names and add the submode names as well.
            modeList.AddRange(this.Modes.Where(m => m.HasSubModes).SelectMany(any => any.GetSubModes()));
            modeList.AddRange(this.Modes.Where(m => !m.HasSubModes));

            return modeList.Select(m => m.Name).ToArray();
        }

        /// <summary>
        /// This event is to be raised when the plugin needs to trigger an action from the generic plugin
        /// </summary>
        public event EventHandler<ExecuteGenericActionRequestEventArgs> ExecuteGenericActionRequest;

        /// <summary>
        /// This method runs an action from generic plugin
        /// </summary>
        public void ExecuteGenericAction(String actionName, String actionParameter, Int32 diff)
        {
            var handler = this.ExecuteGenericActionRequest;
            if (handler == null)
            {
                return;
            }

            Helpers.BeginInvoke(handler, this, new ExecuteGenericActionRequestEventArgs(this, actionName, actionParameter, diff));
        }

        /// <summary>
        /// This event is to be raised when the plugin wants to notify the customer of Logi Actions that
        /// additional actions are available independently of any commands triggered through user activity.
        /// </summary>
        public event EventHandler<PluginActionsChangedEventArgs> PluginActionsChangedRequest;

        /// <summary>
        /// This is the method that runs the event handler for <see cref="PluginActionsChangedRequest"/>. Since the event
        /// emitted from this plugin is consumed by this plugin, too, in order to inform on added/removed actions in 
        /// the Zalbevan Actions list and for the Plugin Settings dialog.
        /// </summary>
        /// <param name="commandsModified">Setting to true when the list of configured Commands have changed.</param>
        /// <param name="adjustmentsModified">Setting to true when the list of configured adjustments have changed.</param>
        protected void PluginActionsChanged(Boolean commandsModified, Boolean adjustmentsModified)
        {
            var handler = this.PluginActionsChangedRequest;
            if (handler == null)
            {
                return;
            }

            Helpers.BeginInvoke(handler, this, new PluginActionsChangedEventArgs(this.Name, commandsModified, adjustmentsModified));
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // Repeated calls return at once.
            if (this.disposed)
            {
                return;
            }

            // Only the client application is disposed, and only on the Dispose() path; the
            // property is set to null afterwards.
            if (disposing)
            {
                this.ClientApplication?.Dispose();
                this.ClientApplication = null;
            }

            this.disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Boolean TryGetDynamicAction(String actionName, out PluginDynamicAction pluginDynamicAction)
        {
            pluginDynamicAction = null;

            if (String.IsNullOrEmpty(actionName))
            {
                return false;
            }

            // Commands win over adjustments with the same name. The adjustment lookup also matches
            // reset names.
            if (!this.DynamicCommands.TryGetAction(actionName, out var command))
            {
                if (this.DynamicAdjustments.TryGetAction(actionName, out var adjustment))
                {
                    pluginDynamicAction = adjustment;
                }
            }
            else
            {
                pluginDynamicAction = command;
            }

            return pluginDynamicAction != null;
        }

        public PluginDynamicAction CreateDynamicAction(Type type)
        {
            try
            {
                // A null type, a type without a public parameterless constructor, and a
                // constructor that throws all end in the catch below. Each of these, like a type
                // that is not a PluginDynamicAction, gives null with a warning.
                if (!(Activator.CreateInstance(type) is PluginDynamicAction dynamicAction))
                {
                    this.Log.Warning("Could not create instance of " + type?.FullName + " dynamic command");
                    return null;
                }

                // actionImageChangedHandler may still be null here. AddDynamicAction calls Init
                // again with the handler it creates.
                dynamicAction.Init(this, this.NativeApi, this.actionImageChangedHandler);
                return dynamicAction;
            }
            catch (Exception ex)
            {
                this.Log.Warning(ex, "Could not create instance of " + type?.FullName + " dynamic command due to an exception");
                return null;
            }
        }

        public Boolean AddDynamicAction(PluginDynamicAction action)
        {
            var result = false;
            try
            {
                // A single handler is created on first use and shared by all dynamic actions.
                if (this.actionImageChangedHandler == null)
                {
                    this.actionImageChangedHandler = new Bridge(this.PluginActionsChanged, 
                                                                                         this.OnActionImageChanged,
                                                                                         this.OnAdjustmentValueChanged,
                                                                                         this.OnActionStateChanged);
                }

                action.Init(this, this.NativeApi, this.actionImageChangedHandler);
                // Actions whose Load does not succeed under TryExecuteBooleanFunc with
                // ActionTimeout are registered nowhere.
                if (!Helpers.TryExecuteBooleanFunc(action.Load, ActionTimeout))
                {
                    return false;
                }

                if (action is PluginDynamicCommand cmd)
                {
                    this.DynamicCommands.AddAction(cmd);
                }
                else if (action is PluginDynamicAdjustment adjustment)
                {
                    this.DynamicAdjustments.AddAction(adjustment);
                    // The reset companion is added to the action list.
                    // DynamicAdjustments.AddAction has already mapped its reset name to this
                    // adjustment.
                    if (adjustment.HasReset)
                    {
                        var resetAction = adjustment.CreateResetAction();
                        this.AddAction(resetAction, true);
                    }
                }

                // The action goes into its typed collection first, then into the action list with
                // layout items.
                this.AddAction(action, true);
                this.Log.Verbose("Successfully added dynamic action '" + action.GetType().FullName + "'.");
                return true;
            }
            catch (Exception ex)
            {
                this.Log.Warning(ex, "Could not add dynamic action '" + action?.GetType()?.FullName + "'.");
            }

            return result;
        }

        private void LoadDynamicActions()
        {
            // Clear all actions from our executors
            this.DynamicCommands.RemoveAllActions();
            // The collections are emptied before the scan, so a reload does not keep entries from
            // the previous load.
            this.DynamicAdjustments.RemoveAllActions();

            var count = 0;
            var baseTypeName = typeof(PluginDynamicAction).FullName;

            // GetTypes includes non-public types, so internal dynamic actions are found. Pages use
            // GetExportedTypes and must be public.
            var types = this.Assembly.GetTypes();
            for (var i = 0; i < types.Length; i += 1)
            {
                var type = types[i];

                if (!type.IsClass || type.IsAbstract || type.IsInterface ||
                    !type.IsInheritedFrom(baseTypeName))
                {
                    continue;
                }

                try
                {
                    Tracer.Verbose($"Initializing {this.GetType().Name} action type '{type.FullName}'");

                    if (!(this.CreateDynamicAction(type) is PluginDynamicAction pluginDynamicAction &&
                          this.AddDynamicAction(pluginDynamicAction)))
                    {
                        continue ;
                    }

                    ++count ;
                }
                catch (Exception exception)
                {
                    this.Log.Warning(exception, $"Failed to initialize {this.GetType().Name} action type with name '{type.Name}'");
                }
            }

            // count holds only actions that were both created and added.
            this.Log.Info($"{count} dynamic actions added");
        }

        private void UnloadDynamicActions<T>(PluginDynamicActions<T> collection) where T : PluginDynamicAction
        {
            // The collection is not emptied here; LoadDynamicActions clears it on the next load.
            foreach (T action in collection)
            {
                try
                {
                    this.RemoveAction(action.Name);

                    // The result of Unload is not checked.
                    Helpers.TryExecuteBooleanFunc(action.Unload, ActionTimeout);
                }
                catch (Exception e)
                {
                    Tracer.Warning(e, "Failed to unload action " + action.Name + " definition.");
                }
            }
        }

        #region Dynamic Collections

        public PluginDynamicCommands DynamicCommands { get; } = new PluginDynamicCommands();

        public PluginDynamicAdjustments DynamicAdjustments { get; } = new PluginDynamicAdjustments();

        protected T GetDynamicPage<T>() where T : PluginDynamicPageBase
        {
            // Pages are matched by name against typeof(T).FullName, so a page must use its full
            // type name as Name to be found. Button pages are searched before encoder pages.
            var pageName = typeof(T).FullName;
            var page = default(T);
            
            if (TryGetPage(this.DynamicButtonPages.GetPages(), out page) ||
                TryGetPage(this.DynamicEncoderPages.GetPages(), out page))
            {
                return page;
            }

            return null;

            Boolean TryGetPage(IEnumerable<PluginDynamicPageBase> pages, out T requestedPage)
            {
                foreach (var pluginDynamicPage in pages)
                {
                    if (!pluginDynamicPage.Name.EqualsNoCase(pageName))
                    {
                        continue;
                    }

                    // A name match with a different type makes the as-cast yield null, and null is
                    // what the method returns.
                    requestedPage = pluginDynamicPage as T;
                    return true;
                }

                requestedPage = null;
                return false;
            }
        }

        /// <summary>
        /// This event is to be raised when a dynamic page action has been added or remmoved, using the DynamicCommand or DynamicAdjustment methods.
        /// </summary>
        public event EventHandler<PluginDynamicPageActionsChangedEventArgs> DynamicPageActionsChanged;

        /// <summary>
        /// Make the plugin raise the event DynamicPageActionsChanged.
        /// </summary>
        /// <param name="pageName"></param>
        protected void OnDynamicPageActionsChanged(String pageName)
        {
            this.DynamicPageActionsChanged?.Invoke(this, new PluginDynamicPageActionsChangedEventArgs(this.Name, pageName));
        }

        public PluginDynamicButtonPages DynamicButtonPages { get; } = new PluginDynamicButtonPages();
        public PluginDynamicEncoderPages DynamicEncoderPages { get; } = new PluginDynamicEncoderPages();

        #endregion

        #region Commands

        /// <summary>Enqueue the command</summary>
        public void EnqueueCommand(ActionString actionString, ActionEditorActionParameters actionParameters)
        {
            this.commandQueue.Enqueue(actionString, actionParameters);
        }

        /// <summary>
        /// Process the command queue
        /// </summary>
        private void ProcessCommandQueue()
        {
            String actionName = default;
            // Drains every queued item in one call.
            while (this.commandQueue.TryDequeue(out var actionString, out var actionParameters))
            {
                actionName = actionString.ActionName;
                // This Begin event and the Instantaneous event below bracket each dequeued item.
                // When LogiEventTracer.Instance is null, nothing is recorded.
                LogiEventTracer.Instance?.AddEvent("(Zalbevan) ProcessCommandQueue", LogiEventTracerEventType.Begin, LogiEventTracerEventId.Plugins);

                switch (actionParameters)
                {
                    // Items without action-editor parameters go to dynamic commands, dynamic
                    // adjustments (including reset names), command folders, button pages and
                    // encoder pages, in that order. The first one to accept stops the search.
                    case null:
                        var parameter = actionString.ActionParameter;
                        if (this.DynamicCommands.TryRunCommand(actionName, parameter) ||
                            this.DynamicAdjustments.TryRunCommand(actionName, parameter) ||
                            this.CommandFolders.TryRunCommand(actionName, parameter) ||
                            this.DynamicButtonPages.TryRunCommand(actionName, parameter) ||
                            this.DynamicEncoderPages.TryRunCommand(actionName, parameter))
                        {
                            break;
                        }

                        // RunCommand is reached only when none of those accepted the command.
                        this.RunCommand(actionName, parameter);
                        break;
                    // Items with action-editor parameters reach only action-editor commands, then
                    // action-editor adjustments. An unmatched name is logged, not thrown.
                    default:
                        if (!this.ActionEditorCommands.TryRunCommand(actionName, actionParameters) &&
                            !this.ActionEditorAdjustments.TryRunCommand(actionName, actionParameters))
                        {
                            Tracer.Warning($"Plugin '{this.Name}' action '{actionName}' does not exist anymore or the parameter is not valid");
                        }
                        break;
                }

                LogiEventTracer.Instance?.AddEvent("(Zalbevan) ProcessCommandQueue", LogiEventTracerEventType.Instantaneous, LogiEventTracerEventId.Plugins);
            }
        }

        /// <summary>
        /// Runs the command with the specified name, when no dynamic action or page has handled it.
        /// </summary>
        /// <param name="commandName">Name of the command</param>
        /// <param name="parameter">Get the action parameter for the action. The parameter should be null if none has been supplied.</param>
        public virtual void RunCommand(String commandName, String parameter)
        {
        }
        #endregion Commands

        #region Adjustments

        /// <summary>
        /// Enqueue the adjustment to the queue
        /// </summary>
        public void EnqueueAdjustment(ActionString actionString, ActionEditorActionParameters actionParameters, Int32 diff)
        {
            this.adjustmentQueue.EnqueueOrUpdate(actionString, actionParameters, diff);
        }

        /// <summary>
        /// Process the adjustment queue
        /// </summary>
        private void ProcessAdjustmentQueue()
        {
            String adjustmentName = default;
            while (this.adjustmentQueue.TryDequeue(out var actionString, out var actionParameters, out var diff))
            {
                adjustmentName = actionString.ActionName;
                LogiEventTracer.Instance?.AddEvent("(Zalbevan) ProcessAdjustmentQueue", LogiEventTracerEventType.Begin, LogiEventTracerEventId.Plugins);

                switch (actionParameters)
                {
                    case null:
                        var parameter = actionString.ActionParameter;
                        // Encoder pages are asked before dynamic adjustments, so a page that
                        // claims the name shadows a dynamic adjustment with the same name.
                        if (this.DynamicEncoderPages.TryApplyAdjustment(adjustmentName, parameter, diff) ||
                            this.DynamicAdjustments.TryApplyAdjustment(adjustmentName, parameter, diff))
                        {
                            break;
                        }

                        // Reached only when neither accepted. A dynamic adjustment that exists
                        // always counts as accepted.
                        this.ApplyAdjustment(adjustmentName, parameter, diff);
                        break;
                    default:
                        // Action-editor adjustments are the only target for items with
                        // action-editor parameters.
                        if (!this.ActionEditorAdjustments.TryApplyAdjustment(adjustmentName, actionParameters, diff))
                        {
                            Tracer.Warning($"Plugin '{this.Name}' action '{adjustmentName}' does not exist anymore or the parameter is not valid");
                        }
                        break;
                }

                LogiEventTracer.Instance?.AddEvent("(Zalbevan) ProcessAdjustmentQueue", LogiEventTracerEventType.Instantaneous, LogiEventTracerEventId.Plugins);
            }
        }

        /// <summary>
        /// Applies the adjustment, when no dynamic adjustment or encoder page has handled it.
        /// </summary>
        /// <param name="adjustmentName">The adjustment action ID (name)</param>
        /// <param name="parameter">The high-level settled action parameter</param>
        /// <param name="diff">The diference since last update</param>
        public virtual void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff)
        {
        }
        #endregion Adjustments

        #region Event handlers
        /// <summary>
        /// Passes the button event to the dynamic command or adjustment with the specified name.
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="actionParameter"></param>
        /// <param name="deviceButtonEvent"></param>
        public virtual Boolean TryProcessButtonEvent(String actionName, String actionParameter, DeviceButtonEvent2 deviceButtonEvent)
        {
            // Commands are tried before adjustments. The result is false when neither knows the
            // name.
            return this.DynamicCommands.TryProcessButtonEvent(actionName, actionParameter, deviceButtonEvent) ||
                   this.DynamicAdjustments.TryProcessButtonEvent(actionName, actionParameter, deviceButtonEvent);
        }

        public virtual Boolean TryProcessButtonEvent(String actionName, ActionEditorActionParameters actionParameters, DeviceButtonEvent2 deviceButtonEvent)
        {
            return this.ActionEditorCommands.TryProcessButtonEvent(actionName, actionParameters, deviceButtonEvent) ||
                   this.ActionEditorAdjustments.TryProcessButtonEvent(actionName, actionParameters, deviceButtonEvent);
        }

        /// <summary>
        /// Passes the encoder event to the dynamic adjustment with the specified name.
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="actionParameter"></param>
        /// <param name="deviceEncoderEvent"></param>
        public virtual Boolean TryProcessEncoderEvent(String actionName, String actionParameter, DeviceEncoderEvent deviceEncoderEvent)
        {
            return this.DynamicAdjustments.TryProcessEncoderEvent(actionName, actionParameter, deviceEncoderEvent);
        }

        public virtual Boolean TryProcessEncoderEvent(String actionName, ActionEditorActionParameters actionParameters, DeviceEncoderEvent deviceEncoderEvent)
        {
            return this.ActionEditorAdjustments.TryProcessEncoderEvent(actionName, actionParameters, deviceEncoderEvent);
        }

        /// <summary>
        /// Handle the touch event
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="actionParameter"></param>
        /// <param name="deviceTouchEvent"></param>
        /// <returns>True if the command/adjustment is processed, otherwise false</returns>
        public virtual Boolean TryProcessTouchEvent(String actionName, String actionParameter, DeviceTouchEvent deviceTouchEvent)
        {
            return this.DynamicCommands.TryProcessTouchEvent(actionName, actionParameter, deviceTouchEvent) ||
                   this.DynamicAdjustments.TryProcessTouchEvent(actionName, actionParameter, deviceTouchEvent);
        }

        public virtual Boolean TryProcessTouchEvent(String actionName, ActionEditorActionParameters actionParameters, DeviceTouchEvent deviceTouchEvent)
        {
            return this.ActionEditorCommands.TryProcessTouchEvent(actionName, actionParameters, deviceTouchEvent) ||
                   this.ActionEditorAdjustments.TryProcessTouchEvent(actionName, actionParameters, deviceTouchEvent);
        }
        #endregion

        #region Command Folders
        public PluginCommandFolders CommandFolders { get; } = new PluginCommandFolders();

        #endregion

        #region Settings API

        /// <summary>
        /// This event is to be raised when a plugin setting is requested, stored, deleted or listed.
        /// </summary>
        public event EventHandler<PluginSettingRequestEventArgs> PluginSettingRequest;

        /// <summary>
        /// Try to get the setting value for the specified setting name.
        /// </summary>
        /// <param name="settingName">Name of the setting</param>
        /// <param name="settingValue">Output variable for the setting value</param>
        /// <returns>True if the setting exists, otherwise false</returns>
        public Boolean TryGetPluginSetting(String settingName, out String settingValue)
        {
            var requestArgs = new PluginSettingRequestEventArgs(PluginSettingRequestType.Get, this.Name, settingName, null, false);
            // Synchronous: the subscriber fills SettingExists and SettingValue on these args
            // before the call returns. With no subscriber, false is returned.
            this.PluginSettingRequest?.Invoke(this, requestArgs);
            settingValue = requestArgs.SettingExists ? requestArgs.SettingValue : null;
            return requestArgs.SettingExists;
        }

        /// <summary>
        /// Set the setting value for the specified setting name, without an online backup.
        /// </summary>
        /// <param name="settingName">Name of the setting</param>
        /// <param name="settingValue">Setting value to store</param>
        public void SetPluginSetting(String settingName, String settingValue)
        {
            this.SetPluginSetting(settingName, settingValue, false);
        }

        /// <summary>
        /// Set the setting value for the specified setting name, and store it for use with Cloud settings if the <paramref name="backupOnline"/> is set to true.
        /// </summary>
        /// <param name="settingName">Name of the setting</param>
        /// <param name="settingValue">Setting value to store</param>
        /// <param name="backupOnline">If true, it will store a backup copy of the setting(s)</param>
        public void SetPluginSetting(String settingName, String settingValue, Boolean backupOnline)
        {
            // With no subscriber the value is dropped without notice.
            this.PluginSettingRequest?.Invoke(this, new PluginSettingRequestEventArgs(PluginSettingRequestType.Set, this.Name, settingName, settingValue, backupOnline));
        }

        /// <summary>
        /// Delete the setting with the specified setting name.
        /// </summary>
        /// <param name="settingName">Name of the setting</param>
        public void DeletePluginSetting(String settingName)
        {
            this.PluginSettingRequest?.Invoke(this, new PluginSettingRequestEventArgs(PluginSettingRequestType.Delete, this.Name, settingName, null, false));
        }

        /// <summary>
        /// Get a list of all plugin setting names in the plugin.
        /// </summary>
        public String[] ListPluginSettings()
        {
            var requestArgs = new PluginSettingRequestEventArgs(PluginSettingRequestType.List, this.Name, null, null, false);
            this.PluginSettingRequest?.Invoke(this, requestArgs);
            return requestArgs.SettingNames;
        }
        #endregion Settings API

        #region Status API
        /// <summary>
        /// Current status of the plugin.
        /// </summary>
        public PluginStatusMessage PluginStatus { get; private set; }

        /// <summary>
        /// This event fires when PluginStatus has changed.
        /// </summary>
        public event EventHandler<PluginStatusChangedEventArgs> PluginStatusChanged;

        /// <summary>
        /// Set the plugin status and message.
        /// </summary>
        public void OnPluginStatusChanged(PluginStatus status, String message)
        {
            this.OnPluginStatusChanged(status, message, null, null);
        }

        /// <summary>
        /// Set the plugin status, message, supportUrl and supportUrlTitle
        /// </summary>
        public void OnPluginStatusChanged(PluginStatus status, String message, String supportUrl, String supportUrlTitle)
        {
            // PluginStatus is replaced before the event, so handlers that read it see the new
            // status.
            this.PluginStatus = new PluginStatusMessage(this.Name, status, message, supportUrl, supportUrlTitle);
            this.PluginStatusChanged?.Invoke(this, new PluginStatusChangedEventArgs(this.PluginStatus));
        }

        /// <summary>
        /// Set the plugin status, message, supportUrl, supportUrlTitle, extraUrl and extraUrlTitle
        /// </summary>
        public void OnPluginStatusChanged(PluginStatus status,
                                          String message,
                                          String supportUrl,
                                          String supportUrlTitle,
                                          String extraUrl,
                                          String extraUrlTitle)
        {
            this.PluginStatus = new PluginStatusMessage(this.Name, status, message, supportUrl, supportUrlTitle, extraUrl, extraUrlTitle);
            this.PluginStatusChanged?.Invoke(this, new PluginStatusChangedEventArgs(this.PluginStatus));
        }

        /// <summary>
        /// This method should not be used. It becomes obsolete because it does not give the options of adding the additional extra url info.
        /// </summary>
        [Obsolete("Please use overload instead")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnPluginStatusChanged(PluginStatus status, String message, String supportUrl)
        {
            this.OnPluginStatusChanged(status, message, supportUrl, null);
        }
        #endregion Status API

        #region Nested types

        private class ActionEditorInterface : IActionEditorInterface
        {
            private readonly Plugin plugin;

            public ActionEditorInterface(Plugin plugin)
            {
                this.plugin = plugin;
            }

            public void ActionImageChanged(String actionName)
            {
                this.plugin.OnActionImageChanged(actionName, null, true);
            }

            public void AdjustmentValueChanged(String actionName)
            {
                this.plugin.OnAdjustmentValueChanged(actionName, null, true);
            }

            public void AdjustmentValueChanged(String actionName, PluginAdjustmentValue adjustmentValue)
            {
                this.plugin.OnAdjustmentValueChanged(actionName, null, true, adjustmentValue);
            }

            public void ActionStateChanged(String actionName, Int32 actionStateIndex, PluginMultistateDynamicCommandState actionState)
            {
                this.plugin.OnActionStateChanged(actionName, null, actionStateIndex, actionState);
            }

            public void ListboxItemsChanged(String actionName, String listboxName)
            {
                // Raised through the backing field, because an event with explicit add and remove
                // accessors cannot be invoked by its own name. The sender is this interface
                // object, not the plugin.
                this.plugin._actionEditorListboxItemsChangedEventHandler?.Invoke(this, new PluginActionEditorListboxItemsChangedEventArgs(actionName, listboxName));
            }

            public void InvalidateControls(String actionName)
            {
                // As with ListboxItemsChanged, this is raised through the backing field with the
                // interface object as sender.
                this.plugin._actionEditorControlsInvalidatedEventHandler?.Invoke(this, new PluginActionEditorControlsInvalidatedEventArgs(actionName));
            }
        }

        public abstract class PluginDynamicActions<T> : IEnumerable where T : PluginDynamicAction
        {
            private readonly DictionaryNoCase<T> actions = new DictionaryNoCase<T>();

            public IEnumerator GetEnumerator()
            {
                return this.actions.Values.GetEnumerator();
            }

            public void RemoveAllActions()
            {
                this.actions.Clear();
            }

            public virtual void AddAction(T dynamicAction)
            {
                // A second action with the same name, ignoring case, replaces the first without
                // any warning.
                this.actions[dynamicAction.Name] = dynamicAction;
            }

            public IEnumerable<T> GetActions()
            {
                return this.actions.Values;
            }

            public virtual Boolean TryGetAction(String actionName, out T action)
            {
                return this.actions.TryGetValue(actionName, out action);
            }

            public Boolean TryGetParameterValues(String actionName, out PluginActionParameter[] actionParameters)
            {
                if (this.TryGetAction(actionName, out var action) && action.TryGetParameters(out actionParameters))
                {
                    return true;
                }

                actionParameters = null;
                return false;
            }

            public Boolean TryRunCommand(String actionName, String actionParameter)
            {
                if (this.TryRunActionCommand(actionName, actionParameter))
                {
                    return true;
                }

                // A miss is retried with the reset prefix removed, so a reset name runs the
                // command of the action it belongs to. Names without the prefix just return false.
                return PluginAction.TryRemoveResetPrefix(ref actionName) && this.TryRunActionCommand(actionName, actionParameter);
            }

            public Boolean TryProcessButtonEvent(String actionName, String actionParameter, DeviceButtonEvent2 deviceButtonEvent)
            {
                return this.TryGetAction(actionName, out var action) && action.TryProcessButtonEvent(actionParameter, deviceButtonEvent);
            }

            public Boolean TryProcessTouchEvent(String actionName, String actionParameter, DeviceTouchEvent deviceTouchEvent)
            {
                return this.TryGetAction(actionName, out var action) && action.TryProcessTouchEvent(actionParameter, deviceTouchEvent);
            }

            public Boolean TryGetCommandDisplayName(ActionString actionString, PluginImageSize imageSize, out String displayName)
            {
                if (actionString == null || !this.TryGetAction(actionString.ActionName, out var action))
                {
                    displayName = null;
                    return false;
                }

                // For multistate commands the name for the current state is preferred. An empty
                // one falls back to the plain command display name.
                if (action is PluginMultistateDynamicCommand multistateCommand &&
                    multistateCommand.TryGetCommandDisplayName(actionString.ActionParameter, actionString.ActionState, imageSize, out displayName) &&
                    !String.IsNullOrEmpty(displayName))
                {
                    return true;
                }

                return action.TryGetCommandDisplayName(actionString.ActionParameter, imageSize, out displayName);
            }

            public Boolean TryGetCommandLibraryImage(ActionString actionString, out String imageFileName, out String imageLibraryName)
            {
                if (actionString != null && this.TryGetAction(actionString.ActionName, out var action))
                {
                    return action.TryGetCommandLibraryImage(actionString.ActionParameter, out imageFileName, out imageLibraryName);
                }

                imageFileName = null;
                imageLibraryName = null;
                return false;
            }

            public Boolean TryGetCommandImage(ActionString actionString, PluginImageSize imageSize, out BitmapImage image)
            {
                if (actionString == null || !this.TryGetAction(actionString.ActionName, out var action))
                {
                    image = null;
                    return false;
                }

                // Images follow the same rule: a null state image falls back to the plain command
                // image.
                if (action is PluginMultistateDynamicCommand multistateCommand &&
                    multistateCommand.TryGetCommandImage(actionString.ActionParameter, actionString.ActionState, imageSize, out image) &&
                    image != null)
                {
                    return true;
                }

                return action.TryGetCommandImage(actionString.ActionParameter, imageSize, out image);
            }

            public Boolean TryGetProfileActionData(String actionName, out PluginProfileActionData profileActionData)
            {
                if (this.TryGetAction(actionName, out var action))
                {
                    return action.TryGetProfileActionData(out profileActionData);
                }

                profileActionData = null;
                return false;
            }

            private Boolean TryRunActionCommand(String actionName, String actionParameter)
            {
                return this.TryGetAction(actionName, out var action) && action.TryRunCommand(actionParameter);
            }
        }

        public class PluginDynamicCommands : PluginDynamicActions<PluginDynamicCommand>
        {
        }

        public class PluginDynamicAdjustments : PluginDynamicActions<PluginDynamicAdjustment>
        {
            /// <summary>
            /// Maps reset action names to their adjustment, so a lookup by a reset name finds the
            /// adjustment itself.
            /// </summary>
            private readonly DictionaryNoCase<PluginDynamicAdjustment> resetActions = new DictionaryNoCase<PluginDynamicAdjustment>();

            public override void AddAction(PluginDynamicAdjustment dynamicAction)
            {
                base.AddAction(dynamicAction);
                if (dynamicAction.HasReset)
                {
                    this.resetActions[dynamicAction.GetResetActionName()] = dynamicAction;
                }
            }

            public override Boolean TryGetAction(String actionName, out PluginDynamicAdjustment action)
            {
                // Real names take precedence over reset names.
                return base.TryGetAction(actionName, out action) || this.resetActions.TryGetValue(actionName, out action);
            }

            public Boolean TryApplyAdjustment(String actionName, String actionParameter, Int32 diff)
            {
                if (this.TryGetAction(actionName, out var action))
                {
                    // The adjustment's own result is ignored. Finding the action counts as
                    // applied, so the plugin's ApplyAdjustment is never reached for a known
                    // dynamic adjustment.
                    action.TryApplyAdjustment(actionParameter, diff);
                    return true;
                }

                return false;
            }

            public Boolean TryProcessEncoderEvent(String actionName, String actionParameter, DeviceEncoderEvent deviceEncoderEvent)
            {
                return this.TryGetAction(actionName, out var action) && action.TryProcessEncoderEvent(actionParameter, deviceEncoderEvent);
            }

            public Boolean TryGetAdjustmentDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName)
            {
                if (this.TryGetAction(actionName, out var action))
                {
                    // Returns true for any known adjustment, even when the name it yields is null.
                    // Callers that chain lookups stop here regardless.
                    displayName = action.TryGetAdjustmentDisplayName(actionParameter, imageSize);
                    return true;
                }

                displayName = null;
                return false;
            }

            public Boolean TryGetAdjustmentLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
            {
                if (this.TryGetAction(actionName, out var action) && action.TryGetAdjustmentLibraryImage(actionParameter, out imageFileName, out imageLibraryName))
                {
                    return true;
                }

                imageFileName = null;
                imageLibraryName = null;
                return false;
            }

            public Boolean TryGetAdjustmentImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image)
            {
                if (this.TryGetAction(actionName, out var action) && action.TryGetAdjustmentImage(actionParameter, imageSize, out image))
                {
                    return true;
                }

                image = null;
                return false;
            }

            public Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out PluginAdjustmentValue adjustmentValue)
            {
                if (this.TryGetAction(actionName, out var action) && action.TryGetAdjustmentValue(actionParameter, out adjustmentValue))
                {
                    return true;
                }

                adjustmentValue = null;
                return false;
            }
        }

        public class PluginDynamicButtonPages : PluginDynamicButtonPagesBase<PluginDynamicButtonPage>
        {
        }

        public abstract class PluginDynamicButtonPagesBase<T> : PluginDynamicPages<T> where T : PluginDynamicPageBase
        {
            protected PluginDynamicButtonPagesBase()
            {
            }
        }

        public class PluginDynamicEncoderPages : PluginDynamicPages<PluginDynamicEncoderPage>
        {
            public Boolean TryApplyAdjustment(String actionName, String actionParameter, Int32 diff)
            {
                // The first page that accepts wins.
                foreach (var page in this.GetPages())
                {
                    if (page.TryApplyAdjustment(actionName, actionParameter, diff))
                    {
                        return true;
                    }
                }

                return false;
            }

            public Boolean TryGetAdjustmentDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName)
            {
                foreach (var page in this.GetPages())
                {
                    if (page.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out displayName))
                    {
                        return true;
                    }
                }

                displayName = null;
                return false;
            }

            public Boolean TryGetAdjustmentImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image)
            {
                foreach (var page in this.GetPages())
                {
                    if (page.TryGetAdjustmentImage(actionName, actionParameter, imageSize, out image))
                    {
                        return true;
                    }
                }

                image = null;
                return false;
            }

            public Boolean TryGetAdjustmentLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
            {
                foreach (var page in this.GetPages())
                {
                    if (page.TryGetAdjustmentLibraryImage(actionName, actionParameter, out imageFileName, out imageLibraryName))
                    {
                        return true;
                    }
                }

                imageFileName = null;
                imageLibraryName = null;
                return false;
            }

            public Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out PluginAdjustmentValue adjustmentValue)
            {
                foreach (var page in this.GetPages())
                {
                    if (page.TryGetAdjustmentValueProxy(actionName, actionParameter, out adjustmentValue))
                    {
                        return true;
                    }
                }

                adjustmentValue = null;
                return false;
            }
        }

        public abstract class PluginDynamicPages<T> where T : PluginDynamicPageBase
        {
            private readonly DictionaryNoCase<T> pages = new DictionaryNoCase<T>();

            public Boolean IsEmpty => this.pages.Count == 0;

            public IEnumerable<T> GetPages()
            {
                return this.pages.Values;
            }

            public IEnumerable<T> GetVisiblePages(String modeName)
            {
                return this.pages.Values.Where(page => page.IsVisible && page.IsModeSupported(modeName));
            }

            public Boolean TryGetPage(String pageName, out T page)
            {
                return this.pages.TryGetValue(pageName, out page);
            }

            public virtual void Load(Plugin plugin)
            {
                // Unloads first, so loading again replaces the pages rather than adding to them.
                this.Unload();

                var baseTypeName = typeof(T).FullName;
                // Only public types are scanned.
                var types = plugin.Assembly.GetExportedTypes();
                for (var i = 0; i < types.Length; i++)
                {
                    var type = types[i];
                    if (!type.IsClass || type.IsAbstract || type.IsInterface || !type.IsInheritedFrom(baseTypeName))
                    {
                        continue;
                    }

                    try
                    {
                        Tracer.Trace($"Initializing {this.GetType().Name} page type '{type.FullName}'");

                        if (!(type.CreateInstance() is T page))
                        {
                            continue;
                        }

                        page.Init(plugin, plugin.NativeApi);
                        // Pages whose Load fails under ActionTimeout are not registered.
                        if (!Helpers.TryExecuteBooleanFunc(page.Load, ActionTimeout))
                        {
                            continue;
                        }

                        this.pages.Add(page.Name, page);
                        // The page command replaces an entry of the same name, ignoring case, so a
                        // repeated load registers it again. Page commands are registered with
                        // DeviceType.None.
                        plugin._commandList[page.CommandName] = new PluginAction(true, page.CommandName, page.CommandName, "", "", true, false, null, null, DeviceType.None);

                        if (page is PluginDynamicEncoderPage encoderPage)
                        {
                            // Encoder pages also register their adjustment name as a dial action.
                            plugin._commandList[encoderPage.AdjustmentName] = new PluginAction(false, encoderPage.AdjustmentName, encoderPage.AdjustmentName, "", "", true, false, null, null, DeviceType.None);
                        }
                    }
                    catch (Exception exception)
                    {
                        Tracer.Warning(exception, "Failed to initialize page type '" + type.Name + "'");
                    }
                }
            }

            public virtual void Unload()
            {
                foreach (var pair in this.pages)
                {
                    // Each page's Unload result is not checked. The dictionary is cleared after
                    // the loop, not inside it.
                    Helpers.TryExecuteBooleanFunc(pair.Value.Unload, ActionTimeout);
                }

                this.pages.Clear();
            }

            public Boolean TryRunCommand(String actionName, String actionParameter)
            {
                foreach (var page in this.GetPages())
                {
                    if (page.TryRunCommand(actionName, actionParameter))
                    {
                        return true;
                    }
                }

                return false;
            }

            public Boolean TryGetCommandDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName)
            {
                foreach (var page in this.GetPages())
                {
                    if (page.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName))
                    {
                        return true;
                    }
                }

                displayName = null;
                return false;
            }

            public Boolean TryGetCommandImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image)
            {
                foreach (var page in this.GetPages())
                {
                    if (page.TryGetCommandImage(actionName, actionParameter, imageSize, out image))
                    {
                        return true;
                    }
                }

                image = null;
                return false;
            }

            public Boolean TryGetCommandLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
            {
                foreach (var page in this.GetPages())
                {
                    if (page.TryGetCommandLibraryImage(actionName, actionParameter, out imageFileName, out imageLibraryName))
                    {
                        return true;
                    }
                }

                imageFileName = null;
                imageLibraryName = null;
                return false;
            }
        }

        public class PluginCommandFolders : PluginDynamicPages<PluginCommandFolder>
        {
            public override void Load(Plugin plugin)
            {
                base.Load(plugin);
                // A single shared command-folder action is registered when at least one folder
                // loaded. The parameter selects the folder.
                if (!this.IsEmpty)
                {
                    plugin._commandList[Constants.CommandFolderName] = new PluginAction(true, Constants.CommandFolderName, "Command Folder", "", "", true, false, null, null, DeviceType.None);
                }
            }

            public Boolean TryGetButtonImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image)
            {
                // Only the command-folder action has folder images. The parameter selects the
                // folder by name, ignoring case.
                if (actionName.EqualsNoCase(Constants.CommandFolderName))
                {
                    foreach (var folder in this.GetPages())
                    {
                        if (folder.Name.EqualsNoCase(actionParameter) && folder.TryGetButtonImage(imageSize, out image))
                        {
                            return true;
                        }
                    }
                }

                image = null;
                return false;
            }

            public Boolean TryGetButtonLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName)
            {
                if (actionName.EqualsNoCase(Constants.CommandFolderName))
                {
                    foreach (var folder in this.GetPages())
                    {
                        if (folder.Name.EqualsNoCase(actionParameter) && folder.TryGetButtonLibraryImage(out imageFileName, out imageLibraryName))
                        {
                            return true;
                        }
                    }
                }

                imageFileName = null;
                imageLibraryName = null;
                return false;
            }
        }

        #endregion Nested types
    }
}
