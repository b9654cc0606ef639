/*
 * Resolves SkiaSharp typefaces for bitmap text in three ways: a default typeface loaded once from
 * a configured or bundled font file, named typefaces found through a name-to-file map, the Fonts
 * directory or a system family, and per-codepoint system fallbacks for text that a typeface cannot
 * draw. GetTypeface caches each name's result in typefaces, and a failed load is cached as the
 * default typeface. Initialize is the only code that sets defaultTypeface, and it holds syncRoot
 * while doing so; GetDefaultFontStream takes the same lock. ResolveTypeface reads
 * fallbackTypefaces, whose keys combine the current language and a codepoint, and SetLanguage
 * clears that cache whenever the language changes.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    using SkiaSharp;

    /// <summary>
    /// Provides default bitmap fonts.
    /// </summary>
    public sealed class BitmapFonts
    {
        /// <summary>
        /// Stays null until the first GetDefaultTypeface call runs Initialize, which sets it once;
        /// no code here clears it afterwards.
        /// </summary>
        private static SKTypeface defaultTypeface;
        /// <summary>
        /// Serializes Initialize and GetDefaultFontStream, so only one thread at a time opens the
        /// default font file.
        /// </summary>
        private static readonly Object syncRoot = new Object();

        /// <summary>
        /// GetTypeface fills this per-name cache; a name that could not be loaded is stored with
        /// the default typeface, so the search is not repeated for that name.
        /// </summary>
        private static readonly DictionaryNoCase<SKTypeface> typefaces = new DictionaryNoCase<SKTypeface>();
        /// <summary>
        /// Keys have the form language + "|" + codepoint in decimal, for example "ja|12354"; a null
        /// language gives "|12354". A value may be null, which records that no system typeface
        /// matched.
        /// </summary>
        private static readonly ConcurrentDictionary<String, SKTypeface> fallbackTypefaces = new ConcurrentDictionary<String, SKTypeface>();

        private const String DefaultFontFileName = "BrownCalbeliaPan-Light.otf";
        private const String FontsDirectoryName = "Fonts";

        /// <summary>
        /// Gets the default font name.
        /// </summary>
        public const String DefaultFontName = "Brown Calbelia Pan Light";

        /// <summary>
        /// TryGetFontFilePath tries these names first. Several names map to the same collection
        /// file in the Fonts directory.
        /// </summary>
        private static readonly DictionaryNoCase<String> fontFileNames = new DictionaryNoCase<String>
        {
            { "PingFang SC", "PingFang.ttc" },
            { "pingFangSC-Thin", "PingFang.ttc" },
            { "pingFangSC-UltraLight", "PingFang.ttc" },
            { "pingFangSC-Light", "PingFang.ttc" },
            { "pingFangSC-Regular", "PingFang.ttc" },
            { "pingFangSC-Medium", "PingFang.ttc" },
            { "pingFangSC-Semibold", "PingFang.ttc" },
            { "苹方-简", "PingFang.ttc" },
            { "HiraginoSansGB-W3", "HiraginoSansGB.ttc" },
            { "WenQuanYi Micro Hei", "wqy-microhei.ttc" }
        };

        private static String currentLanguage;

        /// <summary>
        /// Gets the names of all fonts that are mapped to font files.
        /// </summary>
        public static IEnumerable<String> GetFontNames()
            => fontFileNames.Keys.OrderBy(name => name);

        /// <summary>
        /// Gets the currently selected language. Empty if no preferred language has been set.
        /// </summary>
        public static String CurrentLanguage
        {
            get => currentLanguage;
            private set => currentLanguage = value;
        }

        /// <summary>
        /// Sets the preferred language. This is only a hint and may or may not be used to resolve fonts.
        /// To replace the font altogether, use the <see cref="Helpers.LocalizeBitmapFont(String, String)">Helpers.LocalizeBitmapFont</see> method.
        /// </summary>
        public static void SetLanguage(String language)
        {
            // The comparison is ordinal, so a value that differs only in letter case still counts
            // as a new language. An identical value returns early and keeps the cached fallbacks.
            if (String.Equals(CurrentLanguage, language, StringComparison.Ordinal))
            {
                return;
            }

            CurrentLanguage = language;
            // The cached fallbacks were matched with the old language hint, so they are dropped.
            // Named typefaces in typefaces are kept.
            fallbackTypefaces.Clear();

            Tracer.Trace("BitmapFonts: Preferred language set to '" + language + "'");
        }

        /// <summary>
        /// Only when some non-ASCII codepoint lacks a glyph does this search for a fallback;
        /// otherwise it returns baseTypeface. For each distinct codepoint that the base lacks, it
        /// asks the system for a typeface and scores that candidate against the whole text.
        /// Example: the codepoints are A, B and C, and the base lacks B and C, so missing is 2. A
        /// candidate for B that covers A and B scores 1 and is selected. A candidate for C that
        /// covers all three scores 0, replaces it, and ends the loop.
        /// </summary>
        internal static SKTypeface ResolveTypeface(String text, SKTypeface baseTypeface)
        {
            if (String.IsNullOrEmpty(text))
            {
                return baseTypeface;
            }
            
            // Only seek a fallback when the text contains a codepoint that the typeface cannot render
            if (!NeedsFallback(text, baseTypeface))
            {
                return baseTypeface;
            }

            // This list also includes ASCII codepoints, so candidates are scored on plain letters
            // too, unlike the check in NeedsFallback.
            var codepoints = GetDistinctCodepoints(text);
            var selected = baseTypeface;
            var missing = CountMissingGlyphs(baseTypeface, codepoints);

            foreach (var codepoint in codepoints)
            {
                if (HasGlyph(baseTypeface, codepoint))
                {
                    continue;
                }

                var candidate = MatchSystemTypeface(codepoint);

                if (candidate == null)
                {
                    continue;
                }

                var candidateMissing = CountMissingGlyphs(candidate, codepoints);

                // The comparison is strict, so on a tie the earlier choice is kept, and that
                // earlier choice can be the base typeface.
                if (candidateMissing < missing)
                {
                    selected = candidate;
                    missing = candidateMissing;
                }

                // No candidate can do better than zero missing glyphs, so the search stops here.
                if (candidateMissing == 0)
                {
                    break;
                }
            }

            return selected;
        }

        /// <summary>
        /// Codepoints up to 127 are skipped and never checked against the typeface. The method
        /// returns true at the first other codepoint without a glyph. If baseTypeface is null, any
        /// non-ASCII text needs a fallback, but pure-ASCII text does not.
        /// </summary>
        private static Boolean NeedsFallback(String text, SKTypeface baseTypeface)
        {
            for (var i = 0; i < text.Length; i++)
            {
                var character = text[i];

                if (character <= 127)
                {
                    continue;
                }

                Int32 codepoint;

                // The two halves of a surrogate pair are joined into one codepoint, and i++ skips
                // the low surrogate. A lone surrogate is checked by its own char value.
                if (Char.IsSurrogatePair(text, i))
                {
                    codepoint = Char.ConvertToUtf32(text, i);
                    i++;
                }
                else
                {
                    codepoint = character;
                }

                if (!HasGlyph(baseTypeface, codepoint))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Codepoints keep the order in which they first appear, and that order decides which
        /// fallback candidates ResolveTypeface tries first.
        /// </summary>
        private static Int32[] GetDistinctCodepoints(String text)
        {
            var codepoints = new List<Int32>();

            for (var i = 0; i < text.Length; i++)
            {
                Int32 codepoint;

                if (Char.IsSurrogatePair(text, i))
                {
                    codepoint = Char.ConvertToUtf32(text, i);
                    i++;
                }
                else
                {
                    codepoint = text[i];
                }

                if (!codepoints.Contains(codepoint))
                {
                    codepoints.Add(codepoint);
                }
            }

            return codepoints.ToArray();
        }

        private static Boolean HasGlyph(SKTypeface typeface, Int32 codepoint)
        {
            if (typeface == null)
            {
                return false;
            }

            try
            {
                // Glyph id 0 is the font's missing-glyph slot, so only a positive id counts as
                // present. A lookup that throws is logged and treated as missing.
                return typeface.GetGlyph(codepoint) > 0;
            }
            catch (Exception ex)
            {
                Tracer.Trace($"BitmapFonts.HasGlyph: Failed to check glyph U+{codepoint:X4} for typeface {typeface.FamilyName}: {ex.Message}");
                return false;
            }
        }

        private static Int32 CountMissingGlyphs(SKTypeface typeface, Int32[] codepoints)
        {
            // A null typeface counts every codepoint as missing, so a null base always starts from
            // the full length.
            if (typeface == null)
            {
                return codepoints.Length;
            }

            var missing = 0;

            foreach (var codepoint in codepoints)
            {
                if (!HasGlyph(typeface, codepoint))
                {
                    missing++;
                }
            }

            return missing;
        }

        private static SKTypeface MatchSystemTypeface(Int32 codepoint)
        {
            // The language is read once, so the cache key and the match use the same value even if
            // SetLanguage runs at the same time.
            var language = CurrentLanguage;
            var cacheKey = language + "|" + codepoint;

            if (fallbackTypefaces.TryGetValue(cacheKey, out var cached))
            {
                return cached;
            }

            SKTypeface fallback = null;

            try
            {
                if (!String.IsNullOrEmpty(language))
                {
                    // The family name is null, and the preferred language is passed as the only
                    // locale hint.
                    fallback = SKFontManager.Default.MatchCharacter(null, new[] { language }, codepoint);
                }

                // This runs without a hint when no language is set or the hinted match found
                // nothing.
                fallback ??= SKFontManager.Default.MatchCharacter(codepoint);
            }
            catch (Exception ex)
            {
                Tracer.Trace($"BitmapFonts.MatchSystemTypeface: Failed to match U+{codepoint:X4}: {ex.Message}");
            }

            // Null results are cached too, including those after an exception, so a failed
            // codepoint is not matched again until the language changes.
            fallbackTypefaces[cacheKey] = fallback;
            return fallback;
        }

        /// <summary>
        /// Gets the default font typeface.
        /// </summary>
        public static SKTypeface GetDefaultTypeface()
        {
            // After the first successful call, Initialize returns at once.
            Initialize();
            return defaultTypeface;
        }

        /// <summary>
        /// Gets the typeface corresponding to the specified font name.
        /// </summary>
        /// <param name="fontName">The name of the font. Can be a file name, a path relative to Fonts directory or a system font family.</param>
        /// <returns>The font. Can be <see langword="null"/>.</returns>
        public static SKTypeface GetTypeface(String fontName)
        {
            // Blank names get the default typeface and are not added to the cache.
            if (String.IsNullOrWhiteSpace(fontName))
            {
                return GetDefaultTypeface();
            }

            // A cache hit can be the default typeface stored for a name that failed to load
            // earlier.
            if (typefaces.TryGetValue(fontName, out var typeface))
            {
                return typeface;
            }

            try
            {
                if (TryGetFontStream(fontName, out var fs))
                {
                    var tf = SKTypeface.FromStream(fs);

                    if (tf == null)
                    {
                        // The stream is disposed only when loading returns null; after a
                        // successful load it is left open here.
                        fs.Dispose();
                    }
                    else
                    {
                        typefaces[fontName] = tf;
                        Tracer.Trace($"BitmapFonts: Loaded typeface for font {fontName}");
                        return tf;
                    }
                }

                // This is reached when no font file was found or the file did not load; the name
                // is then tried as a system family.
                var tf2 = SKTypeface.FromFamilyName(fontName);

                if (tf2 != null)
                {
                    typefaces[fontName] = tf2;
                    Tracer.Trace($"BitmapFonts: Loaded typeface for font {fontName} from family {tf2.FamilyName}");
                    return tf2;
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace($"BitmapFonts: Failed to load typeface for '{fontName}': {ex.Message}");
            }

            // This is reached after every lookup fails or throws. Storing the default under the
            // name means later calls skip the search, so the warning is logged once per name.
            var df = GetDefaultTypeface();

            typefaces[fontName] = df;
            Tracer.Warning($"BitmapFonts: Using default typeface instead of typeface for '{fontName}'");

            return df;
        }

        /// <summary>
        /// Tries to find the default font as a stream.
        /// </summary>
        public static Stream GetDefaultFontStream()
        {
            lock (syncRoot)
            {
                return OpenDefaultFontStream();
            }
        }

        /// <summary>
        /// The trimmed contents of BitmapFontName.txt in the data directory act as a font name that
        /// overrides the bundled default, resolved through TryGetFontFilePath. If that name is not
        /// found, the bundled file is tried next. The method returns null when neither file is
        /// found or any step throws; otherwise the caller owns the open stream.
        /// </summary>
        private static Stream OpenDefaultFontStream()
        {
            try
            {
                var configFilePath = Path.Combine(Helpers.GetZalbevanDataDirectory(), "BitmapFontName.txt");

                if (IoHelpers.FileExists(configFilePath)
                    && IoHelpers.TryReadTextFile(configFilePath, out var name))
                {
                    name = name.Trim();

                    if (TryGetFontFilePath(name, out var filePath))
                    {
                        Tracer.Warning($"BitmapFonts: Default font '{name}' (from configuration file) found at '{filePath}'");
                        return File.OpenRead(filePath);
                    }

                    Tracer.Error($"BitmapFonts: Default font '{name}' (from configuration file) could not be found in any font directory");
                }

                if (TryGetFontFilePath(DefaultFontFileName, out var fontFilePath))
                {
                    Tracer.Trace($"BitmapFonts: Default font '{DefaultFontName}' found at '{fontFilePath}'");
                    return File.OpenRead(fontFilePath);
                }

                Tracer.Error($"BitmapFonts: Failed to find the default font");
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "BitmapFonts: Failed to open default font stream");
            }

            return null;
        }

        private static Boolean TryGetFontStream(String fontName, out Stream stream)
        {
            stream = null;

            try
            {
                if (!TryGetFontFilePath(fontName, out var path))
                {
                    return false;
                }

                Tracer.Trace($"BitmapFonts: '{fontName}' found at '{path}'");
                stream = File.OpenRead(path);

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"BitmapFonts: Failed to open font file for '{fontName}'");
                return false;
            }
        }

        /// <summary>
        /// The lookup order is the mapped file name, the name as given, the name plus ".otf", then
        /// the name plus ".ttf". Example: "Foo" has no mapping, so "Foo", then "Foo.otf", then
        /// "Foo.ttf" are tried in the Fonts directory. The first hit wins.
        /// </summary>
        private static Boolean TryGetFontFilePath(String fontName, out String path)
        {
            if (String.IsNullOrWhiteSpace(fontName))
            {
                path = null;
                return false;
            }

            if (fontFileNames.TryGetValue(fontName, out var fileName))
            {
                if (Helpers.TryGetFilePath(BitmapFonts.FontsDirectoryName, fileName, out path))
                {
                    return true;
                }
            }

            if (Helpers.TryGetFilePath(BitmapFonts.FontsDirectoryName, fontName, out path))
            {
                return true;
            }

            if (Helpers.TryGetFilePath(BitmapFonts.FontsDirectoryName, fontName + ".otf", out path))
            {
                return true;
            }

            return Helpers.TryGetFilePath(BitmapFonts.FontsDirectoryName, fontName + ".ttf", out path);
        }

        /// <summary>
        /// The method logs every file in the Fonts directory, then loads the default font stream.
        /// If that fails, it falls back to the system default family and then to
        /// SKTypeface.Default.
        /// </summary>
        private static void Initialize()
        {
            lock (syncRoot)
            {
                if (defaultTypeface != null)
                {
                    return;
                }

                // The whole report is built as one string and traced once; the leading newline
                // puts the first entry on its own line.
                var sb = new StringBuilder(Environment.NewLine);

                sb.AppendLine($"BitmapFonts: Looking for default font '{DefaultFontName}'");

                var count = 0;

                foreach (var filePath in Helpers.EnumerateFiles(BitmapFonts.FontsDirectoryName))
                {
                    sb.AppendLine($"BitmapFonts: \t- found font file '{Path.GetFileName(filePath)}'");
                    count++;
                }

                sb.AppendLine($"BitmapFonts: Number of font files found: {count}");

                var defaultFontFile = OpenDefaultFontStream();

                if (defaultFontFile != null)
                {
                    try
                    {
                        defaultTypeface = SKTypeface.FromStream(defaultFontFile);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Error(ex, "BitmapFonts: Default font file is not a valid font");
                    }

                    // Here the stream failed to load as a font, so it is disposed. After a
                    // successful load the stream stays open.
                    if (defaultTypeface == null)
                    {
                        defaultFontFile.Dispose();
                    }
                }

                if (defaultTypeface == null)
                {
                    // A null family name asks SkiaSharp for the platform's default family.
                    defaultTypeface = SKTypeface.FromFamilyName(null) ?? SKTypeface.Default;
                }

                // The null-conditional guards the log text if both fallbacks came back null.
                sb.Append($"BitmapFonts: Loaded default font '{defaultTypeface?.FamilyName}'");
                Tracer.Trace(sb.ToString());
            }
        }
    }
}
