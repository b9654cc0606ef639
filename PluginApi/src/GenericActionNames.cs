namespace Zalbevan
{
    using System;

    /// <summary>
    /// Names of the generic plugin's built-in "no action" action, and the tests for it and its reset
    /// action.
    /// </summary>
    public static class GenericActionNames
    {
        /// <summary>Name of the action that does nothing; an empty action string stands for it.</summary>
        public const String NoAction = "NoAction";

        /// <summary>
        /// Compares ignoring case; null gives false.
        /// </summary>
        public static Boolean IsNoAction(String actionName) => actionName.EqualsNoCase(GenericActionNames.NoAction);

        /// <summary>
        /// True for the reset action of NoAction, compared ignoring case.
        /// </summary>
        public static Boolean IsNoActionReset(String actionName) => actionName.EqualsNoCase(PluginAction.GetResetActionName(GenericActionNames.NoAction));
    }
}
