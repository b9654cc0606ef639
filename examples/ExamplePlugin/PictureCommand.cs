namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A command whose parameter is the path of an image file that its button shows.
    /// </summary>
    public class PictureCommand : PluginDynamicCommand
    {
        public PictureCommand()
            : base("Picture", "Shows an image file", "Example")
        {
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize) => BitmapImage.FromFile(actionParameter);
    }
}
