/*
 * Declares a checkbox control whose default checked state starts as false and can be changed
 * through SetDefaultValue.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorCheckbox : ActionEditorControl<ActionEditorCheckbox>
    {
        public Boolean DefaultValue { get; private set; }

        public ActionEditorCheckbox(String name, String labelText, String description = null) : base(ActionEditorControlType.Checkbox, name, labelText, description)
        {
        }

        /// <summary>
        /// Returns this instance so the call can be chained onto the constructor.
        /// </summary>
        public ActionEditorCheckbox SetDefaultValue(Boolean defaultValue)
        {
            this.DefaultValue = defaultValue;
            return this;
        }
    }
}
