namespace Zalbevan
{
    using System;

    /// <summary>
    /// A plugin image taken from an image library, as a plugin returns it for a button; the host
    /// caches the image under CacheKey, which is the same for the same image and library.
    /// </summary>
    public class LibraryImage : PluginImage
    {
        public LibraryImage(String imageName, String libraryName)
            : base(imageName, libraryName)
        {
        }

        public String LibraryName => this.ImageLibrary;

        public String CacheKey => this.GetString();
    }
}
