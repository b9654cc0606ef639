/*
 * Event data for a change of a control's value, carrying the value alongside a separate display
 * name; both strings are stored unchanged with the action and control names.
 */
using System;

namespace Zalbevan
{
    public class PluginActionEditorControlValueChangedEventArgs : PluginActionEditorControlEventArgs
    {
        public String ControlValue { get; }

        public String ControlDisplayName { get; }

        public PluginActionEditorControlValueChangedEventArgs(String actionName, String controlName, String controlValue, String controlDisplayName)
            : base(actionName, controlName)
        {
            this.ControlValue = controlValue;
            this.ControlDisplayName = controlDisplayName;
        }
    }
}
