/*
 * Event data naming only the action whose editor controls were invalidated.
 */
using System;

namespace Zalbevan
{
    public class PluginActionEditorControlsInvalidatedEventArgs : PluginActionEditorEventArgs
    {
        public PluginActionEditorControlsInvalidatedEventArgs(String actionName)
            : base(actionName)
        { }
    }
}
