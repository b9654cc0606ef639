namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// The example plugin: its actions are the classes beside it, found when the plugin loads.
    /// </summary>
    public class ExamplePlugin : Plugin
    {
        public override Boolean HasNoApplication => true;

        public override Boolean UsesApplicationApiOnly => true;

        public override void Load() => this.OnPluginStatusChanged(Zalbevan.PluginStatus.Normal, "Example plugin is ready");

        public override void Unload()
        {
        }
    }
}
