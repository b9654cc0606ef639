/*
 * Event-argument classes that carry fixed values for plugin notifications. One reports a mode
 * change with an optional sub-mode, one a request to run a generic action, and one a pair of flags
 * saying which kinds of plugin actions changed. Each copies its constructor arguments into
 * readonly fields and exposes them through read-only properties.
 */
namespace Zalbevan
{
    using System;

    /// <summary>
    /// Provides information for the <see cref="Plugin.ModeChanged"/> event.
    /// </summary>
    public class PluginModeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The fields are readonly, so the values are fixed at construction and stay the same for
        /// every handler.
        /// </summary>
        private readonly Plugin    plugin;
        private readonly PluginMode mode;
        /// <summary>
        /// May be null; ModeOrSubMode then returns mode, and otherwise subMode takes precedence.
        /// </summary>
        private readonly PluginMode subMode;

        /// <summary>
        /// Gets the associated <see cref="Plugin"/>.
        /// </summary>
        public Plugin Plugin => this.plugin;

        /// <summary>
        /// Gets the value of <see cref="Plugin.Mode"/>.
        /// </summary>
        public PluginMode Mode => this.mode;

        /// <summary>
        /// Gets the value of <see cref="Plugin.SubMode"/>.
        /// </summary>
        public PluginMode SubMode => this.subMode;

        /// <summary>
        /// Gets the value of <see cref="Plugin.ModeOrSubMode"/>.
        /// </summary>
        public PluginMode ModeOrSubMode => this.SubMode ?? this.Mode;

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginModeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="plugin">Associated <see cref="Plugin"/></param>
        /// <param name="mode">One of the <see cref="PluginMode"/> values</param>
        /// <param name="subMode">One of the <see cref="PluginMode"/> values</param>
        public PluginModeChangedEventArgs(Plugin plugin, PluginMode mode, PluginMode subMode)
        {
            // Arguments are stored without null checks, so a null plugin or mode reaches handlers
            // unchanged.
            this.plugin = plugin;
            this.mode = mode;
            this.subMode = subMode;
        }
    }

    /// <summary>
    /// Provides information for the <see cref="Plugin.ExecuteGenericActionRequest"/> event.
    /// </summary>
    public class ExecuteGenericActionRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Has the same shape as the arguments of PluginDynamicFolder.ExecuteGenericAction, plus
        /// the plugin.
        /// </summary>
        private readonly Plugin plugin;
        private readonly String actionName;
        private readonly String actionParameter;
        /// <summary>
        /// An Int32 step count; PluginDynamicFolder.Close passes 0 in the matching argument of
        /// ExecuteGenericAction.
        /// </summary>
        private readonly Int32 diff;

        /// <summary>
        /// Gets the associated <see cref="Plugin"/>.
        /// </summary>
        public Plugin Plugin => this.plugin;

        /// <summary>
        /// Gets the name of a generic action. For example: volume.
        /// </summary>
        public String ActionName => this.actionName;

        /// <summary>
        /// Gets the parameter corresponding to number of actions to execute and their direction. Zero means None.
        /// </summary>
        public String ActionParameter => this.actionParameter;

        /// <summary>
        /// Gets the value of <see cref="PluginAdjustment.ApplyAdjustment"/> parameter if action name is equal to an action currently associated with a <see cref="PluginDynamicFolder.GetWheelToolNames"/> item,
        /// zero otherwise.
        /// </summary>
        public Int32 Diff => this.diff;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecuteGenericActionRequestEventArgs"/> class.
        /// </summary>
        public ExecuteGenericActionRequestEventArgs(Plugin plugin, String actionName, String actionParameter, Int32 diff)
        {
            // Stored as given; actionParameter stays a string, so any numeric meaning is left to
            // whoever reads it.
            this.plugin = plugin;
            this.actionName = actionName;
            this.actionParameter = actionParameter;
            this.diff = diff;
        }
    }

    /// <summary>
    /// Provides information for the <see cref="Plugin.PluginActionsChanged"/> event.
    /// </summary>
    public class PluginActionsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only the plugin's name, not the Plugin object as the other two classes do.
        /// </summary>
        private readonly String pluginName;
        /// <summary>
        /// The two flags are independent: both may be true, or both false.
        /// </summary>
        private readonly Boolean commandsModified;
        private readonly Boolean adjustmentsModified;

        /// <summary>
        /// Gets the plugin name.
        /// </summary>
        public String PluginName => this.pluginName;

        /// <summary>
        /// Gets a value indicating whether there are modified command actions.
        /// </summary>
        public Boolean CommandsModified => this.commandsModified;

        /// <summary>
        /// Gets a value indicating whether there are modified adjustment actions.
        /// </summary>
        public Boolean AdjustmentsModified => this.adjustmentsModified;

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginActionsChangedEventArgs"/> class.
        /// </summary>
        /// <param name="pluginName">Associated plugin name</param>
        /// <param name="commandsModified">Value indicating if <see cref="PluginCommand"/> actions are modified</param>
        /// <param name="adjustmentsModified">Value indicating if <see cref="PluginAdjustment"/> actions are modified</param>
        public PluginActionsChangedEventArgs(String pluginName, Boolean commandsModified, Boolean adjustmentsModified)
        {
            // Values are copied verbatim without validation.
            this.pluginName = pluginName;
            this.commandsModified = commandsModified;
            this.adjustmentsModified = adjustmentsModified;
        }
    }
}
