/*
 * Keeps one process-wide set of library readers keyed by name and answers image requests from
 * them, with fallbacks across sizes and libraries. Libraries must be registered through Init or
 * AddImageLibrary before any lookup. TryGetReader maps a null or empty name to the default
 * library. TryGetImage with a language code tries the localized library, then the requested one,
 * then the default. Each of those tries can retry a 60x60 request at 20x20. InstallImageLibrary
 * and UninstallImageLibrary copy a plugin's embedded library into the shared data folder or delete
 * it from there.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;

    public partial class PluginImages
    {
        /// <summary>
        /// Lazy&lt;T&gt; builds the single instance through the parameterless constructor on first
        /// access to Instance, in its default thread-safe mode.
        /// </summary>
        private static readonly Lazy<PluginImages> _instance = new Lazy<PluginImages>();

        public static PluginImages Instance => _instance.Value;

        /// <summary>
        /// Each stored reader has already passed Test and Read, so lookups never see a library that
        /// failed validation.
        /// </summary>
        private readonly DictionaryNoCase<PluginImageLibraryReader> _readers = new DictionaryNoCase<PluginImageLibraryReader>();

        public Int32 NumberOfLibraries => this._readers.Count;

        public void Clear() => this._readers.Clear();

        /// <summary>
        /// Removes every registered library and adds back only the default one, so plugin libraries
        /// added earlier must be added again.
        /// </summary>
        public void Init()
        {
            this.Clear();

            this.AddImageLibrary(CommonStrings.DefaultImageLibraryName);
        }

        public Boolean AddImageLibrary(String libraryName) => this.AddImageLibrary(libraryName, null);

        /// <summary>
        /// A name that is already registered returns true without reading the file again, so a
        /// replaced file under the same name keeps its old index. A reader is stored only after its
        /// Read succeeds.
        /// </summary>
        private Boolean AddReader(String libraryName, String libraryFilePath)
        {
            if (this._readers.ContainsKey(libraryName))
            {
                return true;
            }

            var reader = new PluginImageLibraryReader();

            if (!reader.Read(libraryFilePath))
            {
                return false;
            }

            this._readers[libraryName] = reader;

            Tracer.Trace($"Successfully added image library '{libraryName}' from index library file '{libraryFilePath}'.");

            return true;
        }

        private Boolean TryGetReader(String libraryFileName, out PluginImageLibraryReader reader)
        {
            // Null or empty means the default library, which lets callers pass LibraryImage
            // properties straight through.
            if (String.IsNullOrEmpty(libraryFileName))
            {
                libraryFileName = CommonStrings.DefaultImageLibraryName;
            }

            if (this._readers.TryGetValue(libraryFileName, out reader))
            {
                return true;
            }

            Tracer.Warning($"Plugin image library '{libraryFileName}' was not found. Try adding it with AddImageLibrary first.");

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

            // Only 60x60 has a fallback: a missing 60x60 image is retried at 20x20. At any other
            // size a miss returns false at once.
            return imageSize == PluginImageSize.Width60x60 ? reader.TryGetImageBytes(PluginImageSize.Width20x20, imageFileName, out imageBytes) : false;
        }

        /// <summary>
        /// A null libraryImage is passed on as null names, so it resolves to the default library
        /// and ends in false instead of throwing.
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

        /// <summary>
        /// Tries three libraries in order. For MyPlugin.lib and language de that is
        /// MyPlugin_de.lib, then MyPlugin.lib, then the default library. An unregistered localized
        /// library counts as a miss, not an error, although every failed try logs a warning.
        /// </summary>
        public Boolean TryGetImage(String imageFileName, String libraryFileName, PluginImageSize imageSize, String languageCode, out BitmapImage bitmapImage)
        {
            var localizedLibraryFileName = GetLocalizedLibraryName(libraryFileName, languageCode);

            if (this.TryGetImageBytes(imageFileName, localizedLibraryFileName, imageSize, out var imageBytes)
                || this.TryGetImageBytes(imageFileName, libraryFileName, imageSize, out imageBytes)
                || this.TryGetImageBytes(imageFileName, CommonStrings.DefaultImageLibraryName, imageSize, out imageBytes))
            {
                bitmapImage = imageBytes.ToImage();

                return true;
            }

            bitmapImage = null;

            return false;
        }

        public BitmapImage GetImage(String imageFileName, String libraryFileName, PluginImageSize imageSize, String languageCode) =>
            this.TryGetImage(imageFileName, libraryFileName, imageSize, languageCode, out var bitmapImage) ? bitmapImage : null;

        public static Boolean InstallImageLibrary(Plugin plugin)
        {
            try
            {
                // plugin?.Name keeps this trace line from throwing when plugin is null; the
                // argument check comes after it.
                Tracer.Trace($"Installing the image library for plugin '{plugin?.Name}'.");

                plugin.CheckNullArgument(nameof(plugin));

                // Find for index library file in assembly manifest resources
                var resourceName = plugin.Assembly.FindFile(CommonStrings.PluginImageLibraryFileName);

                if (resourceName == null)
                {
                    Tracer.Warning("The plugin assembly doesn't contain an image library.");

                    return false;
                }

                var installDir = GetImageLibraryInstallationDirectory();
                installDir.EnsureDirectoryExists();

                // Path.ChangeExtension treats the last dot segment of the plugin name as an
                // extension, so a name like Acme.Tools loses .Tools before the library extension
                // is added.
                var libraryFilePath = Path.Combine(installDir, GetPluginLibraryName(plugin));

                // The old file is deleted first so the extracted resource replaces it. A reader
                // already registered under that name is not reloaded here.
                if (File.Exists(libraryFilePath))
                {
                    Tracer.Trace("Deleting the existing library file.");

                    libraryFilePath.DeleteFile();
                }

                plugin.Assembly.ExtractFile(resourceName, libraryFilePath);

                Tracer.Trace($"Successfully installed the image library to file '{libraryFilePath}'.");

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Installing the image library for plugin '{plugin?.Name}' has failed.");

                return false;
            }
        }

        public static Boolean UninstallImageLibrary(Plugin plugin)
        {
            try
            {
                Tracer.Trace($"Uninstalling the image library for plugin '{plugin?.Name}'.");

                plugin.CheckNullArgument(nameof(plugin));

                var libraryFilePath = Path.Combine(GetImageLibraryInstallationDirectory(), GetPluginLibraryName(plugin));

                // A missing file is not an error: the method still logs success and returns true.
                if (File.Exists(libraryFilePath))
                {
                    libraryFilePath.DeleteFileAndEmptyDirectories();
                }

                Tracer.Trace($"Successfully uninstalled the image library from file '{libraryFilePath}'.");

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Uninstalling the image library for plugin '{plugin?.Name}' has failed.");

                return false;
            }
        }

        private static String GetLocalizedLibraryName(String libraryName, String languageCode)
        {
            if (String.IsNullOrEmpty(libraryName))
            {
                libraryName = CommonStrings.DefaultImageLibraryName;
            }

            // A name that already ends in an underscore, two lowercase letters and .lib counts as
            // localized and is returned unchanged, e.g. icons_fr.lib.
            if (Regex.IsMatch(libraryName, @"_[a-z]{2}\.lib$"))
            {
                return libraryName;
            }

            // Inserts before the last four characters, so icons.lib with en gives icons_en.lib and
            // a null languageCode gives icons_.lib. A name shorter than four characters throws
            // ArgumentOutOfRangeException.
            return libraryName.Insert(libraryName.Length - 4, "_" + languageCode);
        }

        private static String GetPluginLibraryName(Plugin plugin) => Path.ChangeExtension(plugin.Name, CommonStrings.LibraryFileExtension);

        private static String GetImageLibraryInstallationDirectory() => Path.Combine(Helpers.GetZalbevanDataDirectory(), CommonStrings.CommonImagesDirectoryName);
    }
}
