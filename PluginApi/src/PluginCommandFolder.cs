namespace Zalbevan
{
    using System;

    /// <summary>
    /// A folder of commands that the user opens from the plugin's single "Command Folder" button,
    /// whose parameter is the folder's Name. Besides its commands the folder supplies the image of
    /// that button. The plugin keeps its folders in Plugin.CommandFolders and lists them as the
    /// parameters of the command-folder action.
    /// </summary>
    public abstract class PluginCommandFolder : PluginDynamicPageBase
    {
        public Boolean TryGetButtonImage(PluginImageSize imageSize, out BitmapImage image)
            => this.TryCall(() => this.GetButtonImage(imageSize), nameof(this.GetButtonImage), out image) && image != null;

        /// <summary>
        /// The image of the button that opens the folder; null for none.
        /// </summary>
        protected virtual BitmapImage GetButtonImage(PluginImageSize imageSize) => null;

        /// <summary>
        /// Both out values are null on failure, including when the folder returns no image.
        /// </summary>
        public Boolean TryGetButtonLibraryImage(out String imageFileName, out String imageLibraryName)
        {
            var success = this.TryCall(() => this.GetButtonLibraryImage(), nameof(this.GetButtonLibraryImage), out var image) && image != null;
            imageFileName = success ? image.ImageName : null;
            imageLibraryName = success ? image.LibraryName : null;
            return success;
        }

        /// <summary>
        /// The library image of the button that opens the folder; null for none.
        /// </summary>
        protected virtual LibraryImage GetButtonLibraryImage() => null;
    }
}
