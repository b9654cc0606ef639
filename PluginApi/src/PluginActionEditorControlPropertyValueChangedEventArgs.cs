/*
 * Event data for a change to one property of a named editor control; the property name and new
 * value are kept as strings exactly as passed.
 */
using System;

namespace Zalbevan
{
    public class PluginActionEditorControlPropertyValueChangedEventArgs : PluginActionEditorControlEventArgs
    {
        public String PropertyName { get; }

        public String PropertyValue { get; }

        public PluginActionEditorControlPropertyValueChangedEventArgs(String actionName, String controlName, String propertyName, String propertyValue)
            : base(actionName, controlName)
        {
            this.PropertyName = propertyName;
            this.PropertyValue = propertyValue;
        }
    }
}
