namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A command named by a localized string: the plugin's translation of "Good morning" for the
    /// user interface language (the package's localization folder holds the German one).
    /// </summary>
    public class GreetingCommand : PluginDynamicCommand
    {
        public GreetingCommand()
            : base("Greeting", "Greets in the user's language", "Example")
        {
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override void RunCommand(String actionParameter) => this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, this.Plugin.LocalizeString("Good morning"));

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => this.Plugin.LocalizeString("Good morning");
    }
}
