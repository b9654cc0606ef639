/*
 * Adds an optional placeholder to text-entry controls; SetPlaceholder returns the instance typed
 * as the derived control T, so chained calls can still reach the derived setters.
 */
namespace Zalbevan
{
    using System;

    public abstract class ActionEditorTextboxBase<T> : ActionEditorControl<T>
        where T : ActionEditorControlBase
    {
        public String Placeholder { get; private set; }

        protected ActionEditorTextboxBase(ActionEditorControlType type, String name, String labelText, String description) : base(type, name, labelText, description)
        {
        }

        public T SetPlaceholder(String placeholder)
        {
            this.Placeholder = placeholder;
            return this as T;
        }
    }
}
