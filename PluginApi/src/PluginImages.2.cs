/*
 * Keeps one process-wide set of image library readers keyed by library name and answers image
 * requests against them with fallbacks. AddReader reads each library file once per name and skips
 * names already present. TryGetReader maps a null or empty name to the default library. Requests
 * fall back from Width90 to Width50 and, when a language code is given, from the localized library
 * to the named library and then to the default one. The static install and uninstall methods copy
 * a plugin's embedded Images.ldi into the data directory, or delete it, under a name derived from
 * the plugin name.
 */
using System.Text.RegularExpressions;

namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Reflection;

    public partial class PluginImages
    {
        public static PluginImages Instance => pluginImagesLazy.Value;

        /// <summary>
        /// Lazy&lt;T&gt; builds the instance with the type's parameterless constructor. Its default
        /// thread-safety mode creates a single instance even when several threads ask first.
        /// </summary>
        private static readonly Lazy<PluginImages> pluginImagesLazy = new Lazy<PluginImages>();

        /// <summary>
        /// Names are looked up with DictionaryNoCase as given. Every stored reader has already
        /// passed Read.
        /// </summary>
        private readonly DictionaryNoCase<PluginImageLibraryReader> _entryDictionary = new DictionaryNoCase<PluginImageLibraryReader>();

        public Int32 NumberOfLibraries => this._entryDictionary.Count;

        public void Clear() => this._entryDictionary.Clear();

        public void Init()
        {
            // Clearing first means Init leaves only the default library and drops any added
            // earlier.
            this.Clear();
            this.AddImageLibrary(CommonStrings.DefaultImageLibraryName);
        }

        public Boolean AddImageLibrary(String libraryName) => this.AddImageLibrary(libraryName, null);

        private Boolean TryAddReaderFromDirectory(String directoryPath, String libraryName)
        {
            // Looks in an "Images" subfolder of directoryPath. A missing file returns false
            // without logging.
            var libraryFilePath = Path.Combine(directoryPath, "Images", libraryName);
            return File.Exists(libraryFilePath) && this.AddReader(libraryName, libraryFilePath);
        }

        private Boolean AddReader(String libraryName, String libraryFilePath)
        {
            // A name that is already registered returns true without rereading, even if
            // libraryFilePath differs.
            if (this._entryDictionary.ContainsKey(libraryName))
            {
                return true;
            }

            var reader = new PluginImageLibraryReader();

            // When Read fails, the dictionary is left unchanged.
            if (!reader.Read(libraryFilePath))
            {
                return false;
            }

            this._entryDictionary[libraryName] = reader;

            Tracer.Trace($"PluginImages.AddReader: Added library {libraryName}, at {libraryFilePath}.");

            return true;
        }

        private Boolean TryGetReader(String libraryName, out PluginImageLibraryReader reader)
        {
            if (String.IsNullOrEmpty(libraryName))
            {
                libraryName = CommonStrings.DefaultImageLibraryName;
            }

            if (this._entryDictionary.TryGetValue(libraryName, out reader))
            {
                return true;
            }

            Tracer.Warning($"{nameof(PluginImages)}.{nameof(this.TryGetReader)}: Not found library {libraryName}, no library.");

            return false;
        }

        public Boolean TryGetImageBytes(String imageFileName, String libraryFileName, PluginImageSize imageSize, out Byte[] imageBytes)
        {
            imageBytes = null;

            if (!this.TryGetReader(libraryFileName, out var reader))
            {
                return false;
            }

            if (reader.TryGetImageBytes(imageSize, imageFileName, out imageBytes))
            {
                return true;
            }

            // Only Width90 falls back: a 90x90 miss retries the 50x50 folder of the same library,
            // while other sizes fail on the first miss.
            if (imageSize != PluginImageSize.Width90)
            {
                return false;
            }

            return reader.TryGetImageBytes(PluginImageSize.Width50, imageFileName, out imageBytes);
        }

        /// <summary>
        /// A null libraryImage passes null for both names, so the lookup goes to the default
        /// library.
        /// </summary>
        public Boolean TryGetImageBytes(LibraryImage libraryImage, PluginImageSize imageSize, out Byte[] imageBytes) =>
            this.TryGetImageBytes(libraryImage?.ImageName, libraryImage?.LibraryName, imageSize, out imageBytes);

        public Byte[] GetImageBytes(String imageFileName, String libraryFileName, PluginImageSize imageSize) =>
            this.TryGetImageBytes(imageFileName, libraryFileName, imageSize, out var imageBytes) ? imageBytes : null;

        public Boolean TryGetImage(LibraryImage libraryImage, PluginImageSize imageSize, out BitmapImage bitmapImage)
        {
            if (this.TryGetImageBytes(libraryImage, imageSize, out var imageBytes))
            {
                bitmapImage = imageBytes.ToImage();

                return true;
            }

            bitmapImage = null;

            return false;
        }

        public BitmapImage GetImage(String imageFileName, String libraryFileName, PluginImageSize imageSize) =>
            this.TryGetImageBytes(imageFileName, libraryFileName, imageSize, out var imageBytes) ? imageBytes.ToImage() : null;

        public Boolean TryGetImage(String imageFileName, String libraryFileName, PluginImageSize imageSize, String languageCode, out BitmapImage bitmapImage)
        {
            // The localized library is tried first. If it is not loaded, TryGetReader logs a
            // warning before the next attempt.
            if (this.TryGetImageBytes(imageFileName, GetLocalizedLibraryName(libraryFileName, languageCode), imageSize, out var imageBytes))
            {
                // Ok, we have a localized image for a localized library. 

                bitmapImage = imageBytes.ToImage();

                return true;
            }

            // Next comes the requested library and then the default one. Each attempt still
            // applies the Width90-to-Width50 fallback.
            if (this.TryGetImageBytes(imageFileName, libraryFileName, imageSize, out imageBytes))
            {
                bitmapImage = imageBytes.ToImage();

                return true;
            }

            if (!this.TryGetImageBytes(imageFileName, CommonStrings.DefaultImageLibraryName, imageSize, out imageBytes))
            {
                bitmapImage = null;

                return false;
            }

            bitmapImage = imageBytes.ToImage();

            return true;
        }

        public BitmapImage GetImage(String imageFileName, String libraryFileName, PluginImageSize imageSize, String languageCode) =>
            this.TryGetImage(imageFileName, libraryFileName, imageSize, languageCode, out var bitmapImage) ? bitmapImage : null;

        public static Boolean InstallImageLibrary(Plugin plugin)
        {
            try
            {
                Tracer.Trace($"PluginImageLibraryReader.InstallImageLibrary({plugin?.Name}): Started installation.");

                // The trace above uses ?. so it can run before this null check.
                plugin.CheckNullArgument(nameof(plugin));

                var filePath = plugin.Assembly.FindFile("Images.ldi");

                if (filePath == null)
                {
                    Tracer.Warning($"Image library file not found in assembly.");

                    return false;
                }

                var directoryPath = GetImageLibraryInstallationDirectory();

                IoHelpers.EnsureDirectoryExists(directoryPath);

                // A plugin named "Foo" gives "Foo.Images.ldi". ChangeExtension replaces the text
                // after the last dot, so "Foo.Bar" also gives "Foo.Images.ldi".
                var imageLibraryFilePath = Path.Combine(directoryPath, GetPluginLibraryName(plugin));

                if (File.Exists(imageLibraryFilePath))
                {
                    Tracer.Trace("PluginImageLibraryReader.InstallImageLibrary(): Deleting previous version...");

                    // An existing file is deleted before extraction rather than overwritten.
                    IoHelpers.DeleteFile(imageLibraryFilePath);
                }

                plugin.Assembly.ExtractFile(filePath, imageLibraryFilePath);

                Tracer.Trace($"PluginImageLibraryReader.InstallImageLibrary(): Extracted image library to {imageLibraryFilePath}.");
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, $"PluginImageLibraryReader.InstallImageLibrary({plugin?.Name}): Could not extract image library.");

                return false;
            }

            return true;
        }

        public static Boolean UninstallImageLibrary(Plugin plugin)
        {
            try
            {
                Tracer.Trace($"PluginImageLibraryReader.UninstallImageLibrary({plugin?.Name}): Started.");

                plugin.CheckNullArgument(nameof(plugin));

                var imageLibraryFilePath = Path.Combine(GetImageLibraryInstallationDirectory(), GetPluginLibraryName(plugin));

                if (File.Exists(imageLibraryFilePath))
                {
                    // A missing file is not an error, and the method still returns true.
                    IoHelpers.DeleteFileAndEmptyDirectories(imageLibraryFilePath);
                }

                Tracer.Trace($"PluginImageLibraryReader.UninstallImageLibrary(): Deleted image library {imageLibraryFilePath}.");
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, $"PluginImageLibraryReader.UninstallImageLibrary({plugin?.Name}): Could not extract image library.");

                return false;
            }

            return true;
        }

        private static String GetLocalizedLibraryName(String libraryFileName, String languageCode)
        {
            if (String.IsNullOrEmpty(libraryFileName))
            {
                libraryFileName = CommonStrings.DefaultImageLibraryName;
            }

            // Names matching this pattern are returned unchanged, so for them the localized
            // attempt is the same as the plain one.
            if (Regex.IsMatch(libraryFileName, @"^CC-.*\.Images.ldi$"))
            {
                // Localization libaries are ignored for CCI.

                return libraryFileName;
            }

            // Let's make an entry for the localized library.

            return libraryFileName.Insert(libraryFileName.Length - 4, '.' + languageCode);
        }

        private static String GetPluginLibraryName(Plugin plugin) => Path.ChangeExtension(plugin.Name, "Images.ldi");

        /// <summary>
        /// Installed libraries go under "Library/Application Support" inside the data directory.
        /// </summary>
        private static String GetImageLibraryInstallationDirectory() => Path.Combine(Helpers.GetZalbevanDataDirectory(), "Library/Application Support");
    }
}
