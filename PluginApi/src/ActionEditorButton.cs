/*
 * Declares a button control of the Button type, with a name, label text and optional description.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorButton : ActionEditorControl<ActionEditorButton>
    {
        public ActionEditorButton(String name, String labelText, String description = null) : base(ActionEditorControlType.Button, name, labelText, description)
        {
        }
    }
}
