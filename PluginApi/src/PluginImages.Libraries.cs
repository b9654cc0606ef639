namespace Zalbevan
{
    using System;
    using System.IO;

    /// <summary>
    /// The part of PluginImages that finds an image library file by name and registers it.
    /// </summary>
    public partial class PluginImages
    {
        /// <summary>
        /// With a directory, only its "Images" subfolder is searched. Without one, the shared
        /// folder that InstallImageLibrary extracts plugin libraries to comes first, then the
        /// "Images" folder beside the program. Returns false when no readable file is found.
        /// </summary>
        public Boolean AddImageLibrary(String libraryName, String directoryPath)
        {
            if (directoryPath != null)
            {
                return this.TryAddReaderFromDirectory(directoryPath, libraryName);
            }

            var installedLibraryFilePath = Path.Combine(GetImageLibraryInstallationDirectory(), libraryName);
            if (File.Exists(installedLibraryFilePath) && this.AddReader(libraryName, installedLibraryFilePath))
            {
                return true;
            }

            if (this.TryAddReaderFromDirectory(Helpers.GetZalbevanBinaryDirectory(), libraryName))
            {
                return true;
            }

            Tracer.Warning($"{nameof(PluginImages)}.{nameof(this.AddImageLibrary)}: Not found library {libraryName}.");

            return false;
        }
    }
}
