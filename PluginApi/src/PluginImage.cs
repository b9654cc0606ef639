/*
 * An image reference made of a name and a library. GetString combines the two into one string
 * through CombinedString.
 */
namespace Zalbevan
{
    public class PluginImage
    {
        private readonly String _imageName;

        private readonly String _imageLibrary;

        public String ImageName => this._imageName;

        public String ImageLibrary => this._imageLibrary;

        public PluginImage(String imageName, String imageLibrary)
        {
            this._imageName = imageName;
            this._imageLibrary = imageLibrary;
        }

        /// <summary>
        /// The name comes first and the library second, and either may be null.
        /// </summary>
        public String GetString() => CombinedString.GetString(this.ImageName, this.ImageLibrary);
    }
}
