/*
 * Event data signalling that a listbox's items changed, carrying only the action and control
 * names.
 */
using System;

namespace Zalbevan
{
    public class PluginActionEditorListboxItemsChangedEventArgs : PluginActionEditorControlEventArgs
    {
        public PluginActionEditorListboxItemsChangedEventArgs(String actionName, String controlName)
            : base(actionName, controlName)
        { }
    }
}
