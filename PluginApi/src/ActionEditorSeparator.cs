/*
 * A named separator control that passes no label text and no description to its base.
 */
using System;

namespace Zalbevan
{
    public class ActionEditorSeparator : ActionEditorControl<ActionEditorSeparator>
    {
        public ActionEditorSeparator(String name)
            : base(ActionEditorControlType.Separator, name, null, null)
        { }
    }
}
