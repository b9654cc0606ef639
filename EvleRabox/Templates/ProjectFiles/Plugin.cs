// ${ZalbevanCopyright}

namespace Zalbevan.${ZalbevanPluginApplicationName}
{
    using System;

    /// <summary>
    /// The ${ZalbevanPluginApplicationName} plugin.
    /// </summary>
    public class ${ZalbevanPluginName} : Plugin
    {
        /// <summary>
        /// True: the plugin works without a client application of its own.
        /// </summary>
        public override Boolean HasNoApplication => true;

        /// <summary>
        /// True: the plugin uses only the application API.
        /// </summary>
        public override Boolean UsesApplicationApiOnly => true;

        /// <summary>
        /// Called when the plugin is loaded: set up its resources here.
        /// </summary>
        public override void Load()
        {
        }

        /// <summary>
        /// Called when the plugin is unloaded: release its resources here.
        /// </summary>
        public override void Unload()
        {
        }
    }
}
