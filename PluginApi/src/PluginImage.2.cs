namespace Zalbevan
{
    using System;

    public class PluginImage
    {
        private readonly String _imageName;
        private readonly String _imageLibrary;

        /// <summary>
        /// Gets the name of the image.
        /// </summary>
        public String ImageName => this._imageName;

        /// <summary>
        /// Gets the icon library for the image.
        /// For example: core, plugin, nativeplugin.
        /// </summary>
        public String ImageLibrary => this._imageLibrary;

        public PluginImage(String imageName, String imageLibrary)
        {
            // Both values are stored unchecked and may be null. GetString passes them to
            // CombinedString.GetString with the name first and the library second.
            this._imageName = imageName;
            this._imageLibrary = imageLibrary;
        }

        /// <summary>
        /// Used to display it in a container.
        /// </summary>
        public String GetString() => CombinedString.GetString(this.ImageName, this.ImageLibrary);
    }
}
