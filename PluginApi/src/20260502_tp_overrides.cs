/*
 * Implements the base class every plugin derives from, together with the nested containers it uses
 * for dynamic actions, dynamic pages and command folders. A plugin is constructed first. The
 * private InternalLoad then wires in the client services, reads the layout and configuration, and
 * creates the command and adjustment queues. TryLoad discovers actions by reflecting over the
 * plugin assembly and registers them in one case-insensitive action dictionary, adding layout
 * items to every mode and sub-mode. Client lookups for parameters, display names, images and
 * adjustment values walk fixed chains of providers, mostly under a timeout, while button presses
 * and dial turns are queued and drained through callbacks. TryUnload stops both queues before
 * tearing everything down and finally saves preferences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zalbevan {
 /// <summary>
 /// Shows the plugin name and the current mode and sub-mode names in the debugger; the
 /// null-conditional operators keep the display working before any mode has been set.
 /// </summary>
 [System.Diagnostics.DebuggerDisplay("Name '{Name}' CurrentMode '{CurrentMode?.Name}' CurrentSubMode '{CurrentSubMode?.Name}'")]
 public abstract class Plugin : IDisposable {
 /// <summary>
 /// Returned by the virtual MaxCommandQueueSize, so a derived plugin changes the command queue
 /// limit by overriding that property; the constant itself is only the base value.
 /// </summary>
 private const Int32 DefaultMaxCommandQueueSize = 5000;
 public const UInt32 DefaultBackgroundColor = 4278190080u;
 public const UInt32 DefaultForegroundColor = 4294967295u;
 public const UInt32 DefaultTextColor = 4294967295u;
 /// <summary>
 /// Created by the first LoadActionEditorActions call and reused on every later reload, so all
 /// action editor actions of this plugin report back through the same context object.
 /// </summary>
 private ActionEditorControlContext actionEditorControlContext;
 /// <summary>
 /// Set to true before the account loop in CreateMetadataAccounts runs, so declarative accounts are
 /// attempted at most once per plugin instance, even when TryLoad runs again or a definition fails.
 /// </summary>
 private Boolean metadataAccountsCreated;
 /// <summary>
 /// Guards Dispose(Boolean) so the client application is released only on the first call; later
 /// calls do nothing.
 /// </summary>
 private Boolean disposed;
 /// <summary>
 /// Built lazily by AddDynamicAction and shared by all dynamic actions; it stays null until the
 /// first dynamic action is added, which is why CreateDynamicAction can pass null to Init.
 /// </summary>
 private PluginDynamicActionContext dynamicActionContext;
 /// <summary>
 /// Created in InternalLoad with ProcessCommandQueue as its drain callback; EnqueueCommand and
 /// TryUnload both require it to exist.
 /// </summary>
 private PluginCommandQueue pluginCommandQueue;
 /// <summary>
 /// Created in InternalLoad with ProcessAdjustmentQueue as its drain callback and the size and lag
 /// from the virtual properties; EnqueueAdjustment and TryUnload require it.
 /// </summary>
 private PluginAdjustmentQueue pluginAdjustmentQueue;
 /// <summary>
 /// Holds every registered action keyed by name with OrdinalIgnoreCase, so "Mute" and "mute" are
 /// one key; the nested page and folder containers write to it directly while loading.
 /// </summary>
 private readonly Dictionary<String, PluginAction> pluginActionsDictionary = new Dictionary<String, PluginAction>(StringComparer.OrdinalIgnoreCase);
 /// <summary>
 /// Filled by LoadActionEditorActions and emptied by UnloadActionEditorActions; commands are looked
 /// up here before ActionEditorAdjustments everywhere in this class.
 /// </summary>
 public ActionEditorCommandCollection ActionEditorCommands { get; } = new ActionEditorCommandCollection();
 public ActionEditorAdjustmentCollection ActionEditorAdjustments { get; } = new ActionEditorAdjustmentCollection();
 /// <summary>
 /// Raised by ActionEditorControlContext.ListboxItemsChanged, with the context object, not the
 /// plugin, as the sender.
 /// </summary>
 public event EventHandler<PluginActionEditorListboxItemsChangedEventArgs> ActionEditorListboxItemsChanged;
 /// <summary>
 /// Raised by ActionEditorControlContext.InvalidateControls, again with the context object as the
 /// sender.
 /// </summary>
 public event EventHandler<PluginActionEditorControlsInvalidatedEventArgs> ActionEditorControlsInvalidated;
 /// <summary>
 ///     Creates the plugin and its basic services.
 /// </summary>
 public Plugin() {
  // Derives the plugin name from the concrete type name with every occurrence of "Plugin" removed,
  // so a class named MixerPlugin becomes Mixer; the log, info and status all use it.
  var type = this.GetType();
  this.Name = type.Name.Replace("Plugin", "");
  this.Log = new PluginLogFile(this.Name);
  // The assembly that defines the derived type; discovery of action editor actions, dynamic
  // actions, pages and resource files all scans this assembly.
  this.Assembly = System.Reflection.Assembly.GetAssembly(type);
  this.AssemblyFilePath = this.Assembly.GetFilePathName();
  Tracer.Trace($"Creating plugin '{this.Name}' from assembly '{this.Assembly?.FullName}'");
  // Provisional info built from the name alone; LoadConfiguration and then LoadConfiguration2
  // replace it during InternalLoad.
  this.Info = new PluginInfo(this.Name, this.Name.MakeDisplayName());
  this.PluginEvents = new PluginEventSender(this);
  this.PluginPackage = new PluginPackage();
  // Sets an initial normal status with an empty message so PluginStatus is already non-null when
  // construction finishes.
  this.OnPluginStatusChanged(global::Zalbevan.PluginStatus.Normal, "");
 }
 /// <summary>
 ///     Gets an action editor action.
 /// </summary>
 /// <param name="actionName">The action's name.</param>
 /// <returns>The action.</returns>
 public ActionEditorAction GetActionEditorAction(System.String actionName) {
  // Delegates to TryGetActionEditorAction and turns a miss into a traced warning and a null
  // result.
  if (this.TryGetActionEditorAction(actionName, out var actionEditorAction)) {
   return actionEditorAction;
  }
  Tracer.Warning($"{this.Name}.{actionName} is not an action editor action");
  return null;
 }
 /// <summary>
 ///     Tries to get an action editor action.
 /// </summary>
 /// <param name="actionName">The action's name.</param>
 /// <param name="actionEditorAction">The action editor action.</param>
 /// <returns>True if action was found, false otherwise.</returns>
 public Boolean TryGetActionEditorAction(System.String actionName, out ActionEditorAction actionEditorAction) {
  // Commands are searched before adjustments, so if both collections held the same name the
  // command would win; the casts give both branches of the conditional a common type.
  actionEditorAction = this.ActionEditorCommands.TryGetAction(actionName, out var actionEditorCommand)
   ? (ActionEditorAction)actionEditorCommand
   : (this.ActionEditorAdjustments.TryGetAction(actionName, out var actionEditorAdjustment) ? (ActionEditorAction)actionEditorAdjustment : null);
  return actionEditorAction != null;
 }
 /// <summary>
 ///     Loads all <see cref="ActionEditorCommand" /> and <see cref="ActionEditorAdjustment" /> implementations
 ///     from the plugin assembly.
 /// </summary>
 private void LoadActionEditorActions() {
  // Keeps an existing context across reloads instead of creating a new one, so actions loaded at
  // different times share it.
  this.actionEditorControlContext = this.actionEditorControlContext ?? new ActionEditorControlContext(this);
  // Both collections are emptied first so a repeated load starts from nothing rather than adding
  // to entries from an earlier load.
  this.ActionEditorCommands.Clear();
  this.ActionEditorAdjustments.Clear();
  var actionEditorActionName = typeof(ActionEditorAction).FullName;
  Tracer.Verbose("Enumerating action editor action implementations");
  // Every concrete class in the plugin assembly that derives from ActionEditorAction, matched by
  // full type name, is instantiated in turn.
  foreach (var type in this.Assembly.EnumerateConcreteClasses(actionEditorActionName)) {
   try {
    Tracer.Verbose($"Instantiating {this.GetType().Name} instance of {type.FullName}");
    var action = type.CreateInstance() as ActionEditorAction;
    // A failed creation or cast leaves null, which is logged and skipped without touching any
    // collection.
    if (action == null) {
     Tracer.Warning($"Failed to create instance of {type.FullName}");
     continue;
    }
    // Initialize runs before Load so that Load can already use the plugin and the control context.
    action.Initialize(this, this.actionEditorControlContext);
    // Load is invoked by name under PluginAction.DefaultTimeout; unless it reports success the
    // action is dropped and is registered nowhere, neither in a collection nor in the action
    // dictionary.
    if (!action.TryInvokeMethodWithTimeout("Load", PluginAction.DefaultTimeout)) continue; // okay, not to load it
    // Commands and adjustments go into their own collections; an action that is neither still
    // reaches the action dictionary below.
    var command = action as ActionEditorCommand;
    if (command != null) this.ActionEditorCommands.AddAction(command);
    else {
     var adjustment = action as ActionEditorAdjustment;
     if (adjustment != null) {
      this.ActionEditorAdjustments.AddAction(adjustment);
      // An adjustment with a reset gets a separate reset action registered under
      // GetResetActionName, named by ResetCommandDisplayName or, when that is null, by
      // GetResetDisplayName.
      if (adjustment.HasReset) {
       var adjustmentResetAction = adjustment.CreateResetAction(adjustment.GetResetActionName(), adjustment.ResetCommandDisplayName ?? adjustment.GetResetDisplayName());
       this.AddAction(adjustmentResetAction, addLayoutItems: true);
      }
     }
    }
    // Registering with addLayoutItems true also adds a layout item to every mode and sub-mode: the
    // button layout for commands, the encoder layout for adjustments.
    this.AddAction(action, addLayoutItems: true);
   } catch (Exception ex) {
    Tracer.Warning(ex, $"Failed to create instance of {type.Name}");
   }
  }
 }
 /// <summary>
 ///     Unloads all <see cref="ActionEditorCommand" /> and <see cref="ActionEditorAdjustment" />
 ///     implementations from the plugin assembly.
 /// </summary>
 private void UnloadActionEditorActions() {
  Tracer.Verbose("Unregistering action editor actions");
  // Commands are unloaded before adjustments; each collection is emptied only after all of its
  // actions were processed.
  this.UnloadActionEditorActions(this.ActionEditorCommands);
  this.UnloadActionEditorActions(this.ActionEditorAdjustments);
 }
 private void UnloadActionEditorActions<T>(ActionEditorActionCollection<T> actions) where T : ActionEditorAction {
  // Per action the order is: remove it from the dictionary and every layout, call its Unload under
  // the default timeout, then Terminate; a failure in one action is logged and the loop continues.
  foreach (var action in actions.GetActions()) {
   try {
    this.RemoveAction(action.Name);
    action.TryInvokeMethodWithTimeout("Unload", PluginAction.DefaultTimeout);
    action.Terminate();
   } catch (Exception ex) {
    Tracer.Warning(ex, "Failed to unregister action editor action " + action.Name);
   }
  }
  // Cleared after the loop rather than inside it, so the enumeration of GetActions is not
  // disturbed while it runs.
  actions.Clear();
 }
 /// <summary>
 ///     Returns all the parameter values for the action with the specified name. This method
 ///     enables a plugin to define a dynamic parameter set. Alternatively you can enumerate
 ///     <see cref="PluginAction.Parameters" />.  Return null or empty array to use the default parameters.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <returns>An array of <see cref="PluginActionParameter" />.</returns>
 public virtual PluginActionParameter[] GetActionParameterValues(String actionName) {
  // The base returns null, which makes GetActionParameters fall back to GenericActions for this
  // action.
  return null;
 }
 /// <summary>
 ///     Safely calls <see cref="GetActionParameterValues(String)" />.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <returns>An array of <see cref="PluginActionParameter" />.</returns>
 private PluginActionParameter[] GetActionParameterValuesSafe(String actionName) {
  // Any failure inside the override is turned into null here, so an override that throws behaves
  // like one that returned no parameters.
  if (Helpers.TryExecuteFunc<PluginActionParameter[]>(() =>  GetActionParameterValues(actionName) , out var actionParameterValues)) {
   // Okay, return the result
   return actionParameterValues;
  }
  // Some error occured
  Tracer.Error($"Exception caught in {this.Name}.GetActionParameterValues(\"{actionName}\")");
  return null;
 }
 /// <summary>
 ///     Gets the parameters for the action with the specified name and device type.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="deviceType">The device type filter, defaults to <see cref="DeviceType.All" />.</param>
 /// <returns>An array of <see cref="PluginActionParameter" />, possibly empty if the action has no parameters.</returns>
 public PluginActionParameter[] GetActionParameters(String actionName, DeviceType deviceType = DeviceType.All) {
  // Check for a reset action
  if (PluginAction.IsResetAction(actionName)) {
   // Ignore the action asigned and use its base action
   return this.GetActionParameters(actionName?.Substring(PluginAction.ResetPrefix.Length), DeviceType.All);
  }
  // The test folder command uses the folders as its parameters
  if (actionName.EqualsNoCase(PluginCommandFolder.TestFolderCommandName)) {
   // For the test folder command each loaded command folder serves as one parameter, so the
   // parameter list offers one entry per folder.
   return this.CommandFolders.GetPages().ToArray();
  }
  // Ask all 'dynamic' action implementations for their parameters, and if none are supported,
  // call the derived plugin implementation GetActionParameterValues(actionName) an return that.
  // If no parameter values, return GenericActions.GetActionParameters(action)
  if (!this.DynamicCommands.TryGetParameterValues(actionName, out var actionParameters) &&
   !this.DynamicAdjustments.TryGetParameterValues(actionName, out actionParameters)) {
   // Reached only when neither dynamic collection has the action with parameters; the plugin's
   // override is asked next and GenericActions only when that yields null.
   actionParameters = this.GetActionParameterValuesSafe(actionName)
    ?? GenericActions.GetActionParameters(actionName);
  }
  // Short circuit for null or empty actionParam
  if (actionParameters.IsNullOrEmpty()) {
   // Null and empty both become an empty array, so callers never receive null from this method.
   return System.Array.Empty<PluginActionParameter>();
  }
  // Apply filtering if necessary
  var osType = Helpers.GetOperatingSystem();
  // Parameters unsupported on the current operating system are always removed; the device filter
  // is added only for a specific device type, so DeviceType.All keeps parameters for every device.
  var parameters = actionParameters.Where(a => a.IsOsSupported(osType));
  if (deviceType != DeviceType.All) {
   parameters = parameters.Where((a) => a.IsDeviceSupported(deviceType));
  }
  // ToArray evaluates the lazy filters once and hands back an independent array.
  return parameters.ToArray();
 }
 /// <summary>
 ///     Gets the specified action parameter value with the specified name. This method can be used to dynamically
 ///     override the derived implementation.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="parameterValue">The parameter value of the action.</param>
 /// <returns></returns>
 public virtual PluginActionParameter GetActionParameterValue(String actionName, String parameterValue) {
  // The base returns null so that GetActionParameter moves on to the full parameter list.
  return null;
 }
 /// <summary>
 ///     Gets the specified action parameter with the specified name.
 /// </summary>
 /// <param name="actionName">The name of the action to look up.</param>
 /// <param name="parameterValue">The value of the action parameter.</param>
 /// <returns>The action parameter or null if not found.</returns>
 public PluginActionParameter GetActionParameter(String actionName, String parameterValue) {
  // Check for test folder
  if (actionName.EqualsNoCase(PluginCommandFolder.TestFolderCommandName)) {
   // A matching folder is returned directly as the parameter; if no folder has that name, the
   // normal lookup below still runs.
   if (this.CommandFolders.TryGetPage(parameterValue, out var folder)) return folder;
  }
  // First ask for the plugin defined parameter values
  var parameter = this.GetActionParameterValue(actionName, parameterValue)
   // Then the generic value collection
   ?? this.GetActionParameters(actionName, DeviceType.All)?.FirstOrDefault(a => a.Value.EqualsNoCase(parameterValue))
   // Then the generic actions
   ?? GenericActions.GetActionParameter(actionName, parameterValue);
  // Null only when the override, the filtered parameter list matched on Value case-insensitively,
  // and GenericActions all miss.
  return parameter;
 }
 /// <summary>
 ///     Gets the specified action parameter with the specified name.
 /// </summary>
 /// <param name="actionName">The name of the action to look up.</param>
 /// <param name="parameterValue">The value of the action parameter.</param>
 /// <param name="actionParameter">Out parameter for the action.</param>
 /// <returns>True if a value found, false otherwise.</returns>
 public Boolean TryGetActionParameter(String actionName, String parameterValue, out PluginActionParameter actionParameter) {
  // Found means GetActionParameter returned a non-null parameter; no other check is made.
  actionParameter = this.GetActionParameter(actionName, parameterValue);
  return actionParameter != null;
 }
 /// <summary>
 ///     Returns all the distinct action parameter group names for the action with the specified name. This method enables
 ///     a plugin to define group names to be shown in the action list popup.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <returns>An array group names; alternatively return null or an empty array.</returns>
 public virtual String[] GetActionParameterGroups(String actionName) {
  // Uses the parameters for all devices; the result contains null when some parameters have no
  // group, and Distinct compares group names case-sensitively.
  var actionParameters = this.GetActionParameters(actionName);
  return actionParameters?.Select(a => a.GroupName).Distinct().ToArray();
 }
 /// <summary>
	///     Queries the group of parameters (<see cref="PluginActionParameter" />) for an action.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="groupName">The name of the group to query.</param>
 /// <returns>A collection of action parameters in the group.</returns>
 /// <remarks>This method can be used to override parameters for an action dynamically.</remarks>
 public virtual PluginActionParameter[] GetActionParameterValues(String actionName, String groupName) {
  var parameters = this.GetActionParameters(actionName);
  // GetActionParameters returns an empty array rather than null, so with the base implementation
  // this branch does not trigger.
  if (parameters == null) {
   return null;
  }
  // Group names are compared case-insensitively here, unlike the Distinct in
  // GetActionParameterGroups.
  return parameters.Where(a => a.GroupName.EqualsNoCase(groupName)).ToArray();
 }
 /// <summary>
 ///     Tries to get profile action data for given action.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="profileActionData">Returned <see cref="PluginProfileActionData" />, null if not found.</param>
 /// <returns>True if <see cref="PluginDynamicAction" /> of required type exists.</returns>
 public Boolean TryGetProfileActionData(String actionName, out PluginProfileActionData profileActionData) {
  // Dynamic commands are asked first; dynamic adjustments only when the commands report false, and
  // the adjustment result then sets the out value.
  return this.DynamicCommands.TryGetProfileActionData(actionName, out profileActionData) ||
   this.DynamicAdjustments.TryGetProfileActionData(actionName, out profileActionData);
 }
 /// <summary>
 ///     Gets an array containing all available actions that are supported by all devices.
 /// </summary>
 /// <returns>An array <see cref="PluginAction" />.</returns>
 public PluginAction[] GetActions() {
  // A snapshot copy, so callers may add or remove actions while holding the array.
  return this.pluginActionsDictionary.Values.ToArray();
 }
 /// <summary>
 ///     Gets an array containing all available actions for the specified device type.
 /// </summary>
 /// <param name="deviceType">The device type filter.</param>
 /// <returns>An array <see cref="PluginAction" />.</returns>
 public PluginAction[] GetActions(DeviceType deviceType) {
  // Uses ApplyDeviceFilter with its default, so profile actions are left out here although
  // GetActions() without arguments includes them.
  return this.ApplyDeviceFilter(this.pluginActionsDictionary.Values, deviceType)
   .ToArray();
 }
 /// <summary>
 ///     Tries to get action with the specified name.
 /// </summary>
 /// <param name="actionName">The name of the action to get.</param>
 /// <param name="action">The action or null if not found.</param>
 /// <returns>True if action found, false otherwise.</returns>
 public Boolean TryGetAction(String actionName, out PluginAction action) {
  // Case-insensitive lookup through the dictionary comparer; a null name makes Dictionary throw
  // ArgumentNullException.
  return this.pluginActionsDictionary.TryGetValue(actionName, out action);
 }
 /// <summary>
 ///     Gets action with the specified name.
 /// </summary>
 /// <param name="actionName">The name of the action to get.</param>
 /// <returns>The action or null if not found.</returns>
 public PluginAction GetAction(String actionName) {
  return this.TryGetAction(actionName, out var action) == false ? null : action;
 }
 /// <summary>
 ///     Enumerates all of the plugin's actions.
 /// </summary>
 /// <returns>The actions.</returns>
 public IEnumerable<PluginAction> EnumerateActions() {
  // Returns the live value collection, not a copy; adding or removing actions while a caller
  // enumerates it makes the enumerator throw.
  return this.pluginActionsDictionary.Values;
 }
 /// <summary>
 ///     Check if a given action is available in the plugin.
 /// </summary>
 /// <param name="actionName"></param>
 /// <returns>True if valid action.</returns>
 public Boolean HasAction(String actionName) {
  // Case-insensitive, so a name differing only in letter case counts as present.
  return this.pluginActionsDictionary.ContainsKey(actionName);
 }
 /// <summary>
 ///     Enumerates the names of all of the plugin's actions.
 /// </summary>
 /// <returns>The names.</returns>
 public IEnumerable<String> EnumerateActionNames() {
  // Live key collection, with the same enumeration rule as EnumerateActions.
  return this.pluginActionsDictionary.Keys;
 }
 /// <summary>
 ///     Enumerates the names of the plugin's actions that are or are not profile actions.
 /// </summary>
 /// <param name="isProfileAction">True for profile actions, false for non-profile actions</param>
 /// <returns></returns>
 public IEnumerable<String> EnumerateActionNames(Boolean isProfileAction) {
  // Iterator method: the filter runs lazily each time the result is enumerated, against the
  // dictionary as it is at that moment.
  foreach (var action in this.pluginActionsDictionary.Values) {
   if (action.IsProfileAction != isProfileAction) continue;
   yield return action.Name;
  }
 }
 /// <summary>
 ///     Determines whether an action should be unassigned as a result
 ///     of the plugin being unloaded.
 /// </summary>
 /// <remarks>
 ///     <para>
 ///     Normally an action becomes unassigned if the plugin responsible
 ///     for managing the action is <see cref="PluginState.Dormant" />,
 ///     however certain plugin implementations need to control which
 ///     actions remain assigned (green) during that period in order to
 ///     gracefully give the user the ability to re-load the plugin without
 ///     destroying their assignments.
 ///     </para>
 ///     <para>
 ///     The base implementation handles the simple case of an "action string"
 ///     containing no action parameter. If it's not an explicitly handled
 ///     case, the base impementation returns false.
 ///  </para>
 /// </remarks>
 /// <param name="actionName">The fully-qualified action name.</param>
 /// <param name="modeName">The name of the associated profile mode.</param>
 /// <returns>
 ///     True if the action should be unassigned, false if the
 ///     action should remain assigned.
 /// </returns>
 public Boolean ShouldActionBeUnassigned(String actionName, String modeName) {
  // A null or empty action string has nothing to keep assigned.
  if (String.IsNullOrEmpty(actionName)) {
   return true;
  }
  // Splits the fully-qualified string into plugin name, action name and optional parameter for the
  // checks below.
  var actionString = new ActionString(actionName);
  // An action owned by another plugin is always reported as to be unassigned.
  if (!actionString.PluginName.EqualsNoCase(this.Name)) {
   return true;
  }
  // Reset actions don't have a corresponding (i.e. non-prefixed) action
  if (actionString.ActionName.EqualsNoCase(PluginAction.ResetPrefix)) {
   return true;
  }
  // An action this plugin does not know is kept assigned, the result being false.
  if (!this.TryGetAction(actionString.ActionName, out var action)) {
   return false;
  }
  // An action that exists but does not support the given mode is also kept assigned.
  if (!action.IsModeSupported(modeName)) {
   return false;
  }
  // A known, mode-supported action where neither the string nor the action has a parameter is
  // unassigned.
  if (!actionString.HasParameter && !action.HasParameter) {
   return true;
  }
  // When both sides have a parameter, the action is unassigned only if that parameter no longer
  // resolves through GetActionParameter; a parameter that still resolves keeps the assignment.
  if (actionString.HasParameter && action.HasParameter) {
   return this.GetActionParameter(actionString.ActionName, actionString.ActionParameter) == null;
  }
  // Mismatched cases, where only one of the string and the action has a parameter, keep the
  // assignment.
  return false;
 }
 /// <summary>
 ///     Adds a new action to the plugin.
 /// </summary>
 /// <param name="action">The action to add.</param>
 /// <param name="addLayoutItems">True to automatically add items to the layout.</param>
 public void AddAction(PluginAction action, Boolean addLayoutItems) {
  // Wraps the single action in an array so both entry points share AddActions and its layout
  // handling.
  this.AddActions(new PluginAction[] { action }, addLayoutItems);
 }
 /// <summary>
 ///     Adds new actions to the plugin.
 /// </summary>
 /// <param name="actions">The actions to add.</param>
 /// <param name="addLayoutItems">True to automatically add items to the layout.</param>
 public void AddActions(IEnumerable<PluginAction> actions, Boolean addLayoutItems) {
  // Add as individual actions
  this.pluginActionsDictionary.AddRange(actions, n => n.Name);
  // Layout
  if (addLayoutItems) {
   // Commands
   addLayout(true, DeviceControlType.Button);
   // Adjustments
   addLayout(false, DeviceControlType.Encoder);
  }
  // Local helper that runs once for commands with the button layout and once for adjustments with
  // the encoder layout, adding one batch of items to every mode and each of its sub-modes.
  void addLayout(Boolean isCommand, DeviceControlType deviceControlType) {
   var layoutItems = new List<PluginModeLayoutItem>();
   foreach (var action in actions) {
    // Actions of the other kind are skipped, so a mixed batch is split between the two layouts.
    if (action.IsCommand != isCommand) continue;
    // Each item carries only the action name; the null parameter and empty control arrays mean
    // nothing is bound to a device control yet.
    layoutItems.Add(new PluginModeLayoutItem(action.Name, null, System.Array.Empty<DeviceControl>(), System.Array.Empty<DeviceControl>()));
   }
   // When the batch holds no action of this kind, the mode walk is skipped entirely.
   if (layoutItems.Count == 0) {
    return;
   }
   // Requires Modes to be non-null; InternalLoad guarantees at least a default mode when the
   // layout declared none.
   var modes = this.Modes;
   for (var i = 0; i < modes.Length; ++i) {
    var mode = modes[i];
    // Sub-modes receive the same items as their parent mode, so the action appears in every layout
    // of the plugin.
    mode.AddLayoutItems(deviceControlType, layoutItems);
    var subModes = mode.GetSubModes();
    for (var j = 0; j < subModes.Length; ++j) {
     subModes[j].AddLayoutItems(deviceControlType, layoutItems);
    }
   }
  }
 }
 /// <summary>
 ///     Removes the action from the plugin.
 /// </summary>
 /// <param name="actionName"></param>
 public void RemoveAction(String actionName) {
  // Unknown names are ignored, so removing the same action twice does nothing the second time.
  if (this.pluginActionsDictionary.ContainsKey(actionName)) {
   // The layout type is chosen from the stored action: commands are removed from the button
   // layout, adjustments from the encoder layout.
   var deviceControlType = this.pluginActionsDictionary[actionName].IsCommand ? DeviceControlType.Button : DeviceControlType.Encoder;
   // Remove from layout
   var modes = this.Modes;
   for (var i = 0; i < modes.Length; ++i) {
    var mode = modes[i];
    // Mirrors AddActions: the item is removed from each mode and from each of its sub-modes before
    // the action leaves the dictionary.
    mode.RemoveLayoutItem(deviceControlType, actionName);
    var subModes = mode.GetSubModes();
    for (var j = 0; j < subModes.Length; ++j) {
     subModes[j].RemoveLayoutItem(deviceControlType, actionName);
    }
   }
   // Remove action
   this.pluginActionsDictionary.Remove(actionName);
  }
 }
 /// <summary>
 ///     Removes all assigned actions from the plugin.
 /// </summary>
 public void ClearActions() {
  // Keys are copied to an array first because RemoveAction changes the dictionary, which would
  // invalidate a live key enumeration.
  var actions = this.pluginActionsDictionary.Keys.ToArray();
  for (var i = 0; i < actions.Length; ++i) {
   var action = actions[i];
   this.RemoveAction(action);
  }
 }
 /// <summary>
 ///     Gets the display name for the action or null if unsupported.
 /// </summary>
 /// <param name="actionString">The action containing its name and parameter.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <returns>The display name.</returns>
 public String GetActionDisplayName(ActionString actionString, PluginImageSize imageSize = PluginImageSize.None) {
  // A null action string yields null rather than an exception.
  if (actionString == null) {
   return null;
  }
  // If language-dependent action string exists, return it
  if (imageSize != PluginImageSize.None) {
   // The no-action and no-action-reset strings get the fixed label only when a size is requested;
   // with PluginImageSize.None they take the normal lookup path.
   if (actionString.IsNoAction() || actionString.IsNoActionReset()) return "No Action";
   // Configured strings keyed by name, parameter and size take priority when present; a null
   // Configuration2 skips this step.
   var sParam = this.Configuration2?.ActionStrings.GetString(actionString.ActionName, actionString.ActionParameter, imageSize);
   if (!String.IsNullOrEmpty(sParam)) return sParam;
  }
  var actionName = actionString.ActionName;
  var actionParameter = actionString.ActionParameter;
  // Display names are produced only for registered actions; any other name yields null.
  if (!this.TryGetAction(actionName, out var action)) return null;
  // Actions without parameters, or calls without a parameter, use the action's own name; reset
  // actions use their reset display name instead.
  if (!action.HasParameter || String.IsNullOrEmpty(actionParameter)) {
   // No action parameter, check for reset action
   if (action.IsResetAction()) return action.GetResetDisplayName();
   return action.DisplayName;
  }
  // First ask if one of the dynamic actions defines the display name
  if (this.DynamicCommands.TryGetCommandDisplayName(actionString, imageSize, out var displayName) ||
   this.DynamicAdjustments.TryGetCommandDisplayName(actionString, imageSize, out displayName) ||
   this.DynamicAdjustments.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out displayName) ||
   this.CommandFolders.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName) ||
   this.DynamicButtonPages.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName) ||
   this.DynamicEncoderPages.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName) ||
   this.DynamicEncoderPages.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out displayName)) {
   // The first provider that reports true supplies the name, in the order dynamic commands,
   // dynamic adjustments, folders, button pages, encoder pages.
   return displayName;
  }
  // If not, query the dynamic actions again with a timeout.
  displayName = null;
  // The same providers are asked again in a different order under PluginAction.DefaultTimeout; a
  // true result counts only when the call finished within the timeout.
  if (this.TryExecuteFunc(() =>  this.CommandFolders.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName) ||
     this.DynamicButtonPages.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName) ||
     this.DynamicEncoderPages.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName) ||
     this.DynamicEncoderPages.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out displayName) ||
     this.DynamicCommands.TryGetCommandDisplayName(actionString, imageSize, out displayName) ||
     this.DynamicAdjustments.TryGetCommandDisplayName(actionString, imageSize, out displayName) ||
     this.DynamicAdjustments.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out displayName), out var timeout)) {
   return displayName;
  }
  // Only a timeout is logged; a call that finished without a name is not.
  if (timeout) {
   Tracer.Error($"Exception caught in {this.Name}.TryGetActionDisplayName(\"{actionName}:{actionParameter}\")");
  }
  // If the above fails, we deduce the display name from its parameter.
  var actionParameterName = this.GetActionParameter(actionName, actionParameter)?.DisplayName;
  // The parameter's own display name is combined with the action through GetFixedDisplayName.
  if (!String.IsNullOrEmpty(actionParameterName)) {
   return action.GetFixedDisplayName(actionParameterName);
  }
  // Last step for compound parameters: everything before the first colon is looked up as a
  // parameter, so "track:3" falls back to the display name of "track"; the earlier empty check
  // guarantees a non-null parameter here.
  var separatorIndex = actionParameter.IndexOf(':');
  if (separatorIndex >= 0) {
   var parameter = this.GetActionParameter(actionName, actionParameter.Substring(0, separatorIndex));
   if (parameter != null) {
    return parameter.DisplayName;
   }
  }
  // Null when every step failed; callers treat this as no display name.
  return null;
 }
 /// <summary>
 /// Raised asynchronously through Helpers.BeginInvoke by OnActionImageChanged.
 /// </summary>
 public event EventHandler<ActionImageChangedEventArgs> ActionImageChanged;
 /// <summary>
 ///     Called by the plugin to notify the client that the image of an action has changed. If
 ///     <paramref name="affectsAllParameters" /> is true, <paramref name="actionParameter" /> is ignored and the image of
 ///     every
 ///     action implied by <paramref name="actionName" /> will be refreshed by the client.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">Name of the parameter of <paramref name="actionName" />.</param>
 /// <param name="affectsAllParameters">True if an action's image does not depend on the action's parameter.</param>
 public void OnActionImageChanged(String actionName, String actionParameter, Boolean affectsAllParameters) {
  // The handler is copied to a local so the null check and the invocation see the same delegate.
  var handler = this.ActionImageChanged;
  if (handler == null) {
   return;
  }
  // When all parameters are affected, the parameter is sent as null so the client refreshes the
  // image for every parameter of the action.
  Helpers.BeginInvoke(handler, this, new ActionImageChangedEventArgs(this.Name, actionName, (affectsAllParameters ? null : actionParameter), affectsAllParameters));
 }
 /// <summary>
 ///     Called by the plugin to notify the client that the image of an action has changed. It is semantically equivalent to
 ///     <c>OnActionImageChanged(name, parameter, this.DoesAffectAllParameters(name, parameter))</c>.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">Name of the parameter of <paramref name="actionName" />.</param>
 protected void OnActionImageChanged(String actionName, String actionParameter) {
  // DoesAffectAllParameters decides the flag: an empty parameter on a parameterized or profile
  // action means all parameters.
  this.OnActionImageChanged(actionName, actionParameter, this.DoesAffectAllParameters(actionName, actionParameter));
 }
 /// <summary>
 /// Raised asynchronously by the OnAdjustmentValueChanged overloads.
 /// </summary>
 public event EventHandler<AdjustmentValueChangedEventArgs> AdjustmentValueChanged;
 /// <summary>
 ///     Called by the plugin to notify the client that the displayed value of an adjustment action
 ///     has changed, causing the client to query <see cref="TryGetAdjustmentValue(String, String, out PluginAdjustmentValue)" />
 ///     for the actions specified by <paramref name="actionName" /> and <paramref name="actionParameter" />.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">Parameter of the action.</param>
 /// <param name="affectsAllParameters">
 ///     True if an action's adjustment value does not depend on the action parameter.
 ///     In this case the plugin-specified <paramref name="actionParameter" /> is interpreted as a wildcard.
 /// </param>
 protected void OnAdjustmentValueChanged(String actionName, String actionParameter, Boolean affectsAllParameters) {
  // Passes a null value, which leaves the client to query TryGetAdjustmentValueProxy itself.
  this.OnAdjustmentValueChanged(actionName, actionParameter, affectsAllParameters, null);
 }
 /// <summary>
 ///     Called by the plugin to notify the client that the displayed value of an adjustment action
 ///     has changed, causing the client to query <see cref="TryGetAdjustmentValue(String, String, out PluginAdjustmentValue)" />
 ///     for the action specified by <paramref name="actionName" /> and <paramref name="actionParameter" />.
 ///     Calling the method is semantically equivalent to
 ///     <c>OnAdjustmentValueChanged(name, parameter, this.DoesAffectAllParameters(name, parameter))</c>.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">Parameter of the action.</param>
 protected void OnAdjustmentValueChanged(String actionName, String actionParameter) {
  // Derives affectsAllParameters from the registered action and sends no value, so the client
  // queries it.
  this.OnAdjustmentValueChanged(actionName, actionParameter, this.DoesAffectAllParameters(actionName, actionParameter), null);
 }
 /// <summary>
 ///     Called by the plugin to notify the client that the displayed value of an adjustment action
 ///     has changed.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">Parameter of the action.</param>
 /// <param name="adjustmentValue">The adjustment value from which to update the adjustment.</param>
 protected void OnAdjustmentValueChanged(String actionName, String actionParameter, PluginAdjustmentValue adjustmentValue) {
  // Sends the given value while deriving the wildcard flag from the action and the parameter.
  this.OnAdjustmentValueChanged(actionName, actionParameter, this.DoesAffectAllParameters(actionName, actionParameter), adjustmentValue);
 }
 /// <summary>
 ///     Called by the plugin to notify the client that the displayed value of an adjustment action
 ///     has changed, causing the client to query <see cref="TryGetAdjustmentValue(String, String, out PluginAdjustmentValue)" />
 ///     for the action specified by <paramref name="actionName" /> and <paramref name="actionParameter" />.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">Parameter of the action.</param>
 /// <param name="affectsAllParameters">
 ///     True if an action's adjustment value does not depend on the action parameter.
 ///     In this case the plugin-specified <paramref name="actionParameter" /> is interpreted as a wildcard.
 /// </param>
 /// <param name="adjustmentValue">The adjustment value from which to update the adjustment.</param>
 protected void OnAdjustmentValueChanged(String actionName, String actionParameter, Boolean affectsAllParameters, PluginAdjustmentValue adjustmentValue) {
  // Same local-copy pattern as in OnActionImageChanged; without a subscriber nothing is sent.
  var handler = this.AdjustmentValueChanged;
  if (handler == null) {
   return;
  }
  // Unlike OnActionImageChanged, the parameter is passed through unchanged even when
  // affectsAllParameters is true.
  Helpers.BeginInvoke(handler, this, new AdjustmentValueChangedEventArgs(this.Name, actionName, actionParameter, affectsAllParameters, adjustmentValue));
 }
 private Boolean DoesAffectAllParameters(String actionName, String actionParameter) {
  // True only when the action is registered, is a profile action or takes a parameter, and no
  // parameter was given: a parameterized action with a null parameter gives true, the same action
  // with "A" gives false, an unknown action always false.
  return this.pluginActionsDictionary.TryGetValue(actionName, out var action) &&
   (action.IsProfileAction || action.HasParameter) &&
   String.IsNullOrEmpty(actionParameter);
 }
 public event EventHandler<ActionStateChangedEventArgs> ActionStateChanged;
 /// <summary>
 ///     Called by the plugin to notify the client that some device state they
 ///     control has changed.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="actionParameter">The action parameter.</param>
 /// <param name="actionStateIndex">The action device state index.</param>
 /// <param name="actionState">The action device state.</param>
 public void OnActionStateChanged(String actionName, String actionParameter, Int32 actionStateIndex, PluginMultistateDynamicCommandState actionState) {
  // Forwards the state index and state with the plugin name attached, asynchronously through
  // Helpers.BeginInvoke.
  Helpers.BeginInvoke(this.ActionStateChanged, this, new ActionStateChangedEventArgs(this.Name, actionName, actionParameter, actionStateIndex, actionState));
 }
 /// <summary>
 ///     Returns a bitmap image for the action with the specified its name. Use this method to dynamically
 ///     override the default derived implementation.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">The action's parameter.</param>
 /// <param name="imageSize">The optional bimtap image size. If <see cref="PluginImageSize.None" />, returns the default size image.</param>
 /// <returns>The bitmap image or null if not found.</returns>
 protected virtual Boolean TryGetActionImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image) {
  // The base has no images, so when no provider supplies one, TryGetActionImageProxy returns
  // false.
  image = null;
  return false;
 }
 /// <summary>
 ///     Tries to get bitmap image for the action with the specified its name. This method should not be overridden.
 /// </summary>
 /// <param name="actionString">The action containing its name and parameter.</param>
 /// <param name="imageSize">The optional bimtap image size.</param>
 /// <param name="image">The bitmap image or null if not found.</param>
 /// <returns>True if the method succeeds, false otherwise.</returns>
 public Boolean TryGetActionImageProxy(ActionString actionString, PluginImageSize imageSize, out BitmapImage image) {
  // A null action string returns false with a null image.
  if (actionString == null) {
   image = null;
   return false;
  }
  // First check for dynamic actions
  BitmapImage actionImage = null;
  var actionName = actionString.ActionName;
  var actionParameter = actionString.ActionParameter;
  // One timed call walks the whole chain and stops at the first provider that reports true; action
  // editor collections are queried by name with a null parameter, and the virtual
  // TryGetActionImage is asked last.
  if (this.TryExecuteFunc(() =>  this.DynamicCommands.TryGetCommandImage(actionString, imageSize, out actionImage) ||
     this.DynamicAdjustments.TryGetAdjustmentImage(actionName, actionParameter, imageSize, out actionImage) ||
     this.DynamicAdjustments.TryGetCommandImage(actionString, imageSize, out actionImage) ||
     this.ActionEditorCommands.TryGetCommandImage(actionString.ActionName, null, imageSize, out actionImage) ||
     this.ActionEditorAdjustments.TryGetAdjustmentImage(actionString.ActionName, null, imageSize, out actionImage) ||
     this.ActionEditorAdjustments.TryGetCommandImage(actionString.ActionName, null, imageSize, out actionImage) ||
     this.CommandFolders.TryGetButtonImage(actionName, actionParameter, imageSize, out actionImage) ||
     this.CommandFolders.TryGetCommandImage(actionName, actionParameter, imageSize, out actionImage) ||
     this.DynamicButtonPages.TryGetCommandImage(actionName, actionParameter, imageSize, out actionImage) ||
     this.DynamicEncoderPages.TryGetAdjustmentImage(actionName, actionParameter, imageSize, out actionImage) ||
     this.DynamicEncoderPages.TryGetCommandImage(actionName, actionParameter, imageSize, out actionImage) ||
     this.TryGetActionImage(actionName, actionParameter, imageSize, out actionImage), out var timeout)) {
   // Okay, return the result
   image = actionImage;
   // actionImage is captured by the lambda and copied to the out parameter only after the timed
   // call reports success.
   return true;
  }
  // A timeout is logged as an error; a plain miss is not.
  if (timeout) {
   // The method timed out
   Tracer.Error($"Exception caught in {this.Name}.TryGetActionImageProxy(\"{actionName}:{actionParameter}\")");
  }
  // Both a miss and a timeout end with a null image and false.
  image = null;
  return false;
 }
 /// <summary>
 ///     Returns a library image file name and its library name for the action with the specified its name. Use this method
 ///     to dynamically
 ///     override the default derived implementation.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">The action's parameter.</param>
 /// <param name="imageFileName">The bimtap image file name or null if not found.</param>
 /// <param name="imageLibraryName">The bimtap image library name or null if not found.</param>
 /// <returns>True if the image is non-null, false otherwise.</returns>
 protected virtual Boolean TryGetActionLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName) {
  // The base has no library images; the proxy then falls back to the configured action images.
  imageFileName = null;
  imageLibraryName = null;
  return false;
 }
 /// <summary>
 ///     Tries to library image file name and its library name for the action with the specified its name. This method should
 ///     not be
 ///     overridden.
 /// </summary>
 /// <param name="actionString">The action containing its name and parameter.</param>
 /// <param name="imageFileName">The bimtap image file name or null if not found.</param>
 /// <param name="imageLibraryName">The bimtap image library name or null if not found.</param>
 /// <returns>True if the image is found, false otherwise.</returns>
 public Boolean TryGetActionLibraryImageProxy(ActionString actionString, out String imageFileName, out String imageLibraryName) {
  // Locals are used because out parameters cannot be captured by the lambda below; they are copied
  // out after the call.
  String fileName = null;
  String libraryName = null;
  if (actionString == null) {
   imageFileName = null;
   imageLibraryName = null;
   return false;
  }
  // First check for dynamic actions
  var actionName = actionString.ActionName;
  var actionParameter = actionString.ActionParameter;
  // Unlike the bitmap lookup, folders and pages are asked first here, then dynamic commands and
  // adjustments, then the virtual override last.
  if (this.TryExecuteFunc(() =>  this.CommandFolders.TryGetButtonLibraryImage(actionName, actionParameter, out fileName, out libraryName) ||
     this.CommandFolders.TryGetCommandLibraryImage(actionName, actionParameter, out fileName, out libraryName) ||
     this.DynamicButtonPages.TryGetCommandLibraryImage(actionName, actionParameter, out fileName, out libraryName) ||
     this.DynamicEncoderPages.TryGetCommandLibraryImage(actionName, actionParameter, out fileName, out libraryName) ||
     this.DynamicEncoderPages.TryGetAdjustmentLibraryImage(actionName, actionParameter, out fileName, out libraryName) ||
     this.DynamicCommands.TryGetCommandLibraryImage(actionString, out fileName, out libraryName) ||
     this.DynamicAdjustments.TryGetCommandLibraryImage(actionString, out fileName, out libraryName) ||
     this.DynamicAdjustments.TryGetAdjustmentLibraryImage(actionName, actionParameter, out fileName, out libraryName) ||
     this.TryGetActionLibraryImage(actionName, actionParameter, out fileName, out libraryName)
   , out var timeout)) {
   // Okay, return the result
   imageFileName = fileName;
   // Both names are copied out together once a provider succeeded within the timeout.
   imageLibraryName = libraryName;
   return true;
  }
  if (timeout) {
   // The method timed out
   Tracer.Error($"Exception caught in {this.Name}.TryGetActionLibraryImageProxy(\"{actionName}:{actionParameter}\")");
  }
  // After a miss or a timeout, the configuration's image table is the fallback, keyed by action
  // name and parameter.
  var libraryImage = this.Configuration2?.ActionImages?.GetImage(actionString.ActionName, actionString.ActionParameter);
  imageFileName = libraryImage?.ImageName;
  imageLibraryName = libraryImage?.ImageLibrary;
  // Success means a non-empty file name; the library name may still be null.
  return String.IsNullOrEmpty(imageFileName) == false;
 }
 /// <summary>
 ///     Returns the display name for the action with the specified its name. Use this method to dynamically override the
 ///     default derived implementation.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">Name of the action parameter.</param>
 /// <param name="imageSize">The action display image size.</param>
 /// <param name="displayName">The action's display name; returns null if no such display name.</param>
 /// <returns></returns>
 protected virtual Boolean TryGetActionDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName) {
  // The base supplies no names, so the proxy's timed lambda falls through to the configured
  // strings.
  displayName = null;
  return false;
 }
 /// <summary>
 ///     Returns the display name for the action with the specified its name. Use this method to dynamically override the
 ///     default derived implementation.
 /// </summary>
 /// <param name="actionString">The action containing its name and parameter.</param>
 /// <param name="imageSize">The action display image size.</param>
 /// <param name="displayName">The action's display name; returns null if no such display name.</param>
 /// <returns>True if the method succeeds, false otherwise.</returns>
 public Boolean TryGetActionDisplayNameProxy(ActionString actionString, PluginImageSize imageSize, out String displayName) {
  // A null action string returns false with a null name.
  if (actionString == null) {
   displayName = null;
   return false;
  }
  // Only registered actions get a name here; unknown names return false without consulting
  // configured strings.
  if (!this.TryGetAction(actionString.ActionName, out var action)) {
   displayName = null;
   return false;
  }
  // First check for dynamic actions
  String name = null;
  // The lambda sets the captured name; the outer condition checks it again so only a non-empty
  // name counts as success.
  if (this.TryExecuteFunc(() =>  {
     // Reset actions are treated like commands even when the registered action is an adjustment.
     var isReset = actionString.IsResetAction();
     // Commands and reset actions ask dynamic commands first, then dynamic adjustments.
     if (action.IsCommand || isReset) {
      if (!this.DynamicCommands.TryGetCommandDisplayName(actionString, imageSize, out name) &&
       !this.DynamicAdjustments.TryGetCommandDisplayName(actionString, imageSize, out name) &&
       isReset) {
       // A reset action with no dynamic name gets the registered action's reset display name.
       name = action.GetResetDisplayName();
      }
     } else {
      // For adjustments the return value is ignored; only whether name ended up non-null matters
      // below.
      this.DynamicAdjustments.TryGetAdjustmentDisplayName(actionString.ActionName, actionString.ActionParameter, imageSize, out name);
     }
     if (name == null) {
      // The virtual override is consulted only while name is still null.
      name = this.TryGetActionDisplayName(actionString.ActionName, actionString.ActionParameter, imageSize, out var dName) ? dName : null;
     }
     // An empty string from a provider counts as failure, so the configured strings below are
     // tried.
     return !String.IsNullOrEmpty(name);
    }, out var timeout) && !String.IsNullOrEmpty(name)) {
   // Okay, return the result
   displayName = name;
   return true;
  }
  if (timeout) {
   // The method timed out
   Tracer.Error($"Exception caught in {this.Name}.TryGetActionDisplayNameProxy(\"{actionString}\")");
  }
  // Fallback after a miss or a timeout: localized strings from the configuration, where a null
  // Configuration2 or ActionStrings gives null and false.
  displayName = this.Configuration2?.ActionStrings?.GetString(actionString.ActionName, actionString.ActionParameter, imageSize);
  return !String.IsNullOrEmpty(displayName);
 }
 /// <summary>
 ///     Returns the value of the adjustment action with the specified name. Use this method to dynamically override the
 ///     default derived implementation.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">The action's parameter.</param>
 /// <param name="adjustmentValue">The action's adjustment value between 0 and 1 (a.k.a. 0% and 100%) inclusive; -1 if none.</param>
 /// <param name="adjustmentValueString">The string representation of the action's adjustment value; null if none.</param>
 /// <returns>Return true if the method succeeds, false otherwise.</returns>
 protected virtual Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out Double adjustmentValue, out String adjustmentValueString) {
  // The base reports -1 and null, which are the values documented for no adjustment value.
  adjustmentValue = -1;
  adjustmentValueString = null;
  return false;
 }
 /// <summary>
 ///     Returns the <see cref="PluginAdjustmentValue" /> of the adjustment action with a specified name.
 ///     Plugin can override the method to dynamically override the default derived implementation.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">Parameter of an action.</param>
 /// <param name="adjustmentValue">The obtained <see cref="PluginAdjustmentValue" />.</param>
 /// <returns>True if getting the value succeeds.</returns>
 protected virtual Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out PluginAdjustmentValue adjustmentValue) {
  // The base reports no value, so the proxy moves on to the numeric overload.
  adjustmentValue = null;
  return false;
 }
 /// <summary>
 ///     Returns the <see cref="PluginAdjustmentValue" /> of the adjustment action with a specified name.
 ///     Called by the client to obtain the action's adjustment value.
 /// </summary>
 /// <param name="actionName">Name of the action.</param>
 /// <param name="actionParameter">Parameter of an action.</param>
 /// <param name="pluginAdjustmentValue">The returned <see cref="PluginAdjustmentValue" /> value.</param>
 /// <returns>True if getting the value succeeds, false otherwise.</returns>
 public Boolean TryGetAdjustmentValueProxy(String actionName, String actionParameter, out PluginAdjustmentValue pluginAdjustmentValue) {
  // Locals, because out parameters cannot be captured by the lambdas below.
  String adjustmentValueString = null;
  PluginAdjustmentValue adjustmentValue = null;
  // Object-valued providers come first: encoder pages, dynamic adjustments, then the override.
  if (this.TryExecuteFunc(() =>  this.DynamicEncoderPages.TryGetAdjustmentValue(actionName, actionParameter, out adjustmentValue) ||
    this.DynamicAdjustments.TryGetAdjustmentValue(actionName, actionParameter, out adjustmentValue) ||
    this.TryGetAdjustmentValue(actionName, actionParameter, out adjustmentValue)
    , out var timeout)) {
   // Okay, return the result
   pluginAdjustmentValue = adjustmentValue;
   return true;
  }
  // Try the numeric version of the method
  if (this.TryExecuteFunc(() =>  this.TryGetAdjustmentValue(actionName, actionParameter, out Double _, out adjustmentValueString), out timeout)) {
   pluginAdjustmentValue = new PluginAdjustmentValue(adjustmentValueString);
   return true;
  }
  if (timeout) {
   // Timed out
   Tracer.Error($"Exception caught in {this.Name}.TryGetAdjustmentValueProxy(\"{actionName}:{actionParameter}\")");
  }
  // Both attempts failed; the client gets null and false.
  pluginAdjustmentValue = null;
  return false;
 }
 /// <summary>
 ///     Returns the library image associated with the specified name.
 /// </summary>
 /// <param name="imageName">Unqualified name of the image.</param>
 /// <param name="imageLibrary">Name of the image library.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <returns></returns>
 protected BitmapImage GetLibraryImage(String imageName, String imageLibrary, PluginImageSize imageSize) {
  // Library images come from the shared PluginImages instance rather than from this plugin's
  // assembly.
  return PluginImages.Instance.GetImage(imageName, imageLibrary, imageSize);
 }
 protected BitmapImage GetLibraryImage(String imageName, String imageLibrary, PluginImageSize imageSize, String languageCode) {
  // Same lookup, additionally selected by language code.
  return PluginImages.Instance.GetImage(imageName, imageLibrary, imageSize, languageCode);
 }
 /// <summary>
 ///     Gets all of the generic actions for when you user creates a generic command.
 /// </summary>
 /// <param name="pluginMode">The plugin mode filter.</param>
 /// <param name="isCommand">True for commands, false for adjustments.</param>
 /// <param name="deviceType">The device type filter.</param>
 /// <returns>An array of <see cref="PluginAction" />.</returns>
 public PluginAction[] GetPluginActions(PluginMode pluginMode, Boolean isCommand, DeviceType deviceType) {
  // A null mode yields an empty array rather than null.
  if (pluginMode == null) {
   return System.Array.Empty<PluginAction>();
  }
  // Filters by kind, mode support and device support; profile actions are not excluded here,
  // unlike in ApplyDeviceFilter.
  var commandsAndAdjustments = this.pluginActionsDictionary.Values.Where(a => a.IsCommand == isCommand &&
    a.IsModeSupported(pluginMode.Name) &&
    a.IsDeviceSupported(deviceType))
   .ToList();
  // Add 'Test folder' and page switching only for commands on all devices
  if (isCommand && deviceType >= DeviceType.All) {
   // Helper commands are added only to command lists whose device type compares at least equal to
   // DeviceType.All; the test folder command also needs at least one loaded folder and is created
   // fresh, outside the action dictionary.
   if (this.CommandFolders.IsEmpty == false) {
    var testFolderCommand = new PluginAction(true, PluginCommandFolder.TestFolderCommandName, "Selects a command folder according to its parameter.", "", "",
     true, false, null, null, DeviceType.All);
    commandsAndAdjustments.Add(testFolderCommand);
   }
   // Page switching helper for testing
   var pageSwitchingCommand = new PluginAction(true, PluginDynamicButtonPage.PageSwitchingCommandName, "Switches one page up/down for testing.", "", "",
    false, false, null);
   // The page switching command is added whenever the condition above holds, independent of
   // folders.
   commandsAndAdjustments.Add(pageSwitchingCommand);
  }
  return commandsAndAdjustments.ToArray();
 }
 private IEnumerable<PluginAction> ApplyDeviceFilter(IEnumerable<PluginAction> actions, DeviceType deviceType, Boolean includeProfileActions = false) {
  // Device support is always required; profile actions pass only when includeProfileActions is
  // true.
  return actions.Where(i => i.IsDeviceSupported(deviceType) && (includeProfileActions ? true : !i.IsProfileAction));
 }
 /// <summary>
 /// Wraps Helpers.TryExecuteFunc with PluginAction.DefaultTimeout and reports separately whether
 /// the call timed out.
 /// </summary>
 private Boolean TryExecuteFunc(Func<Boolean> func, out Boolean timedOut) {
  Boolean result;
  // Timed out?
  timedOut = Helpers.TryExecuteFunc<Boolean>(func, PluginAction.DefaultTimeout, out result) == false;
  // Success needs a completed call and a true result; a call that completed with false returns
  // false with timedOut false, so callers log only real timeouts.
  return timedOut == false && result;
 }
 // Configuration
 /// <summary>
 ///     The configuration the plugin. This setter is protected in case the developer wants overwrite anything.
 ///     Setting the configuration to null will disable some automated features for the plugin, such as displaying
 ///     the plugin name, help URI, copyright, etc.
 /// </summary>
 public PluginConfiguration2 Configuration2 { get;
  // Stays null until LoadConfiguration2 finds the configuration file in the assembly, which is why
  // every reader uses null-conditional access.
  protected set; }
 /// <summary>
 ///     Loads the configuration associated with this plugin (if any), and overwrites the plugin's default configurtion.
 /// </summary>
 protected virtual void LoadConfiguration() {
  // Default plugin info from the assembly attributes
  this.Info = new PluginInfo(this.Name, this.GetAttribute<System.Reflection.AssemblyTitleAttribute>()?.Title ?? this.Name, this.GetAttribute<System.Reflection.AssemblyDescriptionAttribute>()?.Description ?? "",
   this.GetAttribute<System.Reflection.AssemblyCompanyAttribute>()?.Company ?? "",
   this.GetAttribute<System.Reflection.AssemblyCopyrightAttribute>()?.Copyright ?? $"Copyright (c) {DateTime.Now.Year} {this.Info.Author}",
   this.Assembly.GetName().Version.ToString(), "");
  // The layout resource is optional; without it the plugin keeps the assembly-attribute info and
  // sets no modes here.
  var configData = this.ReadResourceFile(ZalbevanConfiguration.FileName);
  if (!String.IsNullOrEmpty(configData)) {
   Tracer.Trace($"No plugin.xml resource found in {this.Name} plugin");
   // Read the layout
   new ZalbevanLayoutConverter().Verify(configData);
   // The layout supplies plugin info, the modes and predeclared actions.
   var layout = new ZalbevanLayout();
   layout.Read(this.Name, configData);
   // Load the plugin info from the plugin.xml resource
   this.Info = new PluginInfo(layout.PluginInfo);
   // The layout must declare at least one mode, because the first mode becomes the current mode.
   this.Modes = layout.PluginModes;
   this.CurrentMode = this.Modes[0];
   // The current sub-mode is the first sub-mode of that mode, or null when it has none.
   this.CurrentSubMode = this.CurrentMode.HasSubModes ? this.CurrentMode.GetSubModes()[0] : null;
   // Layout actions are registered with addLayoutItems false, so no generic layout items are added
   // to the modes.
   this.AddActions(layout.PluginActions, addLayoutItems: false);
  }
  // Overwrite info from assembly info attributes if present.
  this.Info.DisplayName = this.Info.DisplayName ??
   this.GetAttribute<System.Reflection.AssemblyTitleAttribute>()?.Title ??
   this.Name;
  // Each field keeps a non-null value already set, otherwise takes the assembly attribute, then a
  // fixed default: a null description with no AssemblyDescriptionAttribute becomes "".
  this.Info.Description = this.Info.Description ??
   this.GetAttribute<System.Reflection.AssemblyDescriptionAttribute>()?.Description ??
   "";
  this.Info.Author = this.Info.Author ??
   this.GetAttribute<System.Reflection.AssemblyCompanyAttribute>()?.Company ??
   "";
  this.Info.Copyright = this.Info.Copyright ??
   this.GetAttribute<System.Reflection.AssemblyCopyrightAttribute>()?.Copyright ??
   $"Copyright (c) {DateTime.Now.Year} {this.Info.Author}";
  // Version always comes from the assembly name, overriding any layout value.
  this.Info.Version = this.Assembly.GetName().Version.ToString();
  // Homepage has no assembly attribute, so a missing value becomes "".
  this.Info.Homepage = this.Info.Homepage ??
   "";
 }
 private T GetAttribute<T>() {
  // Only attributes declared directly on the assembly are considered; the first match is used.
  var attributes = this.Assembly.GetCustomAttributes(typeof(T), false);
  // A missing attribute gives null, which is why every caller reads the result with
  // null-conditional access; every call here passes an attribute class.
  return (T) (attributes.Length == 0 ? null : attributes[0]);
 }
 /// <summary>
 ///     Loads plugin configuration plugin settings from the registry, if any.
 ///     Otherwise it will try to load defaults from a plugin.config resource file
 /// </summary>
 protected virtual void LoadConfiguration2() {
  // Without the configuration file in the assembly, Configuration2 stays null and Info keeps what
  // LoadConfiguration set.
  if (this.Assembly.FileExists(ZalbevanConfiguration2.FileName) == false) {
   return;
  }
  // Create configuration, try loading from registry. If that fails, load defaults from file
  void CreateConfiguration(PluginConfiguration2 configuration) {
   // Local settings take precedence; defaults are read from the assembly and saved locally only
   // when no local configuration loads.
   if (configuration.LoadLocal() == false) {
    this.LoadDefaultConfiguration2(configuration);
   }
   // Apply default values for unset properties
   configuration.PluginInfo.DisplayName = configuration.PluginInfo.DisplayName ?? this.Info.DisplayName;
   configuration.PluginInfo.Description = configuration.PluginInfo.Description ?? this.Info.Description;
   configuration.PluginInfo.Author = configuration.PluginInfo.Author ?? this.Info.Author;
   configuration.PluginInfo.Copyright = configuration.PluginInfo.Copyright ?? this.Info.Copyright;
   configuration.PluginInfo.Version = configuration.PluginInfo.Version ?? this.Info.Version;
   configuration.PluginInfo.Homepage = configuration.PluginInfo.Homepage ?? this.Info.Homepage;
  }
  // The configuration is created for all device types.
  this.Configuration2 = new PluginConfiguration2(this, DeviceType.All);
  CreateConfiguration(this.Configuration2);
  // Info now refers to the configuration's PluginInfo object, so later changes through Info also
  // change the configuration's info.
  this.Info = this.Configuration2.PluginInfo;
 }
 /// <summary>
 ///     Returns the default plugin configuration as an XML string.
 /// </summary>
 /// <returns>The configuration XML string, or null may not be found.</returns>
 public String GetDefaultConfigurationXml() {
  // Resolves the configuration file in the assembly; ReadResourceFile returns null with a warning
  // when it cannot be found.
  var fileName = this.Assembly.FindFile(ZalbevanConfiguration2.FileName);
  return this.ReadResourceFile(fileName);
 }
 /// <summary>
 ///     Reads the default configuration as a resource file, reads it and saves as local configuration overwriting
 ///     any exiting local settings.
 /// </summary>
 private void LoadDefaultConfiguration2(PluginConfiguration2 configuration) {
  var configData = this.GetDefaultConfigurationXml();
  // The defaults are saved locally right after loading, so on the next load LoadLocal succeeds and
  // this path is skipped.
  configuration.LoadXml(configData);
  configuration.SaveLocal();
 }
 /// <summary>
 ///     Reads a text file from given resource.
 /// </summary>
 /// <param name="fileName">The resource file name.</param>
 /// <returns>The file's contents or null if error.</returns>
 public String ReadResourceFile(String fileName) {
  // The file is looked up inside the plugin assembly; a missing file logs a warning and yields
  // null.
  var file = this.Assembly.FindFile(fileName);
  if (String.IsNullOrEmpty(file)) {
   Tracer.Warning($"No resource file {fileName} found in {this.Name} plugin");
   return null;
  }
  return this.Assembly.ReadTextFile(file);
 }
 /// <summary>
 /// 	Gets the instance of the client's native methods interface.
 /// </summary>
 protected INativeMethods NativeMethods { get;
  private set; }
 /// <summary>
 /// 	Gets the instance of the client's native GUI interface.
 /// </summary>
 protected INativeGui NativeGui { get;
  private set; }
 /// <summary>
 ///     Determines if the integration is enabeld by the user. This will prompt the client to save the
 ///     property value to the registry for future use.
 /// </summary>
 public virtual Boolean IsEnabled { get {
	// The base always reports enabled; derived plugins override this to report otherwise.
	return true;
}
 }
 /// <summary>
 /// 	Gets the instance of the client's native plugin API interface.
 /// </summary>
 public INativeApi NativeApi { get;
  private set; }
 /// <summary>
 /// 	Gets the instance of the client's keyboard events interface.
 /// </summary>
 public KeyboardApi KeyboardApi { get;
  private set; }
 /// <summary>
 ///     Gets control over the inclusion/exclusion of <see cref="KeyboardApi" /> events.
 /// </summary>
 public KeyboardShortcutSettings KeyboardShortcutSettings { get;
  }
 /// <summary>
 /// 	Gets the instance <see cref="ClientApplication" />.
 /// </summary>
 public ClientApplication ClientApplication { get;
  private set; }
 /// <summary>
 ///     Gets the plugin assembly.
 /// </summary>
 public System.Reflection.Assembly Assembly { get; }
 /// <summary>
 ///     Gets the path of the plugin assembly.
 /// </summary>
 public String AssemblyFilePath { get; private set; }
 /// <summary>
 /// 	Gets the name of the plugin.
 /// </summary>
 public String Name { get; protected set; }
 /// <summary>
 /// 	Gets the plugin info.
 /// </summary>
 public PluginInfo Info { get; private set; }
 /// <summary>
 /// 	Gets an array of <see cref="PluginMode" />
 /// </summary>
 public PluginMode[] Modes { get; protected set; }
 /// <summary>
 /// 	Gets the current plugin mode.
 /// </summary>
 public PluginMode CurrentMode { get; protected set; }
 /// <summary>
 /// 	Gets the current plugin sub-mode, null if plugin does not support a sub-mode.
 /// </summary>
 public PluginMode CurrentSubMode { get; protected set; }
 /// <summary>
 ///     Gets the current plugin mode or sub-mode.
 /// </summary>
 public PluginMode CurrentModeOrSubmode {
  // The sub-mode takes precedence when set: with mode A and sub-mode A1 this returns A1, with no
  // sub-mode it returns A.
  get { return this.CurrentSubMode ?? this.CurrentMode; }
 }
 /// <summary>
 /// Raised synchronously from OnModeChanged, only when the mode or sub-mode actually changed.
 /// </summary>
 public event EventHandler<PluginModeChangedEventArgs> ModeChanged;
 /// <summary>
 ///     Gets or sets an enumeration containing supported devices. The default is <see cref="DeviceType.All" />.
 /// </summary>
 public DeviceType SupportedDevices { get; set; } = DeviceType.All;
 /// <summary>
 ///     Gets the <see cref="PluginLocalizationEngine" /> for this plugin.  Can return null if localization files not
 ///     present.
 /// </summary>
 public PluginLocalizationEngine Localization { get; private set; }
 /// <summary>
 ///     Gets whether this plugin is only activated by other plugins and does not appear in the client's plugin UI.
 /// </summary>
 public virtual Boolean IsHiddenPlugin { get {
	return false;
}
 }
 /// <summary>
 ///     Gets whether this plugin is designed to authenticate and send application data through websockets (e.g. OAuth) and
 ///     manage
 ///     its own application.
 /// </summary>
 public virtual Boolean HasNoApplication { get {
	return false;
}
 }
 /// <summary>
 ///     Gets whether this plugin solely uses remote application data (websockets, paired applications, etc) and does not
 ///     use native application data.
 /// </summary>
 public virtual Boolean UsesApplicationApiOnly { get {
	return false;
}
 }
 /// <summary>
 ///     Gets or sets whether the plugin can be unloaded. The value of this property will be set by the plugin manager based
 ///     on
 ///     whether or not the currently installed client version is compatible with legacy plugins.
 /// </summary>
 public Boolean IsUnloadable { get; set; }
 /// <summary>
 ///     Gets whether the plugin can be used as an additional plugin. An additional plugin is defined as a plugin that is
 ///     initially
 ///     loaded the same as all plugins (it is found and is assigned a dedicated thread, similar to an OS process, the client
 ///     and plugin do a handshake process, etc) but instead of being added to the client's list of active plugins it is
 ///     subordinately
 ///     added to another existing plugin.
 /// </summary>
 public Boolean CanBeUsedAsAdditionalPlugin { get {
	// True only for plugins that use the application API only, are not hidden, and for which
	// HasOnlyOneMode returns true.
	return this.UsesApplicationApiOnly && !this.IsHiddenPlugin && this.HasOnlyOneMode();
} }
 /// <summary>
 ///     Gets the instance of the client's <see cref="PluginServiceEvents" /> for the plugin.
 /// </summary>
 public PluginServiceEvents ServiceEvents { get; private set; }
 /// <summary>
 ///     Gets the plugin's <see cref="PluginPreferenceCollection" />.
 /// </summary>
 public PluginPreferenceCollection PluginPreferences { get; } = new PluginPreferenceCollection();
 /// <summary>
 ///     Gets the account definitions declared by this plugin, if any.
 /// </summary>
 public IReadOnlyList<PluginPreferenceAccountDefinition> AccountDefinitions { get; private set; } = System.Array.Empty<PluginPreferenceAccountDefinition>();
 /// <summary>
 ///     Gets the <see cref="PluginEventSender" /> for sending events from the plugin to any activity monitoring implementations.
 /// </summary>
 public PluginEventSender PluginEvents { get; }
 /// <summary>
 ///     Gets the <see cref="PluginLogFile" /> for the plugin.
 /// </summary>
 public PluginLogFile Log { get; }
 /// <summary>
 ///     Gets the <see cref="PluginPackage" /> package manager for the plugin.
 /// </summary>
 public PluginPackage PluginPackage { get; }
 /// <summary>
 ///     Gets whether this plugin is a virtual plugin, a plugin created and managed by the client and is not user-installed.
 /// </summary>
 public virtual Boolean IsVirtualPlugin { get {
  // TryLoad and TryUnload skip all assembly scanning and unloading of actions when this is true.
  return false;
 } }
 /// <summary>
 ///     Gets whether this plugin is a remote plugin, a plugin that does not do any any work locally but instead sends and
 ///     receives messages
 ///     to/from the remote application.
 /// </summary>
 /// <remarks>This property is now obsolete, please use <see cref="IsVirtualPlugin" /> instead.</remarks>
 [Obsolete("Use IsVirtualPlugin property instead")]
 public virtual Boolean IsRemotePlugin { get {
  // Forwards to IsVirtualPlugin; the value this property returns is whatever IsVirtualPlugin
  // returns.
  return this.IsVirtualPlugin;
 } }
 /// <summary>
 ///     Gets the maximum size of the command queue.
 /// </summary>
 public virtual Int32 MaxCommandQueueSize { get {
	// Read once in InternalLoad when the command queue is created; later changes do not affect the
	// existing queue.
	return DefaultMaxCommandQueueSize;
}
 }
 /// <summary>
 ///     Gets the maximum size of the adjustment queue.
 /// </summary>
 public virtual Int32 MaxAdjustmentQueueSize { get {
	// Read once in InternalLoad when the adjustment queue is created.
	return 100;
}
 }
 /// <summary>
 ///     Gets the minimum adjustment queue lag in milliseconds between processing consecutive adjustments.
 /// </summary>
 public virtual Int32 MinAdjustmentQueueLag { get {
	// Zero means no minimum lag between consecutive adjustments; read once in InternalLoad.
	return 0;
}
 }
 /// <summary>
 ///     Initializes the plugin with the client's services.
 /// </summary>
 private void InternalLoad(INativeApi nativeApi, ClientApplication clientApplication) {
  // The native methods, GUI and keyboard interfaces assigned below all come from this API.
  this.NativeApi = nativeApi;
  this.NativeMethods = this.NativeApi.GetNativeMethods();
  this.NativeGui = this.NativeApi.GetNativeGui();
  this.ClientApplication = clientApplication;
  // The keyboard API wraps the native keyboard together with KeyboardShortcutSettings.
  this.KeyboardApi = new KeyboardApi(nativeApi.GetNativeKeyboard(), this.KeyboardShortcutSettings);
  this.ServiceEvents = new PluginServiceEvents(this.Name);
  // LoadConfiguration runs before LoadConfiguration2 so the configuration can fall back to layout
  // and assembly info before it replaces Info.
  this.LoadConfiguration();
  this.LoadConfiguration2();
  // Version is set from the assembly after both loaders, so neither the layout nor the
  // configuration can change it.
  this.Info.Version = this.Assembly.GetName().Version.ToString();
  // A plugin without layout modes gets a single default mode, so the layout code in AddActions
  // always has a mode to update.
  if (this.Modes == null) {
   this.Modes = new PluginMode[] { new PluginMode(this.Name, "Default", "Default mode", "", true, null, null) };
  }
  // Queues are created last, with limits read from the virtual properties; EnqueueCommand,
  // EnqueueAdjustment and TryUnload depend on them.
  this.pluginCommandQueue = new PluginCommandQueue(this.Name, this.ProcessCommandQueue, this.MaxCommandQueueSize);
  this.pluginAdjustmentQueue = new PluginAdjustmentQueue(this.Name, this.ProcessAdjustmentQueue, this.MaxAdjustmentQueueSize, this.MinAdjustmentQueueLag);
 }
 /// <summary>
 ///     Enqueue the command with given parameters.
 /// </summary>
 /// <param name="actionString"></param>
 /// <param name="actionParameters"></param>
 public void EnqueueCommand(ActionString actionString, ActionEditorActionParameters actionParameters) {
  // Enqueuing only stores the request; the queue later drains it through ProcessCommandQueue.
  this.pluginCommandQueue.Enqueue(actionString, actionParameters);
 }
 /// <summary>
 ///     Dequeues and handles queued commands as long as there's anything in the queue.
 ///     Command queue is implemented to deal with actions that cause a lot of stress on the system (such as switching pages).
 /// </summary>
 private void ProcessCommandQueue() {
  String actionName = null;
  // Drains until the queue is empty, so one callback may run several commands in arrival order,
  // each framed by start and end trace events.
  while (this.pluginCommandQueue.TryDequeue(out var actionString, out var actionParameters)) {
   actionName = actionString.ActionName;
   // PLUGIN LOG
   LogiEventTracer.Instance?.AddEvent("PluginApi.RunCommand START", eventType: LogiEventTracerEventType.LogiEventTracerEventTypeStart, eventId: LogiEventTracerEventId.LogiEventTracerEventId3);
   // Null editor parameters mean a plain action string; otherwise the command came from an action
   // editor action.
   if (actionParameters == null) {
    var parameter = actionString.ActionParameter;
    // First check for dynamic actions
    if (this.DynamicCommands.TryRunCommand(actionName, parameter) ||
     this.DynamicAdjustments.TryRunCommand(actionName, parameter) ||
     this.CommandFolders.TryRunCommand(actionName, parameter)) {
     // dynamic so return
    } else if (this.DynamicButtonPages.TryRunCommand(actionName, parameter) ||
     this.DynamicEncoderPages.TryRunCommand(actionName, parameter)) {
     // dynamic so return
    } else {
     // Fallback to the legacy path
     this.RunCommand(actionName, parameter);
    }
   } else {
    // Editable actions
    if (this.ActionEditorCommands.TryRunCommand(actionName, actionParameters) ||
     this.ActionEditorAdjustments.TryRunCommand(actionName, actionParameters) ) {
     // done; no need to call 'RunCommand(actionName, actionParameter)' since it's not a command
    } else {
     // Editor commands accepted by neither editor collection are only logged; they have no legacy
     // fallback.
     Tracer.Warning($"Plugin {this.Name} received an unknown command name '{actionName}'");
    }
   }
   // PLUGIN LOG
   LogiEventTracer.Instance?.AddEvent("PluginApi.RunCommand END", eventType: LogiEventTracerEventType.LogiEventTracerEventTypeEnd, eventId: LogiEventTracerEventId.LogiEventTracerEventId3);
  }
 }
 /// <summary>
 /// Legacy fallback for plain commands not handled by dynamic actions, folders or pages; the base
 /// does nothing.
 /// </summary>
 public virtual void RunCommand(String commandName, String parameter) {
 }
 /// <summary>
 ///     Enqueue the adjustment with given parameters.
 /// </summary>
 /// <param name="actionString"></param>
 /// <param name="actionParameters"></param>
 /// <param name="diff"></param>
 public void EnqueueAdjustment(ActionString actionString, ActionEditorActionParameters actionParameters, Int32 diff) {
  // Adjustments go through EnqueueOrUpdate with the step count in diff, rather than through a
  // plain Enqueue.
  this.pluginAdjustmentQueue.EnqueueOrUpdate(actionString, actionParameters, diff);
 }
 /// <summary>
 ///     Dequeues and handles queued adjustments as long as there's anything in the queue.
 ///     Adjustment queue is implemented to deal with adjustments that cause a lot of stress on the system (such actions
 ///     caused by dials that have low stops and it is easy to spin them too fast).
 /// </summary>
 private void ProcessAdjustmentQueue() {
  String actionName = null;
  // Each dequeued item carries its own diff; the loop drains until the queue is empty.
  while (this.pluginAdjustmentQueue.TryDequeue(out var actionString, out var actionParameters, out var diff)) {
   actionName = actionString.ActionName;
   // PLUGIN LOG
   LogiEventTracer.Instance?.AddEvent("PluginApi.ApplyAdjustment START", eventType: LogiEventTracerEventType.LogiEventTracerEventTypeStart, eventId: LogiEventTracerEventId.LogiEventTracerEventId3);
   // Plain strings try encoder pages, then dynamic adjustments, then ApplyAdjustment;
   // DynamicAdjustments reports success whenever it finds the action, so ApplyAdjustment never
   // receives a registered dynamic adjustment.
   if (actionParameters == null) {
    var parameter = actionString.ActionParameter;
    // First check for dynamic actions
    if (this.DynamicEncoderPages.TryApplyAdjustment(actionName, parameter, diff)) {
     // it was dynamic so return
    } else if (this.DynamicAdjustments.TryApplyAdjustment(actionName, parameter, diff)) {
     // it was dynamic so return
    } else {
     // Fallback to the legacy path
     this.ApplyAdjustment(actionName, parameter, diff);
    }
   } else {
    // Editable action
    if (this.ActionEditorAdjustments.TryApplyAdjustment(actionName, actionParameters, diff)) {
         //done; no need to call 'ApplyAdjustment(actionName, actionParameter, diff)' since it's not command
    } else {
     // Editor adjustments unknown to ActionEditorAdjustments are only logged.
     Tracer.Warning($"Plugin {this.Name} received an unknown adjustment name '{actionName}'");
    }
   }
   // PLUGIN LOG
   LogiEventTracer.Instance?.AddEvent("PluginApi.ApplyAdjustment END", eventType: LogiEventTracerEventType.LogiEventTracerEventTypeEnd, eventId: LogiEventTracerEventId.LogiEventTracerEventId3);
  }
 }
 /// <summary>
 /// Legacy fallback for plain adjustments; the base ignores them.
 /// </summary>
 public virtual void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff) {
 }
 /// <summary>
 ///     Process a button event.  Typically called by the plugin manager in response to an event from the plugin
 ///     event subsystem (async event that translates into calls into the plugin).  This method give the plugin
 ///     the ability to virtualize the event.
 /// </summary>
 /// <remarks>
 ///     <para>The plugin can optionally handle the request, in which case the PluginManager won't send it to the app.</para>
 ///     <para>In almost all cases this method should always return false.</para>
 /// </remarks>
 /// <param name="actionName">The action name.</param>
 /// <param name="actionParameter">The action parameter.</param>
 /// <param name="deviceButtonEvent">The event device state.</param>
 /// <returns>True if the plugin handled and responded to the request, false otherwise.</returns>
 public virtual Boolean TryProcessButtonEvent(String actionName, String actionParameter, DeviceButtonEvent2 deviceButtonEvent) {
  // Dynamic commands are tried before dynamic adjustments; false from both tells the caller the
  // plugin did not handle the event.
  return this.DynamicCommands.TryProcessButtonEvent(actionName, actionParameter, deviceButtonEvent) ||
   this.DynamicAdjustments.TryProcessButtonEvent(actionName, actionParameter, deviceButtonEvent);
 }
 /// <summary>
 ///     Process a button event.  Typically called by the plugin manager in response to an event from the plugin
 ///     event subsystem (async event that translates into calls into the plugin).  This method give the plugin
 ///     the ability to virtualize the event.
 /// </summary>
 /// <remarks>
 ///     <para>The plugin can optionally handle the request, in which case the PluginManager won't send it to the app.</para>
 ///     <para>In almost all cases this method should always return false.</para>
 /// </remarks>
 /// <param name="actionName">The action name.</param>
 /// <param name="actionParameters">The action parameters.</param>
 /// <param name="deviceButtonEvent">The event device state.</param>
 /// <returns>True if the plugin handled and responded to the request, false otherwise.</returns>
 public virtual Boolean TryProcessButtonEvent(String actionName, ActionEditorActionParameters actionParameters, DeviceButtonEvent2 deviceButtonEvent) {
  // Editor commands first, then editor adjustments, for presses that carry editor parameters.
  return this.ActionEditorCommands.TryProcessButtonEvent(actionName, actionParameters, deviceButtonEvent) ||
   this.ActionEditorAdjustments.TryProcessButtonEvent(actionName, actionParameters, deviceButtonEvent);
 }
 /// <summary>
 ///     Process the device event that started, ended, or continued a dial or similar rotating
 ///     device or a pseudo "adjustment dial" thumb swipe.
 /// </summary>
 /// <param name="actionName">The action name.</param>
 /// <param name="actionParameter">The parameter of the action.</param>
 /// <param name="deviceEncoderEvent">The action device state.</param>
 /// <returns>True if the plugin handled and responded to the request, false otherwise.</returns>
 public virtual Boolean TryProcessEncoderEvent(String actionName, String actionParameter, DeviceEncoderEvent deviceEncoderEvent) {
  // Through this overload only dynamic adjustments receive encoder events; dynamic commands are
  // not asked.
  return this.DynamicAdjustments.TryProcessEncoderEvent(actionName, actionParameter, deviceEncoderEvent);
 }
 /// <summary>
 ///     Process the device event that started, ended, or continued a dial or similar rotating
 ///     device or a pseudo "adjustment dial" thumb swipe.
 /// </summary>
 /// <param name="actionName">The action name.</param>
 /// <param name="actionParameters">The action's parameters.</param>
 /// <param name="deviceEncoderEvent">The action device state.</param>
 /// <returns>True if the plugin handled and responded to the request, false otherwise.</returns>
 public virtual Boolean TryProcessEncoderEvent(String actionName, ActionEditorActionParameters actionParameters, DeviceEncoderEvent deviceEncoderEvent) {
  // Encoder events with editor parameters go only to editor adjustments.
  return this.ActionEditorAdjustments.TryProcessEncoderEvent(actionName, actionParameters, deviceEncoderEvent);
 }
 /// <summary>
 ///     Called by the plugin manager to process a touch event from the Zalbevan device.
 /// </summary>
 /// <param name="actionName">The action name of the touch.</param>
 /// <param name="actionParameter">The action parameter of the touch.</param>
 /// <param name="deviceTouchEvent">The device state that contains the touch event details.</param>
 /// <returns>True if plugin handled the event, false otherwise.</returns>
 public virtual Boolean TryProcessTouchEvent(String actionName, String actionParameter, DeviceTouchEvent deviceTouchEvent) {
  // Same order as button events: dynamic commands, then dynamic adjustments.
  return this.DynamicCommands.TryProcessTouchEvent(actionName, actionParameter, deviceTouchEvent) ||
   this.DynamicAdjustments.TryProcessTouchEvent(actionName, actionParameter, deviceTouchEvent);
 }
 /// <summary>
 ///     Called by the plugin manager to process a touch event from the Zalbevan device.
 /// </summary>
 /// <param name="actionName">The action name of the touch.</param>
 /// <param name="actionParameters">The action parameters of the touch.</param>
 /// <param name="deviceTouchEvent">The device state that contains the touch event details.</param>
 /// <returns>True if plugin handled the event, false otherwise.</returns>
 public virtual Boolean TryProcessTouchEvent(String actionName, ActionEditorActionParameters actionParameters, DeviceTouchEvent deviceTouchEvent) {
  // Editor commands first, then editor adjustments.
  return this.ActionEditorCommands.TryProcessTouchEvent(actionName, actionParameters, deviceTouchEvent) ||
   this.ActionEditorAdjustments.TryProcessTouchEvent(actionName, actionParameters, deviceTouchEvent);
 }
 /// <summary>
 /// 	Returns the names of the running processes that should be closed before install.
 /// </summary>
 public virtual String[] GetProcessNamesToCloseBeforeInstall() {
  // The base returns whatever running, supported processes the client application reports.
  return this.ClientApplication.GetRunningAndSupportedProcessNames();
 }
 /// <summary>
 /// 	Returns the names of the running processes that should be closed before uninstall.
 /// </summary>
 public virtual String[] GetProcessNamesToCloseBeforeUninstall() {
  // Uninstall uses the same list as install.
  return this.ClientApplication.GetRunningAndSupportedProcessNames();
 }
 /// <summary>
 /// 	Installs the integration with the client and host application (if any).
 /// </summary>
 /// <returns>True if install completeled successfully, false otherwise.</returns>
 public virtual Boolean Install() {
  // The base has nothing to install and reports success.
  return true;
 }
 /// <summary>
 /// 	Uninstalls the integration with the client and host application (if any).
 /// </summary>
 /// <returns>True if uninstall completeled successfully, false otherwise.</returns>
 public virtual Boolean Uninstall() {
  return true;
 }
 /// <summary>
 ///     Installs privileged elements (administrative) for the integration with the client and host application (if any).
 /// </summary>
 /// <returns>True if the method succeeds, false otherwise.</returns>
 public virtual Boolean InstallAdmin() {
  return true;
 }
 /// <summary>
 ///     Uninstalls privileged elements (administrative) for the integration with the client and host application (if any).
 /// </summary>
 /// <returns>True if the method succeeds, false otherwise.</returns>
 public virtual Boolean UninstallAdmin() {
  return true;
 }
 /// <summary>
 ///     Determines if the plugin is compatible with the current plugin version of the client and OS and therefore can be
 ///     loaded.
 /// </summary>
 /// <returns>True if the plugin can be loaded, false otherwise.</returns>
 public virtual Boolean CanLoad() {
  // The base accepts every environment.
  return true;
 }
 /// <summary>
 /// 	Initializes the the plugin.
 /// </summary>
 public virtual Boolean TryLoad() {
  // Metadata accounts are created before preferences are loaded, so those accounts exist when the
  // preference load runs.
  this.CreateMetadataAccounts();
  // Invoked by name through reflection with the plugin as its argument.
  this.PluginPreferences.InvokeMethod("InvokeLoadIfStorageIsEmpty", this);
  // Load localization (if present) before load
  this.Localization?.Load();
  // Virtual plugins skip assembly scanning entirely: no folders, pages, dynamic actions or action
  // editor actions are loaded for them.
  if (this.IsVirtualPlugin == false) {
   // Folders and pages load before dynamic and editor actions; all of them add entries to the
   // action dictionary.
   this.CommandFolders.Load(this);
   this.DynamicButtonPages.Load(this);
   this.DynamicEncoderPages.Load(this);
   // Find all DynamicCommand and DynamicAdjustment implementations
   this.LoadDynamicActions();
   // Editable commands and adjustments
   this.LoadActionEditorActions();
  }
  try {
   // The override runs after every action is registered; an exception is logged and reported as
   // false instead of propagating.
   this.Load();
   return true;
  } catch (Exception ex) {
   // Prevent plugins from crashing the client
   this.Log.Error(ex, $"Load call failed in '{this.Name}' plugin");
   return false;
  }
 }
 private void CreateMetadataAccounts() {
  if (this.metadataAccountsCreated) return;
  // Without declarations nothing happens and the flag stays false.
  if (this.AccountDefinitions == null || this.AccountDefinitions.Count == 0) return;
  this.metadataAccountsCreated = true;
  // Names created in this pass, used to spot duplicates within the plugin's own declarations.
  var createdNames = new System.Collections.Generic.List<String>();
  foreach (var definition in this.AccountDefinitions) {
   try {
    // Each definition is wrapped separately, so one failing account does not stop the others.
    this.CreateMetadataAccount(definition, createdNames);
   } catch (Exception ex) {
    this.Log.Error(ex, $"Failed to create metadata account '{definition?.Name}' for '{this.Name}'");
   }
  }
 }
 private void CreateMetadataAccount(PluginPreferenceAccountDefinition definition, System.Collections.Generic.List<String> createdNames) {
  var accountName = definition?.Name;
  // A definition that is null or has no name is logged and skipped.
  if (String.IsNullOrEmpty(accountName)) {
   this.Log.Error($"Cannot create metadata account for '{this.Name}' because Name is empty.");
   return;
  }
  // Duplicates are matched case-insensitively: declaring "Main" and then "main" creates only the
  // first.
  if (createdNames.Any(n => n.EqualsNoCase(accountName))) {
   this.Log.Error($"Cannot create metadata account '{accountName}' for '{this.Name}' because this plugin declares duplicate metadata account names.");
   return;
  }
  // An existing preference of that name is kept as it is, and the name is not recorded as created.
  if (this.PluginPreferences.Exists(accountName)) {
   this.Log.Warning($"Metadata account '{accountName}' already exists for '{this.Name}', skipping declarative creation.");
   return;
  }
  // Only a new account is added and recorded.
  this.PluginPreferences.Add(new PluginPreferenceAccount(definition));
  createdNames.Add(accountName);
 }
 /// <summary>
 /// 	Tries to release allocated resources.
 /// </summary>
 public virtual void TryUnload() {
  // Both queues stop before anything is unloaded, so no queued command or adjustment runs against
  // actions being removed.
  this.pluginCommandQueue.Stop();
  this.pluginAdjustmentQueue.Stop();
  // Virtual plugins loaded none of these, so they skip unloading them as well.
  if (this.IsVirtualPlugin == false) {
   // Commands and adjustments
   this.UnloadActionEditorActions();
   // Unload all dynamic actions
   this.UnloadDynamicActions(this.DynamicCommands);
   this.UnloadDynamicActions(this.DynamicAdjustments);
   // Folders and pages unload after the dynamic actions.
   this.CommandFolders.Unload();
   this.DynamicButtonPages.Unload();
   this.DynamicEncoderPages.Unload();
  }
  // Localization is unloaded before the plugin's own Unload.
  this.Localization?.Unload();
  try {
   // The override runs after all built-in teardown; its exceptions are logged, not rethrown, and
   // preferences are still saved afterwards.
   this.Unload();
  } catch (Exception e) {
   // Prevent plugins from crashing the client
   this.Log.Error(e, $"Unload call failed in '{this.Name}' plugin");
  }
  // Save the preferences after unload
  this.PluginPreferences.InvokeMethod("InvokeSave");
 }
 /// <summary>
 /// 	Performs any work that needs to be done after the plugin is initialized.
 /// </summary>
 public virtual void Load() {
 }
 /// <summary>
 /// 	Performs any work such as saving configuration settings.
 /// </summary>
 public virtual void Unload() {
 }
 /// <summary>
 ///     Determines whether the application is currently running.
 /// </summary>
 /// <returns>True if the application is running, false otherwise.</returns>
 public Boolean IsApplicationRunning() {
  // Delegates to the client application.
  return this.ClientApplication.IsRunning();
 }
 /// <summary>
 ///     Determine whether the application associated with this plugin is the user's selected application, it's running in
 ///     context, and the selected application is in focus.
 /// </summary>
 /// <returns>True if the application is active, false otherwise.</returns>
 public Boolean IsApplicationActive() {
  return this.ClientApplication.IsActive();
 }
 /// <summary>
 /// 	Determines whether the application associated with this plugin is installed.
 /// </summary>
 /// <returns>True if the application is installed, false otherwise.</returns>
 public Boolean IsApplicationInstalled() {
  ClientApplicationStatus applicationStatus;
  // Any failure while reading the status counts as not installed; only
  // ClientApplicationStatus.Installed returns true.
  return Helpers.TryExecuteSafe<ClientApplicationStatus>(this.ClientApplication.GetApplicationStatus, out applicationStatus) &&
   (ClientApplicationStatus.Installed == applicationStatus);
 }
 /// <summary>
 ///     Determines whether the application associated with this plugin is currently running.
 /// </summary>
 /// <remarks>This method is now obsolete, please use <see cref="IsApplicationRunning" /> instead.</remarks>
 [Obsolete("Use IsApplicationRunning() method instead")]
 public Boolean IsRunning() {
  return this.IsApplicationRunning();
 }
 /// <summary>
 ///     Determine whether the application associated with this plugin is the user's selected application, it is running in
 ///     context, and the selected application is in focus.
 /// </summary>
 /// <remarks>This method is now obsolete, please use <see cref="IsApplicationActive" /> instead.</remarks>
 [Obsolete("Use IsApplicationActive() method instead")]
 public Boolean IsActive() {
  return this.IsApplicationActive();
 }
 /// <summary>
 ///     Sets the current plugin mode by name.
 /// </summary>
 /// <param name="modeName">The mode name.</param>
 /// <returns>True if mode found and set</returns>
 public virtual Boolean SetCurrentMode(String modeName) {
  // The base supports no switching by name and always reports false.
  return false;
 }
 /// <summary>
 ///     Add a plugin mode.
 /// </summary>
 /// <param name="mode">The mode to add.</param>
 public void AddMode(PluginMode mode) {
  // A null mode throws before the duplicate check.
  mode.CheckNullArgument(nameof(mode));
  // Mode names must be unique as matched by Modes.ByName; a duplicate throws ArgumentException.
  if (this.GetMode(mode.Name) != null) {
   throw new System.ArgumentException("Mode with name " + mode.Name + " already exists in plugin", nameof(mode));
  }
  // Builds a new array instead of changing the old one, so a caller holding the previous Modes
  // array keeps an unchanged snapshot.
  var modes = new System.Collections.Generic.List<PluginMode>();
  modes.AddRange(this.Modes);
  modes.Add(mode);
  this.Modes = modes.ToArray();
 }
 /// <summary>
 ///     Remove a plugin mode.
 /// </summary>
 /// <param name="mode">The mode to remove.</param>
 public void RemoveMode(PluginMode mode) {
  var modes = new System.Collections.Generic.List<PluginMode>();
  modes.AddRange(this.Modes);
  // Removes the first equal entry; a mode not present leaves the contents unchanged, though Modes
  // becomes a new array.
  modes.Remove(mode);
  this.Modes = modes.ToArray();
 }
 /// <summary>
 ///     Set all the plugin modes. This completely resets the plugin modes. It is not usually a good idea to do this.
 /// </summary>
 public void SetModes(IEnumerable<PluginMode> modes) {
  // Replaces the array outright with the given sequence.
  this.Modes = modes.ToArray();
 }
 /// <summary>
 ///     Tries to get mode by its name.
 /// </summary>
 /// <param name="modeName">The name.</param>
 /// <param name="pluginMode">The out mode parameter.</param>
 /// <returns>True if mode exists.</returns>
 public Boolean TryGetMode(String modeName, out PluginMode pluginMode) {
  // ByName performs the match; a miss is traced and reported as null and false.
  pluginMode = this.Modes.ByName(modeName);
  if (pluginMode == null) {
   Tracer.Trace($"No profile mode called \"{modeName}\" found");
  }
  return pluginMode != null;
 }
 /// <summary>
 ///     Gets a mode by its name.
 /// </summary>
 /// <param name="modeName">The mode's name.</param>
 /// <returns>Null if not found.</returns>
 public PluginMode GetMode(String modeName) {
  return this.TryGetMode(modeName, out var pluginMode) == false ? null : pluginMode;
 }
 /// <summary>
 ///     Gets the sub mode by its mode name and sub-mode name.
 /// </summary>
 /// <param name="modeName">Name of the mode.</param>
 /// <param name="subModeName">Name of the sub mode.</param>
 /// <returns></returns>
 public PluginMode GetSubMode(String modeName, String subModeName) {
  // Null when either the mode or the sub-mode is missing; both cases log the same trace.
  var subMode = this.GetMode(modeName)?.GetSubMode(subModeName);
  if (subMode == null) {
   Tracer.Trace($"Mode \"{subModeName}\" not found in profile \"{modeName}\"");
  }
  return subMode;
 }
 /// <summary>
 ///     Tries to get mode by its name.
 /// </summary>
 /// <param name="modeOrSubModeName">The name of the mode or sub-mode.</param>
 /// <param name="pluginModeOrSubMode">Out mode or sub-mode parameter.</param>
 /// <returns>True if mode or sub-mode exists.</returns>
 public Boolean TryGetModeOrSubMode(String modeOrSubModeName, out PluginMode pluginModeOrSubMode) {
  // Modes are searched in order, each mode before its own sub-modes, so a mode name takes
  // precedence over an equally named sub-mode.
  foreach (var mode in this.Modes) {
   if (mode.HasName(modeOrSubModeName)) {
    pluginModeOrSubMode = mode;
    return true;
   }
   foreach (var subMode in mode.GetSubModes()) {
    if (subMode.HasName(modeOrSubModeName)) {
     pluginModeOrSubMode = subMode;
     return true;
    }
   }
  }
  pluginModeOrSubMode = null;
  Tracer.Trace($"No mode or sub-mode called \"{modeOrSubModeName}\" found");
  return false;
 }
 /// <summary>
 ///     Gets a mode by its name.
 /// </summary>
 /// <param name="modeOrSubModeName">The name of the mode or sub-mode.</param>
 /// <returns>Null if not found.</returns>
 public PluginMode GetModeOrSubMode(String modeOrSubModeName) {
  return this.TryGetModeOrSubMode(modeOrSubModeName, out var pluginModeOrSubMode) == false ? null : pluginModeOrSubMode;
 }
 /// <summary>
 ///     Determines if this instance has the given name.
 /// </summary>
 /// <param name="name">The name.</param>
 /// <returns>True if has name, false otherwise.</returns>
 public Boolean HasName(String name) {
  var n = this.Name;
  // A plugin without a name never matches; otherwise the comparison is case-insensitive.
  return n == null ? false : n.EqualsNoCase(name);
 }
 /// <summary>
 ///     Determines whether this instance has the same name as that instance.
 /// </summary>
 /// <param name="that">The that.</param>
 /// <returns>True if has same name, false otherwise.</returns>
 public Boolean IsSameAs(Plugin that) {
  // A null plugin passes a null name to HasName.
  return this.HasName(that?.Name);
 }
 /// <summary>
 ///     Notification that the mode has changed.
 /// </summary>
 /// <param name="newMode">The new mode.</param>
 /// <param name="newSubMode">The new sub-mode.</param>
 protected virtual void OnModeChanged(PluginMode newMode, PluginMode newSubMode) {
  // A null new mode never counts as a mode change.
  var modeChanged = newMode == null ? false : !newMode.IsSameAs(this.CurrentMode);
  // The sub-mode changed if the new one differs from the current one, or the current one differs
  // from the new one: current "A1" with new null gives true through the second test, null with
  // null gives false.
  var subModeChanged = newSubMode != null && !newSubMode.IsSameAs(this.CurrentSubMode) || this.CurrentSubMode != null && !this.CurrentSubMode.IsSameAs(newSubMode);
  // Only fire event on change
  if (modeChanged || subModeChanged) {
   // State is updated before the event so handlers read the new CurrentMode and CurrentSubMode.
   this.CurrentMode = newMode;
   this.CurrentSubMode = newSubMode;
   // If only the sub-mode changed and the new mode is null, the state is cleared and no event is
   // raised.
   if (this.CurrentMode == null) {
    return;
   }
   // PLUGIN LOG
   if (modeChanged) {
    Tracer.Trace($"module {newMode.Name}  + submodule {newSubMode?.Name} +");
   } else {
    Tracer.Trace($"module {newMode.Name}  + {newSubMode?.Name} +");
   }
   // Raised synchronously on the caller's thread, unlike the action notifications.
   this.ModeChanged?.Invoke(this, new PluginModeChangedEventArgs(this, this.CurrentMode, this.CurrentSubMode));
  }
 }
 /// <summary>
 ///     Safely uses the Plugin private data path and returns an path.
 /// </summary>
 /// <returns>Path of the local data folder.</returns>
 public String GetPluginDataDirectory() {
  // Combines the client data directory, a "Plugin Data" folder and the plugin name; the directory
  // is not created here.
  return System.IO.Path.Combine(Helpers.GetZalbevanDataDirectory(), "Plugin Data", this.Name);
 }
 /// <summary>
 ///     Returns an array of all modes names of all profile modes and sub modes
 /// </summary>
 /// <returns>Array of mode names or empty array.</returns>
 public String[] GetPluginModeNames() {
  // Only leaf names are listed: sub-modes of modes that have them, then modes without sub-modes;
  // modes A with A1 and A2 and B with none give A1, A2, B.
  var subModes = this.Modes.Where((mode) =>  mode.HasSubModes).SelectMany((mode) =>  mode.GetSubModes());
  var allModes = subModes.ToList();
  allModes.AddRange(this.Modes.Where((m) =>  m.HasSubModes == false));
  return allModes.Select((p) =>  p.Name)
   .ToArray();
 }
 public event EventHandler<ExecuteGenericActionRequestEventArgs> ExecuteGenericActionRequest;
 /// <summary>
 ///     Called by the plugin to request that the client invoke an action on an internal plugin with the given data.
 /// </summary>
 /// <param name="actionName">The name of the action to invoke.</param>
 /// <param name="actionParameter">The action parameter value.</param>
 /// <param name="diff">Change in the action value.</param>
 /// <remarks>This method should be used sparingly by plugin developers only for user-initiated actions. All multi-tapped
 ///     actions
 ///     will be treated the same as a single button click, which may not be ideal depending on what the action is doing.</remarks>
 public void ExecuteGenericAction(String actionName, String actionParameter, Int32 diff) {
  var handler = this.ExecuteGenericActionRequest;
  if (handler == null) {
   return;
  }
  // Delivered asynchronously; without a subscriber the request is dropped.
  Helpers.BeginInvoke(handler, this, new ExecuteGenericActionRequestEventArgs(this, actionName, actionParameter, diff));
 }
 public event EventHandler<PluginActionsChangedEventArgs> PluginActionsChangedRequest;
 /// <summary>
 /// Passed into the dynamic action context, so dynamic actions can report which kinds of actions
 /// changed; delivery is asynchronous.
 /// </summary>
 protected void PluginActionsChanged(Boolean commandsModified, Boolean adjustmentsModified) {
  var handler = this.PluginActionsChangedRequest;
  if (handler == null) {
   return;
  }
  Helpers.BeginInvoke(handler, this, new PluginActionsChangedEventArgs(this.Name, commandsModified, adjustmentsModified));
 }
 /// <summary>
 ///     Dispose all resources associated with the plugin.
 /// </summary>
 /// <param name="disposing">Indicates whether this was called from an explicit Dispose call or <see cref="IDisposable.Dispose" />.</param>
 protected virtual void Dispose(Boolean disposing) {
  // Only the client application is released, and only on explicit disposal.
  if (this.disposed == false) {
   if (disposing) {
    this.ClientApplication?.Dispose();
    this.ClientApplication = null;
   }
   this.disposed = true;
  }
 }
 /// <summary>
 ///     Dispose all resources associated with the plugin.
 /// </summary>
 public void Dispose() {
  this.Dispose(true);
  // Finalization is suppressed because Dispose(true) already ran.
  GC.SuppressFinalize(this);
 }
 /// <summary>
 ///     Tries to get a dynamic command or adjustment by its name.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="pluginDynamicAction">The dynamic action or null if not found.</param>
 /// <returns>True if the dynamic action was found, false otherwise.</returns>
 public Boolean TryGetDynamicAction(String actionName, out PluginDynamicAction pluginDynamicAction) {
  pluginDynamicAction = null;
  // Empty names skip the lookup; commands are searched first, then adjustments including their
  // reset names.
  if (!String.IsNullOrEmpty(actionName)) {
   if (this.DynamicCommands.TryGetAction(actionName, out var dynamicCommand)) {
    pluginDynamicAction = dynamicCommand;
   } else if (this.DynamicAdjustments.TryGetAction(actionName, out var dynamicAdjustment)) {
    pluginDynamicAction = dynamicAdjustment;
   }
  }
  return pluginDynamicAction != null;
 }
 /// <summary>
 ///     Creates and initializes a dynamic action of the given type.
 /// </summary>
 /// <param name="type">The dynamic action type.</param>
 /// <returns>The dynamic action or null if it could not be created.</returns>
 public PluginDynamicAction CreateDynamicAction(Type type) {
  try {
   // Requires a public parameterless constructor; a type that is not a dynamic action is logged
   // and yields null.
   var action = Activator.CreateInstance(type) as PluginDynamicAction;
   if (action == null) {
    this.Log.Warning("Cannot create dynamic action " + type?.FullName + ": not a dynamic action");
    return null;
   }
   // Init receives the current context, which is null before the first AddDynamicAction;
   // AddDynamicAction calls Init again with a context.
   action.Init(this, this.NativeApi, this.dynamicActionContext);
   return action;
  } catch (Exception ex) {
   this.Log.Warning(ex, "Cannot create dynamic action " + type?.FullName + ": exception thrown");
   return null;
  }
 }
 /// <summary>
 ///     Adds a dynamic action to the plugin.
 /// </summary>
 /// <param name="action">The dynamic action.</param>
 /// <returns>True if the action was loaded and added, false otherwise.</returns>
 public Boolean AddDynamicAction(PluginDynamicAction action) {
  try {
   // The context binds the plugin's notification methods once and is then shared by every dynamic
   // action.
   if (this.dynamicActionContext == null) {
    this.dynamicActionContext = new PluginDynamicActionContext(this.PluginActionsChanged, this.OnActionImageChanged, this.OnAdjustmentValueChanged, this.OnActionStateChanged);
   }
   action.Init(this, this.NativeApi, this.dynamicActionContext);
   // Load runs under the default timeout; unless it reports true the action stays out of every
   // collection.
   if (!Helpers.TryExecuteBooleanFunc(action.Load, PluginAction.DefaultTimeout)) {
    return false;
   }
   var dynamicCommand = action as PluginDynamicCommand;
   if (dynamicCommand != null) {
    this.DynamicCommands.AddAction(dynamicCommand);
   } else {
    var dynamicAdjustment = action as PluginDynamicAdjustment;
    if (dynamicAdjustment != null) {
     this.DynamicAdjustments.AddAction(dynamicAdjustment);
     // The adjustment's reset action is registered as its own entry in the action dictionary.
     if (dynamicAdjustment.HasReset) {
      this.AddAction(dynamicAdjustment.CreateResetAction(), true);
     }
    }
   }
   // Added with layout items, like action editor actions.
   this.AddAction(action, true);
   this.Log.Verbose("Added dynamic action " + action.GetType().FullName);
   return true;
  } catch (Exception ex) {
   this.Log.Warning(ex, "Failed to add dynamic action " + action?.GetType()?.FullName);
   return false;
  }
 }
 /// <summary>
 ///     Finds and loads all dynamic command and adjustment implementations in the plugin assembly.
 /// </summary>
 private void LoadDynamicActions() {
  // Both collections start empty on every load.
  this.DynamicCommands.RemoveAllActions();
  this.DynamicAdjustments.RemoveAllActions();
  var count = 0;
  var dynamicActionName = typeof(PluginDynamicAction).FullName;
  // Unlike page loading, this scans all types rather than only exported ones, so non-public
  // dynamic action classes are found too.
  var types = this.Assembly.GetTypes();
  for (var i = 0; i < types.Length; ++i) {
   var type = types[i];
   // Skips non-classes, abstract classes, interfaces and anything not derived from
   // PluginDynamicAction by full type name.
   if (!type.IsClass || type.IsAbstract || type.IsInterface || !type.IsInheritedFrom(dynamicActionName)) {
    continue;
   }
   try {
    Tracer.Verbose($"Instantiating {this.GetType().Name} instance of {type.FullName}");
    var action = this.CreateDynamicAction(type);
    if (action == null) {
     continue;
    }
    // Only actions that were created and loaded count towards the logged total.
    if (this.AddDynamicAction(action)) {
     count++;
    }
   } catch (Exception ex) {
    this.Log.Warning(ex, $"Failed to create instance of {type.Name}");
   }
  }
  this.Log.Info($"{count} dynamic actions loaded");
 }
 private void UnloadDynamicActions<T>(PluginDynamicActions<T> actions) where T : PluginDynamicAction {
  // The collection itself is not cleared here; LoadDynamicActions clears it at the next load.
  foreach (T action in actions) {
   try {
    this.RemoveAction(action.Name);
    Helpers.TryExecuteBooleanFunc(action.Unload, PluginAction.DefaultTimeout);
   } catch (Exception ex) {
    Tracer.Warning(ex, "Failed to unload dynamic action " + action.Name);
   }
  }
 }
 /// <summary>
 ///     Gets the plugin's dynamic commands.
 /// </summary>
 public PluginDynamicCommands DynamicCommands { get; } = new PluginDynamicCommands();
 /// <summary>
 ///     Gets the plugin's dynamic adjustments.
 /// </summary>
 public PluginDynamicAdjustments DynamicAdjustments { get; } = new PluginDynamicAdjustments();
 /// <summary>
 ///     Gets the dynamic page whose name is the full name of <typeparamref name="T" />.
 /// </summary>
 protected T GetDynamicPage<T>() where T : PluginDynamicPageBase {
  // The page is looked up under the full type name of T, button pages before encoder pages;
  // default(T) is null when neither has it.
  var pageName = typeof(T).FullName;
  if (TryFindDynamicPage<T>(this.DynamicButtonPages.GetPages(), pageName, out var page)) {
   return page;
  }
  if (TryFindDynamicPage<T>(this.DynamicEncoderPages.GetPages(), pageName, out page)) {
   return page;
  }
  return default(T);
 }
 private static Boolean TryFindDynamicPage<T>(IEnumerable<PluginDynamicPageBase> pages, String pageName, out T page) where T : PluginDynamicPageBase {
  foreach (var dynamicPage in pages) {
   // Names match case-insensitively; a page under that name that is not a T still gives true with
   // a null page.
   if (dynamicPage.Name.EqualsNoCase(pageName)) {
    page = dynamicPage as T;
    return true;
   }
  }
  page = null;
  return false;
 }
 public event EventHandler<DynamicPageActionsChangedEventArgs> DynamicPageActionsChanged;
 protected void OnDynamicPageActionsChanged(String pageName) {
  // Raised synchronously with the plugin name and the page name.
  this.DynamicPageActionsChanged?.Invoke(this, new DynamicPageActionsChangedEventArgs(this.Name, pageName));
 }
 /// <summary>
 ///     Gets the plugin's dynamic button pages.
 /// </summary>
 public PluginDynamicButtonPages DynamicButtonPages { get; } = new PluginDynamicButtonPages();
 /// <summary>
 ///     Gets the plugin's dynamic encoder pages.
 /// </summary>
 public PluginDynamicEncoderPages DynamicEncoderPages { get; } = new PluginDynamicEncoderPages();
 /// <summary>
 ///     Gets the plugin's command folders.
 /// </summary>
 public PluginCommandFolders CommandFolders { get; } = new PluginCommandFolders();
 public event EventHandler<PluginSettingRequestEventArgs> PluginSettingRequest;
 /// <summary>
 ///     Tries to get a plugin setting.
 /// </summary>
 /// <param name="settingName">The setting name.</param>
 /// <param name="settingValue">The setting value or null if the setting does not exist.</param>
 /// <returns>True if the setting exists, false otherwise.</returns>
 public Boolean TryGetPluginSetting(String settingName, out String settingValue) {
  // The handler answers by filling in this request object, and the result is read back from it
  // after the synchronous call.
  var request = new PluginSettingRequestEventArgs(PluginSettingRequestType.Get, this.Name, settingName, null, false);
  this.PluginSettingRequest?.Invoke(this, request);
  settingValue = request.SettingExists ? request.SettingValue : null;
  return request.SettingExists;
 }
 /// <summary>
 ///     Sets a plugin setting.
 /// </summary>
 public void SetPluginSetting(String settingName, String settingValue) {
  this.SetPluginSetting(settingName, settingValue, false);
 }
 /// <summary>
 ///     Sets a plugin setting, optionally backing it up online.
 /// </summary>
 public void SetPluginSetting(String settingName, String settingValue, Boolean backupOnline) {
  // Set requests report nothing back, so the caller cannot tell whether a handler stored the
  // value.
  this.PluginSettingRequest?.Invoke(this, new PluginSettingRequestEventArgs(PluginSettingRequestType.Set, this.Name, settingName, settingValue, backupOnline));
 }
 /// <summary>
 ///     Deletes a plugin setting.
 /// </summary>
 public void DeletePluginSetting(String settingName) {
  // Delete is likewise one-way through the same event.
  this.PluginSettingRequest?.Invoke(this, new PluginSettingRequestEventArgs(PluginSettingRequestType.Delete, this.Name, settingName, null, false));
 }
 /// <summary>
 ///     Lists the names of all plugin settings.
 /// </summary>
 public String[] ListPluginSettings() {
  var request = new PluginSettingRequestEventArgs(PluginSettingRequestType.List, this.Name, null, null, false);
  this.PluginSettingRequest?.Invoke(this, request);
  // Names are read back from the request after the synchronous event call.
  return request.SettingNames;
 }
 /// <summary>
 ///     Gets the current plugin status.
 /// </summary>
 public PluginStatusMessage PluginStatus { get; private set; }
 public event EventHandler<PluginStatusChangedEventArgs> PluginStatusChanged;
 public void OnPluginStatusChanged(PluginStatus status, String message) {
  // Shorter overloads pass null for the URL parts.
  this.OnPluginStatusChanged(status, message, (String)null, (String)null);
 }
 public void OnPluginStatusChanged(PluginStatus status, String message, String supportUrl, String supportUrlTitle) {
  // The stored status is replaced first, so handlers see the new PluginStatus.
  this.PluginStatus = new PluginStatusMessage(this.Name, status, message, supportUrl, supportUrlTitle);
  this.PluginStatusChanged?.Invoke(this, new PluginStatusChangedEventArgs(this.PluginStatus));
 }
 public void OnPluginStatusChanged(PluginStatus status, String message, String supportUrl, String supportUrlTitle, String extraUrl, String extraUrlTitle) {
  this.PluginStatus = new PluginStatusMessage(this.Name, status, message, supportUrl, supportUrlTitle, extraUrl, extraUrlTitle);
  this.PluginStatusChanged?.Invoke(this, new PluginStatusChangedEventArgs(this.PluginStatus));
 }
 [Obsolete("Please use overload instead")]
 [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
 public void OnPluginStatusChanged(PluginStatus status, String message, String supportUrl) {
  this.OnPluginStatusChanged(status, message, supportUrl, (String)null);
 }
 /// <summary>
 /// Bridges action editor actions to the plugin's notification methods; every call addresses the
 /// whole action, so the parameter is null and the wildcard flag is true.
 /// </summary>
 private class ActionEditorControlContext: IActionEditorControlContext {
 private readonly Plugin plugin;
 public ActionEditorControlContext (Plugin plugin) {
  this.plugin = plugin;
 }
 /// <inheritdoc />
 public void ActionImageChanged(String actionName) {
  // The null parameter with true makes the client refresh images for all parameters.
  this.plugin.OnActionImageChanged(actionName, null, true);
 }
 /// <inheritdoc />
 public void AdjustmentValueChanged(String actionName) {
  // The client is left to query the value itself.
  this.plugin.OnAdjustmentValueChanged(actionName, null, true);
 }
 /// <inheritdoc />
 public void AdjustmentValueChanged(String actionName, PluginAdjustmentValue adjustmentValue) {
  // The new value travels with the notification.
  this.plugin.OnAdjustmentValueChanged(actionName, null, true, adjustmentValue);
 }
 /// <inheritdoc />
 public void ActionStateChanged(String actionName, Int32 actionStateIndex, PluginMultistateDynamicCommandState actionState) {
  // The state change is forwarded with a null parameter.
  this.plugin.OnActionStateChanged(actionName, null, actionStateIndex, actionState);
 }
 /// <summary>
 ///     Called by the plugin to notify the client that the items of an action editor listbox control have changed.
 /// </summary>
 /// <param name="actionControlName">The action editor listbox's control name.</param>
 /// <param name="parameterName">The specific parameter name for this control name.</param>
 public void ListboxItemsChanged(String actionControlName, String parameterName) {
  // The context, not the plugin, is the sender of this event.
  this.plugin.ActionEditorListboxItemsChanged?.Invoke(this, new PluginActionEditorListboxItemsChangedEventArgs(actionControlName, parameterName));
 }
 /// <summary>
 ///     Called by the plugin to notify the client that one or more controls associated with the action's UI
 ///     (mainly listboxes) has changed. Effectively forces the client to call <see cref="ActionEditorAction.CreateControls" />
 ///     method (which it normally calls after each action's <see cref="ActionEditorAction.Load" />) in order to refresh all
 ///     of the control's parameters.
 /// </summary>
 /// <param name="actionControlName">
 ///     A specific action control name. Optional, use empty string to refresh all the control collection.
 /// </param>
 public void InvalidateControls(String actionControlName) {
  // An empty control name asks for the whole control collection to be refreshed.
  this.plugin.ActionEditorControlsInvalidated?.Invoke(this, new PluginActionEditorControlsInvalidatedEventArgs(actionControlName));
 }
}
 /// <summary>
 ///     Base container class for the plugin's dynamic actions (<see cref="PluginDynamicAction" />), which enumerates all
 ///     the objects and provides thread safe access to them.
 /// </summary>
 /// <typeparam name="T">A type derived from <see cref="PluginDynamicAction" /> that this instance contains.</typeparam>
 public abstract class PluginDynamicActions<T> : IEnumerable where T: PluginDynamicAction {
 /// <summary>
 /// Nested inside Plugin; actions are stored in a case-insensitive dictionary keyed by name.
 /// </summary>
 private readonly DictionaryNoCase<T> actions = new DictionaryNoCase<T>();
 public IEnumerator GetEnumerator() {
  // Enumerates the live values of the dictionary.
  return this.actions.Values.GetEnumerator();
 }
 /// <summary>
 ///     Clears all the existing dynamic actions.
 /// </summary>
 public void RemoveAllActions() {
  this.actions.Clear();
 }
 /// <summary>
 /// 	Adds a dynamic action to the collection. If you are creating a dynamic action
 /// 	programatically (not as part of a plugin) then you should call AddAction() on the
 /// 	Plugin instance with the dynamic action as the parameter to take advantage of existing
 /// 	code to add them to the collection.
 /// </summary>
 public virtual void AddAction(T dynamicAction) {
  // The indexer replaces an existing action of the same name instead of throwing.
  this.actions[dynamicAction.Name] = dynamicAction;
 }
 /// <summary>
 ///     Get all the actions.
 /// </summary>
 /// <returns>An <see cref="IEnumerable" /> of the actions.</returns>
 public IEnumerable<T> GetActions() {
  return this.actions.Values;
 }
 /// <summary>
 ///     Tries to get an action by its name.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="action">Out parameter containing the action, Null if action does not exist.</param>
 /// <returns>True if the action exists.</returns>
 public virtual Boolean TryGetAction(String actionName, out T action) {
  return this.actions.TryGetValue(actionName, out action);
 }
 /// <summary>
 ///     Gets the parameters for the specified action name.
 /// </summary>
 /// <param name="actionName">The name of the action to look up.</param>
 /// <param name="actionParameters">An array of <see cref="PluginActionParameter" />.</param>
 /// <returns>True the action exists and has parameters, false otherwise.</returns>
 public Boolean TryGetParameterValues(String actionName, out PluginActionParameter[] actionParameters) {
  // True only when the action exists and itself reports parameters; otherwise the out value is
  // reset to null.
  if (this.TryGetAction(actionName, out var action) && action.TryGetParameters(out actionParameters)) {
   return true;
  }
  actionParameters = null;
  return false;
 }
 /// <summary>
 ///     Full dynamic action command. Calls TryRunCommand of the action (if it exists).
 ///     If that doesn't succeed, retries with the reset prefix removed from the action name.
 /// </summary>
 public Boolean TryRunCommand(String actionName, String actionParameter) {
  // Tries the name as given; on failure strips the reset prefix and tries again, so a reset name
  // runs its base action's command; a name without the prefix simply fails.
  if (this.TryRunCommandCore(actionName, actionParameter)) {
   return true;
  }
  if (PluginAction.TryRemoveResetPrefix(ref actionName) == false) {
   return false;
  }
  return this.TryRunCommandCore(actionName, actionParameter);
 } 
 private Boolean TryRunCommandCore(String actionName, String actionParameter) {
  if (this.TryGetAction(actionName, out var action)) {
   // The action's own result is returned, so a found action that declines the command still gives
   // false.
   return action.TryRunCommand(actionParameter);
  }
  return false;
 }
 /// <summary>
 ///     Tries to process a button event with the dynamic action specified by <paramref name="actionName" />.
 /// </summary>
 /// <param name="actionName">The name of the dynamic action.</param>
 /// <param name="actionParameter">The action parameter.</param>
 /// <param name="deviceButtonEvent">The object containing information about the button event.</param>
 /// <returns>True if an action of a correct name exists, false otherwise.</returns>
 public Boolean TryProcessButtonEvent(String actionName, String actionParameter, DeviceButtonEvent2 deviceButtonEvent) {
  if (this.TryGetAction(actionName, out var action)) {
   // Returns the action's own answer; an unknown name gives false.
   return action.TryProcessButtonEvent(actionParameter, deviceButtonEvent);
  }
  return false;
 }
 /// <summary>
 ///     Tries to process a touch event with the dynamic action specified by <paramref name="actionName" />.
 /// </summary>
 /// <param name="actionName">The name of the dynamic action.</param>
 /// <param name="actionParameter">The action parameter.</param>
 /// <param name="deviceTouchEvent">The object containing information about the touch event.</param>
 /// <returns>True if an action of a correct name exists, false otherwise.</returns>
 public Boolean TryProcessTouchEvent(String actionName, String actionParameter, DeviceTouchEvent deviceTouchEvent) {
  if (this.TryGetAction(actionName, out var action)) {
   // Returns the action's own answer; an unknown name gives false.
   return action.TryProcessTouchEvent(actionParameter, deviceTouchEvent);
  }
  return false;
 }
 /// <summary>
 ///     Tries to get action display name.
 /// </summary>
 /// <param name="actionString">The action containing its name and parameter.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <param name="displayName">The display name or null if not found or action is not a command action. </param>
 /// <returns>True if the method succeeds, false otherwise.</returns>
 public Boolean TryGetCommandDisplayName(ActionString actionString, PluginImageSize imageSize, out String displayName) {
  if (actionString != null && this.TryGetAction(actionString.ActionName, out var action)) {
   var multistateCommand = action as PluginMultistateDynamicCommand;
   // Multistate commands are asked with the action state first; a miss or an empty name there
   // falls back to the parameter-only lookup.
   if (multistateCommand != null && multistateCommand.TryGetCommandDisplayName(actionString.ActionParameter, actionString.ActionState, imageSize, out displayName) && !String.IsNullOrEmpty(displayName)) return true;
   return action.TryGetCommandDisplayName(actionString.ActionParameter, imageSize, out displayName);
  }
  displayName = null;
  return false;
 }
 /// <summary>
 ///     Tries to get command library image.
 /// </summary>
 /// <param name="actionString">The action containing its name and parameter.</param>
 /// <param name="imageFileName">The command image file name or null if not found.</param>
 /// <param name="imageLibraryName">The command image library name or null if not found.</param>
 /// <returns>True if the method succeeds, false otherwise.</returns>
 public Boolean TryGetCommandLibraryImage(ActionString actionString, out String imageFileName, out String imageLibraryName) {
  if (actionString != null && this.TryGetAction(actionString.ActionName, out var action)) {
   // Delegates to the action with the parameter from the action string.
   return action.TryGetCommandLibraryImage(actionString.ActionParameter, out imageFileName, out imageLibraryName);
  }
  imageFileName = null;
  imageLibraryName = null;
  return false;
 }
 /// <summary>
 ///     Tries to get command image.
 /// </summary>
 /// <param name="actionString">The action containing its name and parameter.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <param name="image">The command image.</param>
 /// <returns>True if the method succeeds, false otherwise.</returns>
 public Boolean TryGetCommandImage(ActionString actionString, PluginImageSize imageSize, out BitmapImage image) {
  if (actionString != null && this.TryGetAction(actionString.ActionName, out var action)) {
   var multistateCommand = action as PluginMultistateDynamicCommand;
   // Same two steps as the display name: a state-specific image first, then the plain command
   // image.
   if (multistateCommand != null && multistateCommand.TryGetCommandImage(actionString.ActionParameter, actionString.ActionState, imageSize, out image) && image != null) return true;
   return action.TryGetCommandImage(actionString.ActionParameter, imageSize, out image);
  }
  image = null;
  return false;
 }
 /// <summary>
 ///     Gets profile action data for given action.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="profileActionData">Returned <see cref="PluginProfileActionData" />, null if not found.</param>
 /// <returns>True if <see cref="PluginDynamicAction" /> of required type exists.</returns>
 public Boolean TryGetProfileActionData(String actionName, out PluginProfileActionData profileActionData) {
  if (this.TryGetAction(actionName, out var action)) {
   // Delegates to the action; an unknown name gives false and null.
   return action.TryGetProfileActionData(out profileActionData);
  }
  profileActionData = null;
  return false;
 }
}
 /// <summary>
 ///     Instance container class for the plugin's <see cref="PluginDynamicCommand" />s, which enumerates all
 ///     the objects and provides thread safe access to them.
 /// </summary>
 public class PluginDynamicCommands: PluginDynamicActions<PluginDynamicCommand> {
}
 /// <summary>
 ///     Instance container class for the plugin's <see cref="PluginDynamicAdjustment" />s,
 ///     which enumerates all the objects and provides thread safe access to them.
 /// </summary>
 public class PluginDynamicAdjustments: PluginDynamicActions<PluginDynamicAdjustment> {
 /// <inheritdoc/>
 public override void AddAction(PluginDynamicAdjustment dynamicAction) {
  // After the normal registration, the reset name is added as an alias pointing at the same
  // adjustment.
  base.AddAction(dynamicAction);
  if (dynamicAction.HasReset) {
   this.resetActions[dynamicAction.GetResetActionName()] = dynamicAction;
  }
 }
 /// <inheritdoc/>
 public override Boolean TryGetAction(String actionName, out PluginDynamicAdjustment action) {
  // Normal names first, then reset aliases, so a reset name resolves to its adjustment.
  return base.TryGetAction(actionName, out action) ||
   this.resetActions.TryGetValue(actionName, out action);
 }
 /// <summary>
 ///     Tries to apply the adjustment with the dynamic action specified by <paramref name="actionName" />.
 /// </summary>
 /// <param name="actionName">The name of the dynamic action.</param>
 /// <param name="actionParameter">The action parameter.</param>
 /// <param name="diff">
 ///     The amount that represents the difference from the current value of the adjustment to the new value. For example,
 ///     if the
 ///     current value of an adjustment is <code>10</code>, and the new value is <code>15</code>, then
 ///     <paramref name="diff" /> would be <code>5</code>.
 /// </param>
 /// <returns>True if an action of a correct name exists, false otherwise.</returns>
 public Boolean TryApplyAdjustment(String actionName, String actionParameter, Int32 diff) {
  if (this.TryGetAction(actionName, out var action)) {
   // The action's own result is ignored: finding the action makes this return true, which ends the
   // handler chain in ProcessAdjustmentQueue.
   action.TryApplyAdjustment(actionParameter, diff);
   return true;
  }
  return false;
 }
 /// <summary>
 ///     Tries to process an encoder event with the dynamic action specified by <paramref name="actionName" />.
 /// </summary>
 /// <param name="actionName">The name of the dynamic action.</param>
 /// <param name="actionParameter">The action parameter.</param>
 /// <param name="deviceEncoderEvent">The object containing information about the encoder event.</param>
 /// <returns>Boolean True if an action of a correct name exists, false otherwise.</returns>
 public Boolean TryProcessEncoderEvent(String actionName, String actionParameter, DeviceEncoderEvent deviceEncoderEvent) {
  if (this.TryGetAction(actionName, out var action)) {
   return action.TryProcessEncoderEvent(actionParameter, deviceEncoderEvent);
  }
  return false;
 }
 /// <summary>
 ///     Tries to get adjustment display name.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="actionParameter">The action parameter.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <param name="displayName">The display name or null if not found or action is not an adjustment action.</param>
 /// <returns>True if action found, false otherwise.</returns>
 public Boolean TryGetAdjustmentDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName) {
  if (this.TryGetAction(actionName, out var action)) {
   // True whenever the action exists, even if the returned display name is null.
   displayName = action.TryGetAdjustmentDisplayName(actionParameter, imageSize);
   return true;
  }
  displayName = null;
  return false;
 }
 /// <summary>
 ///     Tries to get adjustment library image.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="actionParameter">The action parameter.</param>
 /// <param name="imageFileName">The name of the image file or null if not found.</param>
 /// <param name="imageLibraryName">The name of the image library file or null if not found.</param>
 /// <returns>True if action found, false otherwise.</returns>
 public Boolean TryGetAdjustmentLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName) {
  // True only when the action exists and supplies a library image.
  if (this.TryGetAction(actionName, out var action) && action.TryGetAdjustmentLibraryImage(actionParameter, out imageFileName, out imageLibraryName)) return true;
  imageFileName = null;
  imageLibraryName = null;
  return false;
 }
 /// <summary>
 ///     Tries to get adjustment image.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="actionParameter">The action parameter.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <param name="image">The adjustment image or null if not found.</param>
 /// <returns>True if action found, false otherwise.</returns>
 public Boolean TryGetAdjustmentImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image) {
  if (this.TryGetAction(actionName, out var action) && action.TryGetAdjustmentImage(actionParameter, imageSize, out image)) return true;
  image = null;
  return false;
 }
 /// <summary>
 ///     Tries to get adjustment value.
 /// </summary>
 /// <param name="actionName">The name of the action.</param>
 /// <param name="actionParameter">The action parameter.</param>
 /// <param name="adjustmentValue">The <see cref="PluginAdjustmentValue" /> or null if not found.</param>
 /// <returns>True if action found, false otherwise.</returns>
 public Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out PluginAdjustmentValue adjustmentValue) {
  // True only when the action exists and supplies a value.
  if (this.TryGetAction(actionName, out var action) && action.TryGetAdjustmentValue(actionParameter, out adjustmentValue)) return true;
  adjustmentValue = null;
  return false;
 }
 /// <summary>
 /// Maps reset action names to their adjustments; filled only by AddAction.
 /// </summary>
 private readonly DictionaryNoCase<PluginDynamicAdjustment> resetActions = new DictionaryNoCase<PluginDynamicAdjustment>();
}
 /// <summary>
 ///     Instance container class for the plugin's <see cref="PluginDynamicButtonPage" />s which also encapsulates
 ///     folder navigation, which enumerates all the objects and provides thread safe access to them.
 /// </summary>
 public class PluginDynamicButtonPages: PluginDynamicButtonPagesBase<PluginDynamicButtonPage> {
}
 /// <summary>
 ///     Instance container class for the plugin's <see cref="PluginDynamicPageBase" />s, which enumerates all
 ///     the objects and provides thread safe access to them.
 /// </summary>
 public abstract class PluginDynamicButtonPagesBase<T>: PluginDynamicPages<T> where T: PluginDynamicPageBase {
 protected PluginDynamicButtonPagesBase () {
 }
}
 /// <summary>
 ///     Instance container class for the plugin's <see cref="PluginDynamicEncoderPage" />s which also encapsulates
 ///     folder navigation, which enumerates all the objects and provides thread safe access to them.
 /// </summary>
 public class PluginDynamicEncoderPages: PluginDynamicPages<PluginDynamicEncoderPage> {
 /// <summary>
 ///     Tries to apply the adjustment by its name.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The description.</param>
 /// <param name="diff">The difference.</param>
 /// <returns>Returns true if folder found with specified name, false otherwise.</returns>
 public Boolean TryApplyAdjustment(String actionName, String actionParameter, Int32 diff) {
  // Pages are asked in dictionary order and the first page that accepts the adjustment ends the
  // search.
  var pages = this.GetPages();
  foreach (var page in pages) {
   if (page.TryApplyAdjustment(actionName, actionParameter, diff)) {
    return true;
   }
  }
  return false;
 }
 /// <summary>
 ///     Tries to get folder adjustment display name.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The parameter of the action.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <param name="displayName">The display name or null if not found or action is not a folder adjustment.</param>
 /// <returns>True if folder found with specified name, false otherwise.</returns>
 public Boolean TryGetAdjustmentDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName) {
  var pages = this.GetPages();
  foreach (var page in pages) {
   if (page.TryGetAdjustmentDisplayName(actionName, actionParameter, imageSize, out displayName)) {
    return true;
   }
  }
  displayName = null;
  return false;
 }
 /// <summary>
 ///     Tries to get folder adjustment image.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The parameter of the action.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <param name="image">The adjustment image or null if not found or action is not a folder adjustment.</param>
 /// <returns>True if folder found with specified name, false otherwise.</returns>
 public Boolean TryGetAdjustmentImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image) {
  var pages = this.GetPages();
  foreach (var page in pages) {
   if (page.TryGetAdjustmentImage(actionName, actionParameter, imageSize, out image)) {
    return true;
   }
  }
  image = null;
  return false;
 }
 /// <summary>
 ///     Tries to get folder adjustment library image.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The parameter of the action.</param>
 /// <param name="imageFileName">The adjustment image file name or null if not found or action is not a folder adjustment.</param>
 /// <param name="imageLibraryName">The library name of the returned library image or null if not </param>
 /// <returns>True if folder found with specified name, false otherwise.</returns>
 public Boolean TryGetAdjustmentLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName) {
  var pages = this.GetPages();
  foreach (var page in pages) {
   if (page.TryGetAdjustmentLibraryImage(actionName, actionParameter, out imageFileName, out imageLibraryName)) {
    return true;
   }
  }
  imageFileName = null;
  imageLibraryName = null;
  return false;
 }
 /// <summary>
 ///     Tries to get folder adjustment value.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The parameter of the action.</param>
 /// <param name="adjustmentValue">The adjustment value or null if not found or action is not a folder adjustment.</param>
 /// <returns>True if folder found with specified name, false otherwise.</returns>
 public Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out PluginAdjustmentValue adjustmentValue) {
  foreach (var page in this.GetPages()) {
   // Uses each page's proxy method to read the value; the first page that succeeds wins.
   if (page.TryGetAdjustmentValueProxy(actionName, actionParameter, out adjustmentValue)) {
    return true;
   }
  }
  adjustmentValue = null;
  return false;
 }
}
 /// <summary>
 /// Nested inside Plugin, which lets Load write to the plugin's private action dictionary.
 /// </summary>
 public abstract class PluginDynamicPages<T> where T: PluginDynamicPageBase {
 /// <summary>
 ///     Gets the if the folder list is empty.
 /// </summary>
 public Boolean IsEmpty { get {
	// Counts loaded pages; PluginCommandFolders and GetPluginActions use it to decide whether the
	// test folder command exists.
	return this.pages.Count == 0;
} } private readonly DictionaryNoCase<T> pages = new DictionaryNoCase<T>();
 /// <summary>
 ///     Gets all the folders.
 /// </summary>
 /// <returns>An <see cref="IEnumerable" /> of the pages.</returns>
 public IEnumerable<T> GetPages() {
  return this.pages.Values;
 }
 /// <summary>
 ///     Gets all visible folders by mode longName.
 /// </summary>
 /// <param name="modeName">Name of the mode.</param>
 /// <returns></returns>
 public IEnumerable<T> GetVisiblePages(String modeName) {
  // Lazy filter: hidden pages never appear, visible pages only for modes they support.
  return this.pages.Values.Where((a) =>  {
   if (a.IsVisible == false) {
    return false;
   }
   return a.IsModeSupported(modeName);
  });
 }
 /// <summary>
 ///     Tries to get folder by its name.
 /// </summary>
 /// <param name="pageName">The name of a folder.</param>
 /// <param name="page">Out parameter with the page.</param>
 /// <returns></returns>
 public Boolean TryGetPage(String pageName, out T page) {
  return this.pages.TryGetValue(pageName, out page);
 }
 /// <summary>
 ///     Looks for all the <see cref="PluginDynamicPageBase" />-derived sub-classes in the <see cref="Plugin" />'s assembly
 ///     and then instantiates them.
 /// </summary>
 /// <param name="plugin">The <see cref="Plugin" />.</param>
 public virtual void Load(Plugin plugin) {
  // Explicitly clear everything before loading to ensure the remove plugin also clears out folders
  this.Unload();
  // Candidates are exported classes of the plugin assembly that derive from T, matched by full
  // type name.
  var folderType = typeof(T).FullName;
  var types = plugin.Assembly.GetExportedTypes();
  for (var i = 0; i < types.Length; ++i) {
   var type = types[i];
   if (type.IsClass == false || type.IsAbstract || type.IsInterface || !type.IsInheritedFrom(folderType)) {
    continue;
   }
   try {
    Tracer.Trace($"Instantiating {this.GetType().Name} instance of {type.FullName}");
    // A type that cannot be cast to T is skipped.
    var p = type.CreateInstance() as T;
    if (p == null) {
     continue;
    }
    // Init before Load, with the plugin and its native API.
    p.Init(plugin, plugin.NativeApi);
    // Okay, not to load it
    if (Helpers.TryExecuteBooleanFunc(() =>  p.Load() , PluginAction.DefaultTimeout) == false) {
     continue;
    }
    // Dictionary.Add throws on a duplicate page name; the catch below logs it and loading
    // continues with the next type.
    this.pages.Add(p.Name, p);
    // Each page registers a command action under its CommandName, and an encoder page also
    // registers an adjustment under AdjustmentName.
    plugin.pluginActionsDictionary[p.CommandName] = new PluginAction(true, p.CommandName, p.CommandName, "", "", true, false, null);
    if (p is PluginDynamicEncoderPage encoderPage) {
     plugin.pluginActionsDictionary[encoderPage.AdjustmentName] = new PluginAction(false, encoderPage.AdjustmentName, encoderPage.AdjustmentName, "", "", true, false, null);
    }
   } catch (Exception ex) {
    Tracer.Warning(ex, $"Failed to create instance of {type.Name}"); // prevent a plugin-level assert/crash
   }
  }
 }
 /// <summary>
 ///     Called by the client to allow the plugin to perform any cleanup.
 /// </summary>
 public virtual void Unload() {
  // Each page's Unload is bounded by the default timeout before the dictionary is cleared.
  foreach (var entry in this.pages) {
   var page = entry.Value;
   Helpers.TryExecuteBooleanFunc(() =>  page.Unload() , PluginAction.DefaultTimeout);
  }
  this.pages.Clear();
 }
 /// <summary>
 ///     Runs the command by its name.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The parameter of the command.</param>
 /// <returns>
 ///     Returns value indicating whether the page name was found (even if the command was not found in that folder). If
 ///     false,
 ///     the calling class knows it should proceed to run the command.
 /// </returns>
 public Boolean TryRunCommand(String actionName, String actionParameter) {
  // The first page that returns true wins; each page decides from the action name whether the
  // command is its own.
  foreach (var page in this.GetPages()) {
   if (page.TryRunCommand(actionName, actionParameter)) {
    return true;
   }
  }
  return false;
 }
 /// <summary>
 ///     Tries to get folder command display name.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The parameter of the action.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <param name="displayName">The display name or null if not found or the folder does not contain dynamic command actions.</param>
 /// <returns>True if folder found with specified name, false otherwise.</returns>
 public Boolean TryGetCommandDisplayName(String actionName, String actionParameter, PluginImageSize imageSize, out String displayName) {
  // First page that supplies a name wins.
  foreach (var page in this.GetPages()) {
   if (page.TryGetCommandDisplayName(actionName, actionParameter, imageSize, out displayName)) {
    return true;
   }
  }
  displayName = null;
  return false;
 }
 /// <summary>
 ///     Tries to get folder button image.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The parameter of the action.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <param name="image">The button image or null if not found or the folder does not contain dynamic command actions.</param>
 /// <returns>True if folder found with specified name, false otherwise.</returns>
 public Boolean TryGetCommandImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image) {
  // First page that supplies an image wins.
  foreach (var page in this.GetPages()) {
   if (page.TryGetCommandImage(actionName, actionParameter, imageSize, out image)) {
    return true;
   }
  }
  image = null;
  return false;
 }
 /// <summary>
 ///     Tries to get folder button library image.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The parameter of the action.</param>
 /// <param name="imageFileName">The button image file name or null if not found or the folder does not contain dynamic command actions.</param>
 /// <param name="imageLibraryName">The library name of the returned library image or null if not </param>
 /// <returns>True if folder found with specified name, false otherwise.</returns>
 public Boolean TryGetCommandLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName) {
  // First page that supplies a library image wins.
  foreach (var page in this.GetPages()) {
   if (page.TryGetCommandLibraryImage(actionName, actionParameter, out imageFileName, out imageLibraryName)) {
    return true;
   }
  }
  imageFileName = null;
  imageLibraryName = null;
  return false;
 }
}
 /// <summary>
 ///     Instance container class for the plugin's <see cref="PluginCommandFolder" />s which also encapsulates
 ///     folder navigation, which enumerates all the objects and provides thread safe access to them.
 /// </summary>
 public class PluginCommandFolders: PluginDynamicPages<PluginCommandFolder> {
 /// <summary>
 /// Loads folders through the base, then adds the test folder command only when at least one folder
 /// loaded.
 /// </summary>
 public override void Load(Plugin plugin) {
  base.Load(plugin);
  // If no folders found, possibly not folder support
  if (this.IsEmpty == false) {
   plugin.pluginActionsDictionary[PluginCommandFolder.TestFolderCommandName] = new PluginAction(true, PluginCommandFolder.TestFolderCommandName, "Navigates to folder", "", "", true, false, null);
  }
 }
 /// <summary>
 ///     Tries to get folder button image.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The parameter of the action.</param>
 /// <param name="imageSize">The requested image size.</param>
 /// <param name="image">The button image or null if not found.</param>
 /// <returns>True if folder found with specified name, false otherwise.</returns>
 public Boolean TryGetButtonImage(String actionName, String actionParameter, PluginImageSize imageSize, out BitmapImage image) {
  // Button images are served only for the test folder command, with the parameter naming the
  // folder case-insensitively.
  if (actionName.EqualsNoCase(PluginCommandFolder.TestFolderCommandName)) {
   foreach (var page in this.GetPages()) {
    if (page.Name.EqualsNoCase(actionParameter) && page.TryGetButtonImage(imageSize, out image)) return true;
   }
  }
  image = null;
  return false;
 }
 /// <summary>
 ///     Tries to get folder button library image.
 /// </summary>
 /// <param name="actionName">The name of the action. Must begin with <see cref="PluginDynamicFolder.NamePrefix" />.</param>
 /// <param name="actionParameter">The parameter of the action.</param>
 /// <param name="imageFileName">The button image file name or null if not found.</param>
 /// <param name="imageLibraryName">The library name of the returned library image or null if not.</param>
 /// <returns>True if folder found with specified name, false otherwise.</returns>
 public Boolean TryGetButtonLibraryImage(String actionName, String actionParameter, out String imageFileName, out String imageLibraryName) {
  // Library images are served only for the view folder command, with the parameter naming the
  // folder case-insensitively.
  if (actionName.EqualsNoCase(PluginCommandFolder.ViewFolderCommandName)) {
   foreach (var page in this.GetPages()) {
    if (page.Name.EqualsNoCase(actionParameter) && page.TryGetButtonLibraryImage(out imageFileName, out imageLibraryName)) return true;
   }
  }
  imageFileName = null;
  imageLibraryName = null;
  return false;
 }
}
}
}
