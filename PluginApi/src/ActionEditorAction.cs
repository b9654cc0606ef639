namespace Zalbevan
{
    using System;
    using System.Linq;

    /// <summary>
    /// A plugin action whose parameters the user edits in the host's action editor rather than
    /// picking them from a fixed list. The action builds its controls on <see cref="ActionEditor"/>
    /// in its constructor; the plugin finds it by reflection, calls <see cref="Initialize"/> and then
    /// <c>OnLoad</c>, and the host hands the entered values back as
    /// <see cref="ActionEditorActionParameters"/>. The collections reach the handlers below by name.
    /// </summary>
    public abstract class ActionEditorAction : PluginAction
    {
        /// <summary>
        /// An action-editor action carries no parameter in its action string (the values travel
        /// separately). A null name gives the full name of the type.
        /// </summary>
        protected ActionEditorAction(Boolean isCommand, String name, String displayName, String description, String groupName, Boolean hasReset, DeviceType supportedDevices)
            : base(isCommand, name, displayName, description, groupName, false, hasReset, null, null, supportedDevices)
        {
        }

        /// <summary>
        /// The editor this action builds its controls on. Controls are added (AddControlEx) in the
        /// constructor: <see cref="Initialize"/> fixes the set.
        /// </summary>
        protected ActionEditor ActionEditor { get; } = new ActionEditor();

        /// <summary>
        /// The plugin that loaded this action; null before Initialize and after Terminate.
        /// </summary>
        protected Plugin Plugin { get; private set; }

        /// <summary>
        /// The channel to the plugin and the host; null before Initialize and after Terminate, and
        /// the notifications are then dropped.
        /// </summary>
        internal IActionEditorInterface ActionEditorInterface { get; private set; }

        /// <summary>
        /// Ties the action to its plugin and starts its editor, with the interface as the editor's
        /// host, so the editor's list-box and invalidate notices reach the plugin's events.
        /// </summary>
        internal void Initialize(Plugin plugin, IActionEditorInterface actionEditorInterface)
        {
            this.Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));
            this.ActionEditorInterface = actionEditorInterface ?? throw new ArgumentNullException(nameof(actionEditorInterface));
            this.ActionEditor.Initialize(this.Name, actionEditorInterface);
        }

        /// <summary>
        /// Stops the editor and drops the plugin and the interface.
        /// </summary>
        internal void Terminate()
        {
            this.ActionEditor.Terminate();
            this.ActionEditorInterface = null;
            this.Plugin = null;
        }

        /// <summary>
        /// Called by name (under a timeout) after Initialize; an exception keeps the action from
        /// being registered.
        /// </summary>
        protected virtual Boolean OnLoad() => true;

        /// <summary>
        /// Called by name (under a timeout) before Terminate.
        /// </summary>
        protected virtual Boolean OnUnload() => true;

        /// <summary>
        /// Asks the host to fetch the image of this action again.
        /// </summary>
        protected void ActionImageChanged() => this.ActionEditorInterface?.ActionImageChanged(this.Name);

        // Handlers called by name from ActionEditorActionCollection.

        /// <summary>
        /// The name shown on the button for these parameters; null lets the host fall back.
        /// </summary>
        protected virtual String GetCommandDisplayName(ActionEditorActionParameters actionParameters) => this.DisplayName;

        /// <summary>
        /// The button image for these parameters at the given pixel size; null when the action
        /// draws none.
        /// </summary>
        protected virtual BitmapImage GetCommandImage(ActionEditorActionParameters actionParameters, Int32 imageWidth, Int32 imageHeight) => null;

        /// <summary>
        /// Handles a press or release; true when handled.
        /// </summary>
        protected virtual Boolean ProcessButtonEvent2(ActionEditorActionParameters actionParameters, DeviceButtonEvent2 buttonEvent) => false;

        /// <summary>
        /// The older button handler, tried when ProcessButtonEvent2 does not handle the event.
        /// </summary>
        [Obsolete("Use ProcessButtonEvent2() method instead")]
        protected virtual Boolean ProcessButtonEvent(ActionEditorActionParameters actionParameters, DeviceButtonEvent buttonEvent) => false;

        /// <summary>
        /// Handles a touch or gesture; true when handled.
        /// </summary>
        protected virtual Boolean ProcessTouchEvent(ActionEditorActionParameters actionParameters, DeviceTouchEvent touchEvent) => false;

        // The host drives the editor through these. Each wraps the values the editor holds in an
        // ActionEditorState, raises the editor's event for the plugin's handlers, and hands back
        // what the handlers queued.

        /// <summary>
        /// The controls of the editor, in display order.
        /// </summary>
        public ActionEditorControlBase[] GetControls() => this.ActionEditor.GetControls().ToArray();

        /// <summary>
        /// The editor was opened with these control values; returns the changes the plugin asks for.
        /// </summary>
        public ActionEditorMessage[] ActionEditorStarted(ActionEditorControlState[] controlStates)
            => this.RaiseEditorEvent(controlStates, state => this.ActionEditor.InvokeActionEditorStartedEvent(state), nameof(this.ActionEditor.Started));

        /// <summary>
        /// The user changed the value of <paramref name="controlName"/>; returns the changes the plugin asks for.
        /// </summary>
        public ActionEditorMessage[] ControlValueChanged(ActionEditorControlState[] controlStates, String controlName)
            => this.RaiseEditorEvent(controlStates, state => this.ActionEditor.InvokeControlValueChangedEvent(state, controlName), nameof(this.ActionEditor.ControlValueChanged));

        /// <summary>
        /// The editor needs the states of all the controls; returns the changes the plugin asks for.
        /// </summary>
        public ActionEditorMessage[] ControlsStateRequested(ActionEditorControlState[] controlStates)
            => this.RaiseEditorEvent(controlStates, state => this.ActionEditor.InvokeControlsStateRequestedEvent(state), nameof(this.ActionEditor.ControlsStateRequested));

        /// <summary>
        /// The editor needs the items of list box <paramref name="controlName"/>; returns the items
        /// and the selection the plugin gave, or null when its handler failed.
        /// </summary>
        public ActionEditorListboxItemsRequestedEventArgs ListboxItemsRequested(ActionEditorControlState[] controlStates, String controlName)
        {
            var state = new ActionEditorState(controlStates);
            if (!Helpers.TryExecuteFunc(() => this.ActionEditor.InvokeListboxItemsRequestedEvent(state, controlName), DefaultTimeout, out var listboxItems))
            {
                Tracer.Warning($"Action '{this.Name}' failed to handle action editor event '{nameof(this.ActionEditor.ListboxItemsRequested)}'");
                return null;
            }

            return listboxItems;
        }

        /// <summary>
        /// The editor was closed, saved or canceled; false when the plugin's handler failed.
        /// </summary>
        public Boolean ActionEditorFinished(Boolean isCanceled)
        {
            if (!Helpers.TryExecuteFunc(() => this.ActionEditor.InvokeActionEditorFinishedEvent(isCanceled), DefaultTimeout, out var result))
            {
                Tracer.Warning($"Action '{this.Name}' failed to handle action editor event '{nameof(this.ActionEditor.Finished)}'");
                return false;
            }

            return result;
        }

        /// <summary>
        /// The handlers are plugin code: an exception or a timeout is logged and gives no messages,
        /// since a handler still running may yet add to them.
        /// </summary>
        private ActionEditorMessage[] RaiseEditorEvent(ActionEditorControlState[] controlStates, Func<ActionEditorState, Boolean> raise, String eventName)
        {
            var state = new ActionEditorState(controlStates);
            if (!Helpers.TryExecuteFunc(() => raise(state), DefaultTimeout, out _))
            {
                Tracer.Warning($"Action '{this.Name}' failed to handle action editor event '{eventName}'");
                return Array.Empty<ActionEditorMessage>();
            }

            return state.Messages.ToArray();
        }
    }
}
