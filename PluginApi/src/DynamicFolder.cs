namespace Zalbevan
{
    using System;

    /// <summary>
    /// Names of the generic actions a dynamic folder sends to the host (PluginDynamicFolder).
    /// </summary>
    public static class DynamicFolder
    {
        /// <summary>Goes up one level in the open dynamic folder.</summary>
        public const String NavigateUp = "dynamicfolder.navigate.up";

        /// <summary>Closes the open dynamic folder.</summary>
        public const String Close = "dynamicfolder.close";
    }
}
