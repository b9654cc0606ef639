/*
 * Abstract root of the action-editor event data, holding the action name that each derived event
 * carries.
 */
using System;

namespace Zalbevan
{
    public abstract class PluginActionEditorEventArgs : EventArgs
    {
        public String ActionName { get; }

        public PluginActionEditorEventArgs(String actionName)
        {
            this.ActionName = actionName;
        }
    }
}
