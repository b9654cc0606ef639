/*
 * Declares a label control of the Label type, with a name, label text and optional description.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorLabel : ActionEditorControl<ActionEditorLabel>
    {
        public ActionEditorLabel(String name, String labelText, String description = null) : base(ActionEditorControlType.Label, name, labelText, description)
        {
        }
    }
}
