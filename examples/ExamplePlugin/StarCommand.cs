namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A command whose button shows an image from the plugin's image library (Resources/Images.ldi),
    /// which the host installs when it loads the plugin.
    /// </summary>
    public class StarCommand : PluginDynamicCommand
    {
        public StarCommand()
            : base("Star", "Shows a star from the image library", "Example")
        {
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// The host installs the library under the plugin's name, as "Example.Images.ldi".
        /// </summary>
        protected override LibraryImage GetCommandLibraryImage(String actionParameter) => new LibraryImage("Star.png", $"{this.Plugin.Name}.Images.ldi");
    }
}
