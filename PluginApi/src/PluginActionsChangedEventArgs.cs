namespace Zalbevan
{
    using System;

    /// <summary>
    ///     Event argument associated with <see cref="PluginActionsChangedHandler" /> event.
    /// </summary>
    public class PluginActionsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// These are assigned once in the constructor and never change. The two flags are
        /// independent, so both, either or neither may be set.
        /// </summary>
        private readonly String pluginName;
        private readonly Boolean commandsModified;
        private readonly Boolean adjustmentsModified;

        /// <summary>
        ///     Gets the plugin name.
        /// </summary>
        public String PluginName => this.pluginName;

        /// <summary>
        ///     Gets the flag that indicates whether commands have been modified.
        /// </summary>
        public Boolean CommandsModified => this.commandsModified;

        /// <summary>
        ///     Gets the flag that indicates whether adjustments have been modified.
        /// </summary>
        public Boolean AdjustmentsModified => this.adjustmentsModified;

        /// <summary>
        /// Constructor
        /// </summary>
        public PluginActionsChangedEventArgs(String pluginName, Boolean commandsModified, Boolean adjustmentsModified)
        {
            // Nothing is validated, so pluginName may be null or empty.
            this.pluginName = pluginName;
            this.commandsModified = commandsModified;
            this.adjustmentsModified = adjustmentsModified;
        }
    }
}
