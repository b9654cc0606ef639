namespace Zalbevan
{
    using System;

    /// <summary>
    /// Typed base of the action-editor controls: T is the concrete control class, so
    /// <see cref="ActionEditor.AddControlEx{T}"/> and the fluent setters of the controls hand the
    /// concrete type back. Adds the label text and the description the editor shows with the control.
    /// </summary>
    public abstract class ActionEditorControl<T> : ActionEditorControlBase
        where T : ActionEditorControlBase
    {
        /// <summary>
        /// The text of the control's label; null for controls without one (hidden, separator).
        /// </summary>
        public String LabelText { get; private set; }

        /// <summary>
        /// The description shown with the control; may be null.
        /// </summary>
        public String Description { get; private set; }

        protected ActionEditorControl(ActionEditorControlType type, String name, String labelText, String description)
            : base(type, name)
        {
            this.LabelText = labelText;
            this.Description = description;
        }
    }
}
