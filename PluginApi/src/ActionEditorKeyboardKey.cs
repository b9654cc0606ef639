/*
 * Declares a keyboard-key control whose behavior starts as KeyboardKey and can be switched through
 * the chainable SetBehavior.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorKeyboardKey : ActionEditorControl<ActionEditorKeyboardKey>
    {
        public ActionEditorKeyboardKeyBehavior Behavior { get; private set; } = ActionEditorKeyboardKeyBehavior.KeyboardKey;

        public ActionEditorKeyboardKey(String name, String labelText, String description = null) : base(ActionEditorControlType.KeyboardKey, name, labelText, description)
        {
        }

        /// <summary>
        /// Selects the behavior of this control.
        /// </summary>
        public ActionEditorKeyboardKey SetBehavior(ActionEditorKeyboardKeyBehavior behavior)
        {
            // Any enum value is stored as given, with no check.
            this.Behavior = behavior;
            return this;
        }
    }
}
