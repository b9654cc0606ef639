/*
 * Declares an up/down number control of the NumericUpDown type, using the range rules from its
 * base.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorNumericUpDown : ActionEditorNumberSelector
    {
        public ActionEditorNumericUpDown(String name, String labelText, String description = null) : base(ActionEditorControlType.NumericUpDown, name, labelText, description)
        {
        }
    }
}
