/*
 * Read-only event data reporting that the action names of a named dynamic folder in a named plugin
 * changed, together with a DeviceControlType value, all fixed by the constructor.
 */
namespace Zalbevan
{
    using System;

    public class PluginDynamicFolderActionNamesChangedEventArgs : EventArgs
    {
        public String PluginName { get; }

        public String DynamicFolderName { get; }

        public DeviceControlType DeviceControlTypes { get; }

        public PluginDynamicFolderActionNamesChangedEventArgs(String pluginName, String dynamicFolderName, DeviceControlType deviceControlTypes)
        {
            this.PluginName = pluginName;
            this.DeviceControlTypes = deviceControlTypes;
            this.DynamicFolderName = dynamicFolderName;
        }
    }
}
