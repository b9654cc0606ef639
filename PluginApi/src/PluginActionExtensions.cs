/*
 * Extension helpers that classify a PluginAction by name prefix or runtime type, and read the
 * state list from either multistate command type.
 */
using System;
using System.Collections.Generic;

namespace Zalbevan
{
    public static class PluginActionExtensions
    {
        public static Boolean IsValid(this PluginAction pluginAction) => pluginAction != null; 
        /// <summary>
        /// Null-safe because IsValid is checked first; matches either of two dynamic-folder name
        /// prefixes.
        /// </summary>
        public static Boolean IsDynamicFolderAction(this PluginAction pluginAction) => pluginAction.IsValid() && (pluginAction.Name.StartsWithExactly("plugin.folders.dynamicfolder.internaltopagetoggle") || pluginAction.Name.StartsWithExactly("plugin.folders.dynamicfolder.internalgotopage"));
        public static Boolean IsMultiStateAction(this PluginAction pluginAction) => pluginAction.IsValid() && (pluginAction is PluginMultistateDynamicCommand || pluginAction is MultistateActionEditorCommand);
        /// <summary>
        /// Gives null, not an empty list, for a null action or any type besides the two that
        /// IsMultiStateAction accepts.
        /// </summary>
        public static IReadOnlyList<PluginMultistateDynamicCommandState> GetStates(this PluginAction pluginAction)
        {
            if (pluginAction is PluginMultistateDynamicCommand multistateDynamicCommand)
            {
                return multistateDynamicCommand.States;
            }
            if (pluginAction is MultistateActionEditorCommand multistateActionEditorCommand)
            {
                return multistateActionEditorCommand.States;
            }
            return null;
        }
    }
}
