namespace Zalbevan.Service
{
    using System;

    /// <summary>
    /// The service's "plugin installation finished" event: which plugin it installed or uninstalled, and
    /// its error code (0 on success).
    /// </summary>
    public class ControlBusPluginInstallationFinishedEventArgs : EventArgs
    {
        public String PluginName { get; set; }

        public Int32 ErrorCode { get; set; }
    }
}
