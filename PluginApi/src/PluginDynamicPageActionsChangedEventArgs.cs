/*
 * Read-only event data naming a plugin and one of its pages whose dynamic actions changed, both
 * set by the constructor.
 */
namespace Zalbevan
{
    using System;

    public class PluginDynamicPageActionsChangedEventArgs : EventArgs
    {
        public String PluginName { get; }

        public String PageName { get; }

        public PluginDynamicPageActionsChangedEventArgs(String pluginName, String pageName)
        {
            this.PluginName = pluginName;
            this.PageName = pageName;
        }
    }
}
