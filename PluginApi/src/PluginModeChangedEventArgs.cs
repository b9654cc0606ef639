namespace Zalbevan
{
    using System;

    /// <summary>
    ///     Event argument associated with <see cref="PluginService.ModeChanged" /> event.
    /// </summary>
    public class PluginModeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// These are assigned once in the constructor and never change.
        /// </summary>
        private readonly Plugin plugin;
        private readonly PluginMode mode;
        private readonly PluginMode subMode;

        /// <summary>
        ///     Gets the <see cref="Plugin" /> that caused the event.
        /// </summary>
        public Plugin Plugin => this.plugin;

        /// <summary>
        ///     Gets the changed event <see cref="PluginMode" /> type.
        /// </summary>
        public PluginMode Mode => this.mode;

        /// <summary>
        ///     Gets the changed event <see cref="PluginMode" /> incremental type for the current
        ///     <see cref="Mode" />.
        /// </summary>
        public PluginMode SubMode => this.subMode;

        /// <summary>
        ///     Gets the changed event <see cref="PluginMode" /> of type <see cref="Mode" /> or
        ///     <see cref="SubMode" />. WARNING Setting mode for plugin does not guarantee that all
        ///     plugins are clear on the events.
        /// </summary>
        public PluginMode ModeOrSubMode => this.SubMode ?? this.Mode;

        /// <summary>
        /// Constructor
        /// </summary>
        public PluginModeChangedEventArgs(Plugin plugin, PluginMode mode, PluginMode subMode)
        {
            // Nothing is validated. When subMode is null, ModeOrSubMode falls back to mode, and if
            // both are null it yields null.
            this.plugin = plugin;
            this.mode = mode;
            this.subMode = subMode;
        }
    }
}
