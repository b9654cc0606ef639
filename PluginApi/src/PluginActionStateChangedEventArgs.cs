/*
 * Read-only event data for a state change of a named action, carrying both the state's index and
 * the state object, which the constructor takes separately and stores unchecked.
 */
namespace Zalbevan
{
    using System;

    public class PluginActionStateChangedEventArgs : EventArgs
    {
        public String ActionName { get; }

        public Int32 ActionStateIndex { get; }

        public PluginMultistateDynamicCommandState ActionState { get; }

        public PluginActionStateChangedEventArgs(String actionName, Int32 actionStateIndex, PluginMultistateDynamicCommandState actionState)
        {
            this.ActionName = actionName;
            this.ActionStateIndex = actionStateIndex;
            this.ActionState = actionState;
        }
    }
}
