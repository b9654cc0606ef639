/*
 * Declares a listbox control built on the textbox base, so it also supports a placeholder.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorListbox : ActionEditorTextboxBase<ActionEditorListbox>
    {
        public ActionEditorListbox(String name, String labelText, String description = null) : base(ActionEditorControlType.Listbox, name, labelText, description)
        {
        }
    }
}
