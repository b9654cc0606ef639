namespace Zalbevan
{
    using System;

    /// <summary>
    ///     Event argument associated with <see cref="PluginService.ExecuteGenericActionRequest" /> event.
    /// </summary>
    public class ExecuteGenericActionRequestEventArgs : EventArgs
    {
        /// <summary>
        /// These are assigned once in the constructor and never change.
        /// </summary>
        private readonly Plugin plugin;
        private readonly String actionName;
        private readonly String actionParameter;
        private readonly Int32 diff;

        /// <summary>
        ///     Gets the <see cref="Plugin" /> that caused the event.
        /// </summary>
        public Plugin Plugin => this.plugin;

        /// <summary>
        ///     Gets the generic action which Zalbevan service needs plugin to execute.
        /// </summary>
        public String ActionName => this.actionName;

        /// <summary>
        ///     Gets the generic action parameter which Zalbevan service needs plugin to execute with.
        /// </summary>
        public String ActionParameter => this.actionParameter;

        /// <summary>
        /// Gets the difference value to current adjustment value when <see cref="ActionName" /> is adjustment. Positive
        /// value if turn right, otherwise negative value.?
        /// </summary>
        public Int32 Diff => this.diff;

        /// <summary>
        /// The values are stored as given, without validation. Diff is meaningful only for
        /// adjustments, and callers that are not adjusting may pass 0.
        /// </summary>
        public ExecuteGenericActionRequestEventArgs(Plugin plugin, String actionName, String actionParameter, Int32 diff)
        {
            this.plugin = plugin;
            this.actionName = actionName;
            this.actionParameter = actionParameter;
            this.diff = diff;
        }
    }
}
