/*
 * Abstract base for action-editor events about one control, adding the control name to the action
 * name held by its parent.
 */
using System;

namespace Zalbevan
{
    public abstract class PluginActionEditorControlEventArgs : PluginActionEditorEventArgs
    {
        public String ControlName { get; }

        public PluginActionEditorControlEventArgs(String actionName, String controlName)
            : base(actionName)
        {
            this.ControlName = controlName;
        }
    }
}
