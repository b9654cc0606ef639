namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// A plugin's translation table for the user interface language. Load reads the plugin's XLIFF
    /// files (".xlf"): those embedded in the plugin assembly and those in the localization folder
    /// of its package. A file holds one language and names it at the end of its file name, as
    /// "de.xlf", "MyPlugin.de.xlf" or "MyPlugin_de-DE.xlf". Files of the neutral language ("de")
    /// are read before those of the specific one ("de-DE"), which win where both translate a text.
    /// Texts are found by trans-unit id or by source text; an unknown text stays as it is.
    /// </summary>
    public class PluginLocalizationEngine
    {
        public const String XliffFileExtension = ".xlf";

        private readonly Plugin _plugin;

        /// <summary>
        /// Replaced as a whole by Load and Unload, so a lookup always sees one complete table.
        /// Null while nothing is loaded.
        /// </summary>
        private volatile Dictionary<String, String> _translations;

        public PluginLocalizationEngine(Plugin plugin)
        {
            this._plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));
        }

        public Int32 Count => this._translations?.Count ?? 0;

        /// <summary>
        /// Loads the translations for the current user interface culture. A file that cannot be
        /// read is logged and skipped.
        /// </summary>
        public void Load() => this.Load(CultureInfo.CurrentUICulture);

        public void Load(CultureInfo culture)
        {
            culture ??= CultureInfo.CurrentUICulture;

            // Neutral language first, so the specific culture's files overwrite it.
            var languageCodes = new List<String>();
            if (!String.IsNullOrEmpty(culture.TwoLetterISOLanguageName) && !culture.TwoLetterISOLanguageName.EqualsNoCase(culture.Name))
            {
                languageCodes.Add(culture.TwoLetterISOLanguageName);
            }

            if (!String.IsNullOrEmpty(culture.Name))
            {
                languageCodes.Add(culture.Name);
            }

            var xliffDictionary = new XliffDictionary();
            foreach (var languageCode in languageCodes)
            {
                this.ReadResources(xliffDictionary, languageCode);
                this.ReadFiles(xliffDictionary, languageCode);
            }

            var translations = new Dictionary<String, String>(StringComparer.Ordinal);
            foreach (var key in xliffDictionary.Keys)
            {
                translations[key] = xliffDictionary[key];
            }

            this._translations = translations;
            Tracer.Trace($"Plugin '{this._plugin.Name}' loaded {translations.Count} localized strings for '{culture.Name}'");
        }

        /// <summary>
        /// Drops the table; texts are then returned untranslated.
        /// </summary>
        public void Unload()
        {
            this._translations = null;
        }

        /// <summary>
        /// The translation of text, or text itself when there is none.
        /// </summary>
        public String GetString(String text) => this.TryGetString(text, out var translatedText) ? translatedText : text;

        public Boolean TryGetString(String text, out String translatedText)
        {
            translatedText = null;
            return text != null && this._translations?.TryGetValue(text, out translatedText) == true;
        }

        /// <summary>
        /// True when the file name (without ".xlf") is the language code or ends with "." or "_"
        /// and the language code.
        /// </summary>
        private static Boolean IsXliffFileOfLanguage(String fileName, String languageCode)
        {
            if (String.IsNullOrEmpty(fileName) || !fileName.EndsWith(XliffFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var name = fileName.Substring(0, fileName.Length - XliffFileExtension.Length);
            return name.EqualsNoCase(languageCode)
                   || name.EndsWith("." + languageCode, StringComparison.OrdinalIgnoreCase)
                   || name.EndsWith("_" + languageCode, StringComparison.OrdinalIgnoreCase);
        }

        private void ReadResources(XliffDictionary xliffDictionary, String languageCode)
        {
            var assembly = this._plugin.Assembly;
            if (assembly == null)
            {
                return;
            }

            // Manifest resource names carry the folder as dotted namespace, so the language test
            // looks at the whole name.
            foreach (var resourceName in assembly.GetManifestResourceNames().Where(n => IsXliffFileOfLanguage(n, languageCode)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    xliffDictionary.ReadResource(assembly, resourceName);
                }
                catch (Exception ex)
                {
                    Tracer.Warning(ex, $"Plugin '{this._plugin.Name}' cannot read localization resource '{resourceName}'");
                }
            }
        }

        private void ReadFiles(XliffDictionary xliffDictionary, String languageCode)
        {
            var directory = this._plugin.PluginPackage?.LocalizationDirectoryInfo;
            if (directory == null || !directory.Exists)
            {
                return;
            }

            foreach (var file in directory.EnumerateFiles("*" + XliffFileExtension).Where(f => IsXliffFileOfLanguage(f.Name, languageCode)).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    xliffDictionary.ReadFile(file.FullName);
                }
                catch (Exception ex)
                {
                    Tracer.Warning(ex, $"Plugin '{this._plugin.Name}' cannot read localization file '{file.FullName}'");
                }
            }
        }
    }
}
