namespace Zalbevan
{
    using System;

    /// <summary>
    /// Base class for the commands a plugin defines in code. The plugin finds its subclasses by
    /// reflection, initializes and loads them, and keeps them in Plugin.DynamicCommands under
    /// CommandName; a button press runs RunCommand.
    /// </summary>
    public abstract class PluginDynamicCommand : PluginDynamicAction
    {
        /// <summary>
        /// A command named after its type, with no display name of its own.
        /// </summary>
        protected PluginDynamicCommand(DeviceType supportedDevices = DeviceType.All)
            : base(true, false, supportedDevices)
        {
        }

        protected PluginDynamicCommand(String displayName, String description, String groupName, DeviceType supportedDevices = DeviceType.All)
            : base(true, false, displayName, description, groupName, supportedDevices)
        {
        }

        /// <summary>
        /// The name the command is registered under; the second part of its action strings.
        /// </summary>
        public String CommandName => this.Name;
    }
}
