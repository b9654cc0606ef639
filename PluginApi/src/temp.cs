namespace Zalbevan
{
    using System;

    /// <summary>
    /// Adds the list control's name to the action name carried by the base type, so a handler that
    /// only checks for the base type still refreshes the whole action. ControlName is stored as
    /// given, null included.
    /// </summary>
    public class ActionEditorListboxItemsChangedEventArgs : ActionEditorControlsInvalidatedEventArgs
    {
        /// <summary>
        /// The name of the control that has been changed.
        /// </summary>
        public string ControlName { get; }

        /// <summary>
        /// Constructor for event arguments for changes to items in a listbox control.
        /// </summary>
        /// <param name="actionName">The identifier of the action that the control belongs to.</param>
        /// <param name="controlName">The name of the control.</param>
        public ActionEditorListboxItemsChangedEventArgs(string actionName, string controlName) :
            base(actionName)
            => this.ControlName = controlName;
    }

    /// <summary>
    /// Carries only the action name, so handlers refresh every control of that action. Both
    /// properties are read-only and set once in the constructor.
    /// </summary>
    public class ActionEditorControlsInvalidatedEventArgs : EventArgs
    {
        /// <summary>
        /// The identifier of the action that the control belongs to.
        /// </summary>
        public string ActionName { get; }

        /// <summary>
        /// Constructor for event arguments for changes to controls when used in an action editor.
        /// </summary>
        /// <param name="actionName">The identifier of the action that the control belongs to.</param>
        public ActionEditorControlsInvalidatedEventArgs(string actionName) => this.ActionName = actionName;
    }
}
