namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A command whose button shows a vector image (Resources/Logo.svg); the host draws it at the
    /// size of the button.
    /// </summary>
    public class LogoCommand : PluginDynamicCommand
    {
        public LogoCommand()
            : base("Logo", "Shows the plugin's logo", "Example")
        {
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize) => BitmapImage.FromResource(this.Plugin.Assembly, "Logo.svg");
    }
}
