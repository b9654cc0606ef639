/*
 * Holds the editor model that a plugin builds for one action: an ordered collection of controls
 * with unique names, the ActionEditor that owns it and raises plugin events, and
 * ActionEditorState, which carries current control values in and queued update messages out. A
 * plugin adds controls with AddControlEx before Initialize runs, and the control set is fixed from
 * then on. The internal Invoke methods wrap an ActionEditorState in event args and raise the
 * matching event. Handlers read values with GetControlValue and queue changes with the Set
 * methods, which append ActionEditorMessage entries to the state's Messages list. List box
 * requests work differently: the args object itself, filled with items and a selection, is
 * returned. Terminate clears the controls and drops the host and the action name.
 */
namespace Zalbevan
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;
    
    
    /// <summary>
    /// Collection of action editor controls for organizing the controls in the editor.
    /// When the action editor is activated, the controls are displayed sequentially in this collection's order.
    /// </summary>
    public class ActionEditorControlCollection {
        
        /// <summary>
        /// Holds the controls in insertion order, which is also their display order. Add keeps
        /// names unique, so a lookup by name finds at most one entry.
        /// </summary>
        private readonly List<ActionEditorControlBase> _controls = new List<ActionEditorControlBase>();
        
        /// <summary>
        /// Gets the total number of child controls in the collection.
        /// </summary>
        public int Count {
            get {
                // Builds a read-only wrapper only to read its Count, so this always equals the
                // number of controls added since the last Clear.
                return this.GetControls().Count;
            }
        }
        
        /// <summary>
        /// Gets a read-only list of all the child controls in the collection.
        /// </summary>
        /// <returns></returns>
        public System.Collections.ObjectModel.ReadOnlyCollection<ActionEditorControlBase> GetControls() {
            // AsReadOnly returns a view over the live list, not a copy. A wrapper taken earlier
            // therefore reflects later Add and Clear calls, while callers still cannot modify the
            // list through it.
            return _controls.AsReadOnly();
        }
        
        /// <summary>
        /// Adds a child control to the collection.
        /// The name of the control must be unique within the collection.
        /// </summary>
        public void Add<T>(ActionEditorControl<T> actionEditorControl) where T : ActionEditorControl<T> {
            // Null is rejected before Name is read, so a null control fails with an argument error
            // naming the parameter rather than a null dereference.
            ObjectExtensions.CheckNullArgument(actionEditorControl, nameof(actionEditorControl));
            string name = actionEditorControl.Name;
            // The duplicate check reuses the name lookup below, so two names count as duplicates
            // exactly when EqualsNoCase matches them. The exception names the clashing control so
            // the caller can find it.
            if (this.TryGetValue(name, out _)) {
                throw new ArgumentException("Control with name '" + name + "' already exists in the collection", nameof(actionEditorControl));
            }
            // Appended at the end. The position becomes both the display order and the index used
            // by the int indexer, so the first control added is index 0.
            _controls.Add(actionEditorControl);
        }
        
        /// <summary>
        /// Gets a control by its index in the collection.
        /// </summary>
        /// <returns>A reference to the control for the specified index.</returns>
        public ActionEditorControlBase this[int index] {
            // Unlike a list indexer, a miss yields null rather than an exception. For example,
            // index 3 in a two-control collection returns null.
            get {
                ActionEditorControlBase value;
                if (!this.TryGetValue(index, out value)) {
                    return null;
                }
                return value;
            }
        }
        
        /// <summary>
        /// Gets a control by its index in the collection.
        /// </summary>
        public bool TryGetValue(int index, out ActionEditorControlBase value) {
            // Only the upper bound is tested. With 2 controls, index 2 gives null and false, while
            // index 1 gives the second control and true.
            value = ((_controls.Count > index) 
                        ? (_controls[index]) : (null));
            // Success is judged solely by whether a control was picked, so the bool and the out
            // value always agree.
            return (value != null);
        }
        
        /// <summary>
        /// Gets a control by its name in the collection.
        /// </summary>
        public ActionEditorControlBase this[string name] {
            // Same null-on-miss behaviour as the int indexer, so callers must check for null
            // before using the result.
            get {
                ActionEditorControlBase value;
                if (!this.TryGetValue(name, out value)) {
                    return null;
                }
                return value;
            }
        }
        
        /// <summary>
        /// Gets a control by its name in the collection.
        /// </summary>
        public bool TryGetValue(string name, out ActionEditorControlBase value) {
            // A linear scan returning the first control whose Name matches through EqualsNoCase.
            // Because Add rejects duplicates, at most one control can match.
            value = _controls.FirstOrDefault(a => a.Name.EqualsNoCase(name));
            return (value != null);
        }
        
        /// <summary>
        /// Removes all the child controls from the collection.
        /// </summary>
        public void Clear() {
            // Empties the live list, so read-only views handed out earlier by GetControls become
            // empty as well.
            _controls.Clear();
        }
    }
    
    /// <summary>
    /// Provides a common base for text box style action editor controls.
    /// </summary>
    public abstract class ActionEditorTextboxBase<T> : ActionEditorControl<T> where T : ActionEditorControlBase {
        
        /// <summary>
        /// Stays null until SetPlaceholder assigns it.
        /// </summary>
        private string _placeholder;
        
        /// <summary>
        /// Gets or sets the placeholder value on the control.
        /// </summary>
        /// <returns>The placeholder value of the control.
        /// The default value is empty.</returns>
        public string Placeholder {
            get {
                return this._placeholder;
            }
            private set {
                this._placeholder = value;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="M:Zalbevan.ActionEditorControl`1" /> class.
        /// </summary>
        /// <param name="type">The type of the control</param>
        /// <param name="name">The name of the control</param>
        /// <param name="labelText">The label text for the control</param>
        /// <param name="description">The description text for the control</param>
        /// <returns>A control object.</returns>
        protected ActionEditorTextboxBase(ActionEditorControlType type, string name, string labelText, string description) : 
                base(type, name, labelText, description) {
        }
        
        /// <summary>
        /// Sets the placeholder text of a control.
        /// </summary>
        /// <returns>The control that was modified.</returns>
        /// <param name="placeholder">The placeholder to associate with the control.</param>
        public T SetPlaceholder(string placeholder) {
            // Writes the field and returns this instance as T, so setup calls can be chained. The
            // as cast yields null if the instance is not a T, so chaining only works when a
            // subclass passes its own type as T.
            this._placeholder = placeholder;
            return (this as T);
        }
    }
    
    /// <summary>
    /// Action editor helper methods.
    /// </summary>
    public static class ActionEditorExtensions {
        
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static bool IsSameAs(this ActionEditorActionParameters @this, ActionEditorActionParameters that) {
            // Two null parameter sets count as the same; a null set and a non-null set never do.
            if ((@this == null)) {
                return (that == null);
            }
            if ((that == null)) {
                return false;
            }
            // Different parameter counts settle the answer before any hashing is done.
            if (@this.Parameters.Count != that.Parameters.Count) {
                return false;
            }
            // With equal counts, sameness is decided only by equal GetHashCode64 values of the two
            // sets.
            return (@this.GetHashCode64() == that.GetHashCode64());
        }
    }
    
    /// <summary>
    /// Zalbevan Raw Application action editor control wrapper for plugins
    /// </summary>
    public class ActionEditor {
        
        /// <summary>
        /// Collection of controls in the editor.
        /// </summary>
        private ActionEditorControlCollection _controls;
        
        /// <summary>
        /// Tells if the editor is initializing or is running already
        /// </summary>
        private bool _initializingOrRunning;
        
        /// <summary>
        /// 
        /// </summary>
        private string _pluginActionName;
        
        /// <summary>
        /// 
        /// </summary>
        private ActionEditorHost _editorHost;
        
        /// <summary>
        /// Occurs when the editor is started.
        /// </summary>
        private System.EventHandler<ActionEditorStartedEventArgs> _started;
        
        /// <summary>
        /// Occurs when the editor is dismissed.
        /// </summary>
        private System.EventHandler<ActionEditorFinishedEventArgs> _finished;
        
        /// <summary>
        /// Occurs when a control value has been changed.
        /// </summary>
        private System.EventHandler<ActionEditorControlValueChangedEventArgs> _controlValueChanged;
        
        /// <summary>
        /// Occurs when the editor requests the list box items.
        /// </summary>
        private System.EventHandler<ActionEditorListboxItemsRequestedEventArgs> _listboxItemsRequested;
        
        /// <summary>
        /// Occurs when the editor requests the states of all the controls.
        /// </summary>
        private System.EventHandler<ActionEditorControlsStateRequestedEventArgs> _controlsStateRequested;
        
        /// <summary>
        /// 
        /// </summary>
        internal IEnumerable<ActionEditorControlBase> GetControls() {
            // AddControlEx creates the collection lazily, so before any control is added _controls
            // is null and an empty sequence is returned instead of null.
            IEnumerable<ActionEditorControlBase> controlCollection = this._controls?.GetControls();
            return (controlCollection ?? Enumerable.Empty<ActionEditorControlBase>());
        }
        
        /// <summary>
        /// 
        /// </summary>
        internal void Initialize(string name, ActionEditorHost editorHost) {
            // The flag is raised first. From here on AddControlEx throws, so the control set stays
            // as the plugin built it.
            this._initializingOrRunning = true;
            this._pluginActionName = name;
            // A null host throws here, after the flag and the name have already been stored.
            this._editorHost = (editorHost ?? throw new ArgumentNullException(nameof(editorHost)));
        }
        
        /// <summary>
        /// 
        /// </summary>
        internal void Terminate() {
            // Null-conditional because an editor that never had a control added never created the
            // collection.
            this._controls?.Clear();
            // Clearing the host and the action name means ListboxItemsChanged and
            // InvalidateControls must not be called after this, because both use these fields.
            this._editorHost = null;
            this._pluginActionName = null;
        }
        
        /// <summary>
        /// 
        /// </summary>
        [ObsoleteAttribute("Use AddControlEx method instead")]
        public void AddControl<T>(ActionEditorControl<T> parameterControl) where T : ActionEditorControl<T> {
            // Forwards to AddControlEx and discards its typed return value, so all of that
            // method's checks still apply.
            this.AddControlEx(parameterControl);
        }
        
        /// <summary>
        /// Adds a control to the editor. Upon activation, the controls are displayed in the order they were added.
        /// </summary>
        public T AddControlEx<T>(ActionEditorControl<T> parameterControl) where T : ActionEditorControl<T> {
            // Checks run in this order: no additions once Initialize has run, no null control, and
            // no name already present in the editor.
            if (this._initializingOrRunning) {
                throw new InvalidOperationException("Controls cannot be added after the action editor is initialized");
            }
            ObjectExtensions.CheckNullArgument(parameterControl, nameof(parameterControl));
            // Lazy creation. GetControls and Terminate both cope with the collection staying null.
            if ((this._controls == null)) {
                this._controls = new ActionEditorControlCollection();
            }
            ActionEditorControlBase control;
            // Checked here so that a duplicate raises InvalidOperationException with an
            // editor-specific message. Because of this check, the collection's own
            // ArgumentException for duplicates is not reached from this path.
            if (this._controls.TryGetValue(parameterControl.Name, out control)) {
                throw new InvalidOperationException(("Control with name '" + parameterControl.Name + "' is already added to the action editor"));
            }
            this._controls.Add(parameterControl);
            // Returned as T for fluent setup, so the caller gets the concrete control type back.
            // The as cast gives null if the control is not a T.
            return (parameterControl as T);
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void ListboxItemsChanged(string controlName) {
            // Passes the action name stored by Initialize so the host can tell which editor's list
            // box changed. Valid only between Initialize and Terminate, since the host reference
            // is null before and after.
            this._editorHost.ListboxItemsChanged(this._pluginActionName, controlName);
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void InvalidateControls() {
            // Same precondition as ListboxItemsChanged: it needs the host and the action name that
            // Initialize sets and Terminate clears.
            this._editorHost.InvalidateControls(this._pluginActionName);
        }
        
        /// <summary>
        /// 
        /// </summary>
        internal bool InvokeActionEditorStartedEvent(ActionEditorState actionEditorState) {
            // With no subscriber only a warning is traced. The result is true either way, so
            // callers cannot tell from it whether a handler ran.
            if ((this._started == null)) {
                Tracer.Warning("Using Editor.Started but the event is null! Did you forget to register the event han" +
                        "dler?");
            }
            else {
                // The args wrap the caller's state object, so any Set calls a handler makes land
                // in that object's Messages for the caller to read afterwards.
                ActionEditorStartedEventArgs eventArgs = new ActionEditorStartedEventArgs(actionEditorState);
                // The ?. operator reads the field again. If the last handler was removed after the
                // null check, nothing is invoked and no exception follows.
                this._started?.Invoke(this, eventArgs);
            }
            return true;
        }
        
        /// <summary>
        /// Occurs when the editor is started.
        /// </summary>
        public event System.EventHandler<ActionEditorStartedEventArgs> Started {
            // Lock-free subscription: read the current delegate, build a combined one, and publish
            // it with CompareExchange only if the field still holds what was read; otherwise retry
            // with the newer value. Concurrent add and remove calls therefore never overwrite each
            // other's handlers.
            add {
                System.EventHandler<ActionEditorStartedEventArgs> @event;
                System.EventHandler<ActionEditorStartedEventArgs> eventFld = this._started;
                do {
                    @event = eventFld;
                    // Delegate.Combine builds a new delegate and leaves the old one unchanged, so
                    // a raise already in progress keeps invoking the list it read.
                    eventFld = System.Threading.Interlocked.CompareExchange(ref this._started, ((System.EventHandler<ActionEditorStartedEventArgs>)(System.Delegate.Combine(@event, value))), @event);
                }
                while ((eventFld != @event));
            }
            // Mirrors add, using Delegate.Remove. Removing a handler that was never added leaves
            // the list unchanged, and removing the last one sets the field back to null, which
            // triggers the warning path on the next raise.
            remove {
                System.EventHandler<ActionEditorStartedEventArgs> @event;
                System.EventHandler<ActionEditorStartedEventArgs> eventFld = this._started;
                do {
                    @event = eventFld;
                    eventFld = System.Threading.Interlocked.CompareExchange(ref this._started, ((System.EventHandler<ActionEditorStartedEventArgs>)(System.Delegate.Remove(@event, value))), @event);
                }
                while ((eventFld != @event));
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        internal bool InvokeActionEditorFinishedEvent(bool canceled) {
            // Same warn-or-raise pattern as the Started raise, returning true in every case. The
            // canceled flag reaches handlers as IsCanceled.
            if ((this._finished == null)) {
                Tracer.Warning("Using Editor.Finished but the event is null! Did you forget to register the event hand" +
                        "ler?");
            }
            else {
                ActionEditorFinishedEventArgs eventArgs = new ActionEditorFinishedEventArgs(canceled);
                this._finished?.Invoke(this, eventArgs);
            }
            return true;
        }
        
        /// <summary>
        /// Occurs when the editor is dismissed.
        /// </summary>
        public event System.EventHandler<ActionEditorFinishedEventArgs> Finished {
            // Same compare-and-swap loop as Started: retries until the combined delegate is
            // published against an unchanged field.
            add {
                System.EventHandler<ActionEditorFinishedEventArgs> @event;
                System.EventHandler<ActionEditorFinishedEventArgs> eventFld = this._finished;
                do {
                    @event = eventFld;
                    eventFld = System.Threading.Interlocked.CompareExchange(ref this._finished, ((System.EventHandler<ActionEditorFinishedEventArgs>)(System.Delegate.Combine(@event, value))), @event);
                }
                while ((eventFld != @event));
            }
            // Same removal loop as Started, using Delegate.Remove.
            remove {
                System.EventHandler<ActionEditorFinishedEventArgs> @event;
                System.EventHandler<ActionEditorFinishedEventArgs> eventFld = this._finished;
                do {
                    @event = eventFld;
                    eventFld = System.Threading.Interlocked.CompareExchange(ref this._finished, ((System.EventHandler<ActionEditorFinishedEventArgs>)(System.Delegate.Remove(@event, value))), @event);
                }
                while ((eventFld != @event));
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        internal bool InvokeControlValueChangedEvent(ActionEditorState actionEditorState, string controlName) {
            // Same warn-or-raise pattern. The args carry both the state with the current values
            // and the name of the control that changed, so handlers can react to one control.
            if ((this._controlValueChanged == null)) {
                Tracer.Warning("Using Editor.ControlValueChanged but the event is null! Did you forget to register the" +
                        " event handler?");
            }
            else {
                ActionEditorControlValueChangedEventArgs eventArgs = new ActionEditorControlValueChangedEventArgs(actionEditorState, controlName);
                this._controlValueChanged?.Invoke(this, eventArgs);
            }
            return true;
        }
        
        /// <summary>
        /// Occurs when a control value has been changed.
        /// </summary>
        public event System.EventHandler<ActionEditorControlValueChangedEventArgs> ControlValueChanged {
            // Same compare-and-swap subscription loop as Started.
            add {
                System.EventHandler<ActionEditorControlValueChangedEventArgs> @event;
                System.EventHandler<ActionEditorControlValueChangedEventArgs> eventFld = this._controlValueChanged;
                do {
                    @event = eventFld;
                    eventFld = System.Threading.Interlocked.CompareExchange(ref this._controlValueChanged, ((System.EventHandler<ActionEditorControlValueChangedEventArgs>)(System.Delegate.Combine(@event, value))), @event);
                }
                while ((eventFld != @event));
            }
            // Same compare-and-swap removal loop as Started.
            remove {
                System.EventHandler<ActionEditorControlValueChangedEventArgs> @event;
                System.EventHandler<ActionEditorControlValueChangedEventArgs> eventFld = this._controlValueChanged;
                do {
                    @event = eventFld;
                    eventFld = System.Threading.Interlocked.CompareExchange(ref this._controlValueChanged, ((System.EventHandler<ActionEditorControlValueChangedEventArgs>)(System.Delegate.Remove(@event, value))), @event);
                }
                while ((eventFld != @event));
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        internal ActionEditorListboxItemsRequestedEventArgs InvokeListboxItemsRequestedEvent(ActionEditorState actionEditorState, string controlName) {
            // The args are built before the null check, so even with no subscriber the caller gets
            // a usable object with an empty Items list and a null SelectedItemName.
            ActionEditorListboxItemsRequestedEventArgs listboxItemsRequestedEventArgs = new ActionEditorListboxItemsRequestedEventArgs(actionEditorState, controlName);
            if ((this._listboxItemsRequested == null)) {
                Tracer.Warning("Using Editor.ListboxItemsRequested but the event is null! Did you forget to register " +
                        "the event handler?");
            }
            else {
                this._listboxItemsRequested?.Invoke(this, listboxItemsRequestedEventArgs);
            }
            // The handlers' answer travels back in this returned object, not in the state's
            // Messages, unlike the other raises, which only return true.
            return listboxItemsRequestedEventArgs;
        }
        
        /// <summary>
        /// Occurs when the editor requests the list box items.
        /// </summary>
        public event System.EventHandler<ActionEditorListboxItemsRequestedEventArgs> ListboxItemsRequested {
            // Same compare-and-swap subscription loop as Started.
            add {
                System.EventHandler<ActionEditorListboxItemsRequestedEventArgs> @event;
                System.EventHandler<ActionEditorListboxItemsRequestedEventArgs> eventFld = this._listboxItemsRequested;
                do {
                    @event = eventFld;
                    eventFld = System.Threading.Interlocked.CompareExchange(ref this._listboxItemsRequested, ((System.EventHandler<ActionEditorListboxItemsRequestedEventArgs>)(System.Delegate.Combine(@event, value))), @event);
                }
                while ((eventFld != @event));
            }
            // Same compare-and-swap removal loop as Started.
            remove {
                System.EventHandler<ActionEditorListboxItemsRequestedEventArgs> @event;
                System.EventHandler<ActionEditorListboxItemsRequestedEventArgs> eventFld = this._listboxItemsRequested;
                do {
                    @event = eventFld;
                    eventFld = System.Threading.Interlocked.CompareExchange(ref this._listboxItemsRequested, ((System.EventHandler<ActionEditorListboxItemsRequestedEventArgs>)(System.Delegate.Remove(@event, value))), @event);
                }
                while ((eventFld != @event));
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        internal bool InvokeControlsStateRequestedEvent(ActionEditorState actionEditorState) {
            // Same warn-or-raise pattern, again returning true whether or not a handler ran.
            // Handlers typically answer through Set calls on the state.
            if ((this._controlsStateRequested == null)) {
                Tracer.Warning("Using Editor.ControlsStateRequested but the event is null! Did you forget to register" +
                        " the event handler?");
            }
            else {
                ActionEditorControlsStateRequestedEventArgs eventArgs = new ActionEditorControlsStateRequestedEventArgs(actionEditorState);
                this._controlsStateRequested?.Invoke(this, eventArgs);
            }
            return true;
        }
        
        /// <summary>
        /// Occurs when the editor requests the states of all the controls.
        /// </summary>
        public event System.EventHandler<ActionEditorControlsStateRequestedEventArgs> ControlsStateRequested {
            // Same compare-and-swap subscription loop as Started.
            add {
                System.EventHandler<ActionEditorControlsStateRequestedEventArgs> @event;
                System.EventHandler<ActionEditorControlsStateRequestedEventArgs> eventFld = this._controlsStateRequested;
                do {
                    @event = eventFld;
                    eventFld = System.Threading.Interlocked.CompareExchange(ref this._controlsStateRequested, ((System.EventHandler<ActionEditorControlsStateRequestedEventArgs>)(System.Delegate.Combine(@event, value))), @event);
                }
                while ((eventFld != @event));
            }
            // Same compare-and-swap removal loop as Started.
            remove {
                System.EventHandler<ActionEditorControlsStateRequestedEventArgs> @event;
                System.EventHandler<ActionEditorControlsStateRequestedEventArgs> eventFld = this._controlsStateRequested;
                do {
                    @event = eventFld;
                    eventFld = System.Threading.Interlocked.CompareExchange(ref this._controlsStateRequested, ((System.EventHandler<ActionEditorControlsStateRequestedEventArgs>)(System.Delegate.Remove(@event, value))), @event);
                }
                while ((eventFld != @event));
            }
        }
    }
    
    /// <summary>
    /// Zalbevan Raw Application action editor control wrapper for plugins
    /// </summary>
    public class ActionEditorControlState {
        
        /// <summary>
        /// 
        /// </summary>
        private string _controlName;
        
        /// <summary>
        /// 
        /// </summary>
        private string _value;
        
        /// <summary>
        /// 
        /// </summary>
        private bool _isEnabled;
        
        /// <summary>
        /// 
        /// </summary>
        private bool _isVisible;
        
        /// <summary>
        /// 
        /// </summary>
        public string Name {
            // Key under which ActionEditorState files this entry. A null Name, or two entries
            // sharing a Name, makes the state constructor throw.
            get {
                return this._controlName;
            }
            set {
                this._controlName = value;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public string Value {
            // The current value as text. GetControlValue returns it unchanged, including null.
            get {
                return this._value;
            }
            set {
                this._value = value;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public bool IsEnabled {
            get {
                return this._isEnabled;
            }
            set {
                this._isEnabled = value;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public bool IsVisible {
            get {
                return this._isVisible;
            }
            set {
                this._isVisible = value;
            }
        }
    }
    
    /// <summary>
    /// Zalbevan Raw Application action editor control wrapper for plugins
    /// </summary>
    public class ActionEditorMessage {
        
        /// <summary>
        /// 
        /// </summary>
        private readonly string _controlName;
        
        /// <summary>
        /// 
        /// </summary>
        private readonly string _messageName;
        
        /// <summary>
        /// 
        /// </summary>
        private readonly string _messageValue;
        
        /// <summary>
        /// 
        /// </summary>
        private string _hint;
        
        /// <summary>
        /// 
        /// </summary>
        public string ControlName {
            // ControlName, MessageName and MessageValue are fixed by the constructor; only Hint
            // can change afterwards.
            get {
                return this._controlName;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public string MessageName {
            get {
                return this._messageName;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public string MessageValue {
            get {
                return this._messageValue;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public string Hint {
            get {
                return this._hint;
            }
            // Changed only through SetHint.
            private set {
                this._hint = value;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorMessage(string controlName, string messageName, string messageValue) {
            // No argument checks are made. SetDisplayName relies on this to pass a null control
            // name for a message that concerns the whole editor.
            this._controlName = controlName;
            this._messageName = messageName;
            this._messageValue = messageValue;
        }
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorMessage SetHint(string hint) {
            // Returns the same message so the hint can be set in the same expression that created
            // it, as SetValidity does.
            this.Hint = hint;
            return this;
        }
    }
    
    /// <summary>
    /// Zalbevan Raw Application action editor control wrapper for plugins. Primary purpose of this class is to hold state for a single ActionEditor
    /// </summary>
    public class ActionEditorState {
        
        /// <summary>
        /// 
        /// </summary>
        private readonly DictionaryNoCase<ActionEditorControlState> _controlStates = new DictionaryNoCase<ActionEditorControlState>();
        
        /// <summary>
        /// 
        /// </summary>
        private readonly List<ActionEditorMessage> _messages = new List<ActionEditorMessage>();
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorState(ActionEditorControlState[] actionStates) {
            // A null array yields a state with no entries, where every lookup returns null.
            if ((actionStates != null)) {
                // ToDictionary throws on a null Name or on two entries with equal names, so the
                // array must hold distinct, non-null names.
                Dictionary<string, ActionEditorControlState> dictionaryWithCurrentValues = actionStates.ToDictionary(a => a.Name, a => a);
                // Copied into the DictionaryNoCase, so later lookups use that dictionary's
                // matching rather than the default comparer of the temporary dictionary.
                this._controlStates.AddRange(dictionaryWithCurrentValues);
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorControlState GetControlState(string controlName) {
            ActionEditorControlState value;
            // Unknown names give null rather than an exception.
            if (!this._controlStates.TryGetValue(controlName, out value)) {
                return null;
            }
            return value;
        }
        
        /// <summary>
        /// 
        /// </summary>
        public string GetControlValue(string controlName) {
            // Null both for an unknown control and for a known control whose value is null; this
            // method cannot tell the two apart.
            return (this.GetControlState(controlName))?.Value;
        }
        
        /// <summary>
        /// 
        /// </summary>
        internal List<ActionEditorMessage> Messages {
            // Exposes the live list. Messages accumulate in call order and are never merged, so
            // two SetValue calls for one control leave two entries, the later one last.
            get {
                return this._messages;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        private ActionEditorMessage AddMessage(string controlName, string messageName, bool messageValue) {
            // Booleans travel as the lowercase strings "true" and "false".
            return this.AddMessage(controlName, messageName, (messageValue ? "true" : "false"));
        }
        
        /// <summary>
        /// 
        /// </summary>
        private ActionEditorMessage AddMessage(string controlName, string messageName, string messageValue) {
            // Every Set method ends here: a new message is appended to the list and returned, so a
            // caller can still attach a hint to it.
            ActionEditorMessage editorMessage = new ActionEditorMessage(controlName, messageName, messageValue);
            this.Messages.Add(editorMessage);
            return editorMessage;
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SetValue(string controlName, string value) {
            // Only queues a message. The state's own control entries keep their old values, so
            // GetControlValue keeps returning the value the state was created with.
            this.AddMessage(controlName, "value", value);
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SetValidity(string controlName, bool isValid, string hint = null) {
            // The hint defaults to null. For example, SetValidity("x", false, "Required") queues a
            // "validity" message with value "false" and hint "Required".
            this.AddMessage(controlName, "validity", isValid).SetHint(hint);
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SetEnabled(string controlName, bool isEnabled) {
            // Queued as "enabled" with "true" or "false"; IsEnabled on the stored control state is
            // not touched.
            this.AddMessage(controlName, "enabled", isEnabled);
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SetVisibility(string controlName, bool isVisible) {
            // Queued as "visible" with "true" or "false"; IsVisible on the stored control state is
            // not touched.
            this.AddMessage(controlName, "visible", isVisible);
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SetMinLength(string controlName, int minLength) {
            // For example, SetMinLength("name", 3) queues a "min-length" message with value "3".
            this.AddMessage(controlName, "min-length", minLength.ToString());
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SetMaxLength(string controlName, int maxLength) {
            // Queued as "max-length" with the number formatted by int.ToString.
            this.AddMessage(controlName, "max-length", maxLength.ToString());
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SetLabelText(string controlName, string value) {
            // Queued under the message name "label-value", carrying the new label text as given.
            this.AddMessage(controlName, "label-value", value);
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SetDisplayName(string displayName) {
            // The null control name marks this message as concerning the editor rather than any
            // single control.
            this.AddMessage(null, "title", displayName);
        }
    }
    
    /// <summary>
    /// 
    /// </summary>
    public abstract class ActionEditorControlEventArgs : ActionEditorStateEventArgs {
        
        /// <summary>
        /// 
        /// </summary>
        private readonly string _controlName;
        
        /// <summary>
        /// 
        /// </summary>
        public string ControlName {
            get {
                return this._controlName;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorControlEventArgs(ActionEditorState actionEditorState, string controlName) : 
                base(actionEditorState) {
            // Adds the control name on top of the state kept by the base args, so control-specific
            // events carry both.
            this._controlName = controlName;
        }
    }
    
    /// <summary>
    /// 
    /// </summary>
    public class ActionEditorControlsStateRequestedEventArgs : ActionEditorStateEventArgs {
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorControlsStateRequestedEventArgs(ActionEditorState actionEditorState) : 
                base(actionEditorState) {
        }
    }
    
    /// <summary>
    /// 
    /// </summary>
    public class ActionEditorControlValueChangedEventArgs : ActionEditorControlEventArgs {
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorControlValueChangedEventArgs(ActionEditorState actionEditorState, string controlName) : 
                base(actionEditorState, controlName) {
        }
    }
    
    /// <summary>
    /// 
    /// </summary>
    public class ActionEditorFinishedEventArgs : global::System.EventArgs {
        
        /// <summary>
        /// 
        /// </summary>
        private readonly bool _isCanceled;
        
        /// <summary>
        /// 
        /// </summary>
        public bool IsCanceled {
            // Reports the flag passed to the constructor; it cannot change afterwards.
            get {
                return this._isCanceled;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorFinishedEventArgs(bool isCanceled) {
            this._isCanceled = isCanceled;
        }
    }
    
    /// <summary>
    /// 
    /// </summary>
    public class ActionEditorListboxItemsRequestedEventArgs : ActionEditorControlEventArgs {
        
        /// <summary>
        /// 
        /// </summary>
        private readonly List<ActionEditorListboxItem> _items = new List<ActionEditorListboxItem>();
        
        /// <summary>
        /// 
        /// </summary>
        private string _selectedItemName;
        
        /// <summary>
        /// 
        /// </summary>
        public List<ActionEditorListboxItem> Items {
            // Handlers may add to this list directly or through AddItem. Because the same list is
            // handed back in the returned args, the caller sees every addition.
            get {
                return this._items;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public string SelectedItemName {
            // Stays null unless a handler calls SetSelectedItemName.
            get {
                return this._selectedItemName;
            }
            private set {
                this._selectedItemName = value;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorListboxItemsRequestedEventArgs(ActionEditorState actionEditorState, string controlName) : 
                base(actionEditorState, controlName) {
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void AddItem(string name, string displayName, string description) {
            // Items are appended in call order, with no check for duplicate names.
            this.Items.Add(new ActionEditorListboxItem(name, displayName, description));
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SetSelectedItemName(string selectedItemName) {
            // The name is stored as given and is not checked against Items.
            this.SelectedItemName = selectedItemName;
        }
    }
    
    /// <summary>
    /// 
    /// </summary>
    public class ActionEditorStartedEventArgs : ActionEditorStateEventArgs {
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorStartedEventArgs(ActionEditorState actionEditorState) : 
                base(actionEditorState) {
        }
    }
    
    /// <summary>
    /// 
    /// </summary>
    public abstract class ActionEditorStateEventArgs : global::System.EventArgs {
        
        /// <summary>
        /// 
        /// </summary>
        private readonly ActionEditorState _actionState;
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorState ActionEditorState {
            get {
                return this._actionState;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public ActionEditorStateEventArgs(ActionEditorState actionEditorState) {
            // Keeps the reference rather than a copy, so every args object built from one state
            // shares its values and its Messages list.
            this._actionState = actionEditorState;
        }
    }
    
    /// <summary>
    /// Base class for all event args that are related to controls inside the action editor. It contains information
    /// which control has triggered the event
    /// </summary>
    public abstract class PluginActionEditorControlEventArgs : PluginActionEditorEventArgs {
        
        private readonly string _controlName;
        
        /// <summary>
        /// Name of the control that raised the event.
        /// </summary>
        public string ControlName {
            get {
                return _controlName;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public PluginActionEditorControlEventArgs(string actionName, string controlName) : 
                base(actionName) {
            // Only the control name is kept here; the action name is passed on to the base class.
            this._controlName = controlName;
        }
    }
}
