/*
 * Null-tolerant checks on an action string: a null instance is never valid and never matches a
 * plugin name, and the name match ignores case.
 */
using System;

namespace Zalbevan
{
    public static class ActionStringExtensions
    {
        public static Boolean IsValid(this ActionString actionString)
        {
            return actionString?.IsValid == true ? true : false;
        }

        public static Boolean IsPluginName(this ActionString actionString, String pluginName)
        {
            return actionString == null ? false : actionString.PluginName.EqualsNoCase(pluginName);
        }
    }
}
