/*
 * Declares a hidden control that has only a name, passing null label and description.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorHidden : ActionEditorControl<ActionEditorHidden>
    {
        public ActionEditorHidden(String name) : base(ActionEditorControlType.Hidden, name, null, null)
        {
        }
    }
}
