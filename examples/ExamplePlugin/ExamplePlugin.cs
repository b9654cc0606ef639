namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// The example plugin: its actions are the classes beside it, found when the plugin loads, and
    /// those its PluginConfiguration.xml declares.
    /// </summary>
    public class ExamplePlugin : Plugin
    {
        // Preferences are added before the plugin loads; the collection is closed from then on.
        public ExamplePlugin() => this.PluginPreferences.Add(new ExampleAccount());

        public override Boolean HasNoApplication => true;

        public override Boolean UsesApplicationApiOnly => true;

        public override void Load() => this.OnPluginStatusChanged(Zalbevan.PluginStatus.Normal, "Example plugin is ready");

        public override void Unload()
        {
        }

        // The actions declared in PluginConfiguration.xml run here.
        public override void RunCommand(String commandName, String parameter)
        {
            if (commandName == "Wave")
            {
                this.OnPluginStatusChanged(Zalbevan.PluginStatus.Normal, "Waved");
            }
        }
    }
}
