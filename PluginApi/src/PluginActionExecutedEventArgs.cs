/*
 * Carries the name of an executed action and a click count as read-only event data, set once by
 * the constructor.
 */
namespace Zalbevan
{
    using System;

    public class PluginActionExecutedEventArgs : EventArgs
    {
        public String ActionName { get; }

        public Int32 Clicks { get; }

        public PluginActionExecutedEventArgs(String actionName, Int32 clicks)
        {
            this.ActionName = actionName;
            this.Clicks = clicks;
        }
    }
}
