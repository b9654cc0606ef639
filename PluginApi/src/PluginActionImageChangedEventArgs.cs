/*
 * Read-only event data naming an action whose image changed, with a flag saying whether all its
 * parameters are affected; the adjustment-value event data derives from it.
 */
namespace Zalbevan
{
    using System;

    public class PluginActionImageChangedEventArgs : EventArgs
    {
        public String ActionName { get; }

        public Boolean AffectsAllParameters { get; }

        public PluginActionImageChangedEventArgs(String actionName, Boolean affectsAllParameters)
        {
            this.ActionName = actionName;
            this.AffectsAllParameters = affectsAllParameters;
        }
    }
}
