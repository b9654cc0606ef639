namespace Zalbevan
{
    using System;

    /// <summary>
    /// Sends events from a plugin to whatever monitors the plugin's activity (usage statistics,
    /// activity logs): the host subscribes to the events, the plugin reports through the Send
    /// methods. Events are raised on a thread-pool task with the plugin as sender.
    /// </summary>
    public class PluginEventSender
    {
        public PluginEventSender(Plugin plugin)
        {
            this.Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));
        }

        /// <summary>
        /// The plugin whose events are sent.
        /// </summary>
        public Plugin Plugin { get; }

        /// <summary>
        /// Raised when the plugin reports that one of its actions was executed.
        /// </summary>
        public event EventHandler<PluginActionExecutedEventArgs> ActionExecuted;

        /// <summary>
        /// Reports that the action was executed; clicks is the number of presses or dial ticks.
        /// </summary>
        public void SendActionExecuted(String actionName, Int32 clicks)
            => Helpers.BeginInvoke(this.ActionExecuted, this.Plugin, new PluginActionExecutedEventArgs(actionName, clicks));
    }
}
