/*
 * Turns font names into SkiaSharp typefaces for drawing text, and swaps in a system typeface when
 * the chosen one cannot draw some characters. GetTypeface first checks a per-name cache. It then
 * tries a font file found through the name-to-file table and several file-name guesses, then a
 * system family of that name, and finally the default typeface, caching whatever it returns. The
 * default typeface is built once under a lock by Initialize, from a configured font file or the
 * bundled default file, or else from the system. ResolveTypeface caches its per-codepoint system
 * matches by language, so SetLanguage clears that cache whenever the language changes.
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

    public sealed class BitmapFonts
    {
        /// <summary>
        /// Set only by Initialize and never reset; null means not yet loaded, which is how
        /// Initialize tells whether it still has work to do.
        /// </summary>
        private static SKTypeface _defaultTypeface;
        /// <summary>
        /// Guards Initialize and GetDefaultFontStream so the default font file is opened by one
        /// thread at a time.
        /// </summary>
        private static readonly Object _initializationLock;
        private const String DefaultFontFileName = @"BrownCalbeliaPan-Light.otf";
        private const String FontsDirectoryName = @"Fonts";

        public const String DefaultFontName = @"Brown Calbelia Pan Light";
        /// <summary>
        /// Maps friendly font names to bundled file names without extension; TryGetFontFilePath
        /// looks a name up here first, and GetFontNames lists its keys sorted.
        /// </summary>
        private static readonly DictionaryNoCase<String> _fontNameToFileMapping;
        /// <summary>
        /// Holds every name GetTypeface has answered, including names that fell back to the default
        /// typeface, so a failing name is searched for only once.
        /// </summary>
        private static readonly DictionaryNoCase<SKTypeface> _typefaceCache;
        /// <summary>
        /// Keyed by language plus codepoint and filled by MatchSystemTypeface; a stored null
        /// records that no system typeface was found, so that search is not repeated.
        /// </summary>
        private static readonly ConcurrentDictionary<String, SKTypeface> _resolvedTypefaceCache;
        private static String _uiLanguage;

        public static IEnumerable<String> GetFontNames()
            => _fontNameToFileMapping.Keys.OrderBy(x => x);

        /// <summary>
        /// Gets the current UI language.
        /// </summary>
        public static String CurrentLanguage
        {
            get => _uiLanguage;
            private set => _uiLanguage = value;
        }

        /// <summary>
        /// Sets a language to be used when rendering foreign characters that are not present in the selected font.
        /// The BitmapFonts engine will first try to render text using the requested font. When we stumble upon a character
        /// that does not exist in the font, we will try to get hold of a font which supports the current language.
        /// </summary>
        public static void SetLanguage(String language)
        {
            // A language equal to the current one, ignoring case, keeps the fallback cache intact;
            // any other value, including null, replaces it.
            if (String.Equals(CurrentLanguage, language, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            CurrentLanguage = language;
            // Cached matches were chosen for the old language, so they are dropped before a later
            // ResolveTypeface call can reuse them.
            _resolvedTypefaceCache.Clear();
            Tracer.Trace($"BitmapFonts: Setting UI language to '{language}'");
        }

        /// <summary>
        /// Returns the requested typeface if it actually contains the glyphs needed to render <paramref name="text"/>.
        /// Otherwise returns a system typeface that matches the requested one but also contains the missing glyphs.
        /// </summary>
        internal static SKTypeface ResolveTypeface(String text, SKTypeface requested)
        {
            if (String.IsNullOrEmpty(text))
            {
                return requested;
            }
            //
            // Fast path: the requested typeface can draw every character of the string.
            //
            if (!NeedsFallback(text, requested))
            {
                return requested;
            }
            //
            // Slow path: find a system font that has the missing glyphs and has the fewest gaps of the pair.
            // A fallback that has at least as many gaps as the current best one is ineligible.
            //
            var codepoints = GetDistinctCodepoints(text);
            // Starting from the requested typeface means a fallback is used only if it has
            // strictly fewer gaps. Example: with three distinct codepoints of which requested
            // lacks two (bestGaps 2), a match lacking one becomes best with 1. A later match
            // lacking one is skipped, and a match lacking none wins and stops the loop.
            var best = requested;
            var bestGaps = CountMissingGlyphs(requested, codepoints);
            foreach (var codepoint in codepoints)
            {
                // Only codepoints the requested typeface lacks trigger a system lookup, and each
                // lookup result is cached per language.
                if (HasGlyph(requested, codepoint))
                {
                    continue;
                }
                var match = MatchSystemTypeface(codepoint);
                if (match == null)
                {
                    continue;
                }
                var gaps = CountMissingGlyphs(match, codepoints);
                if (gaps >= bestGaps)
                {
                    continue;
                }
                best = match;
                bestGaps = gaps;
                if (bestGaps == 0)
                {
                    break;
                }
            }

            // One typeface is returned for the whole string, so characters still missing from it
            // stay undrawable.
            return best;
        }

        /// <summary>
        /// True when the typeface cannot draw some non-ASCII character of the string (the character would render as tofu).
        /// Pure ASCII never needs a fallback.
        /// </summary>
        private static Boolean NeedsFallback(String text, SKTypeface typeface)
        {
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                Int32 codepoint;
                // Characters up to 0x7F are skipped without a lookup, so a typeface lacking an
                // ASCII glyph never triggers a fallback on its own.
                if (c <= 0x7F)
                {
                    continue;
                }
                // A surrogate pair is combined into one codepoint and its low half skipped; a lone
                // surrogate falls to the else branch and is tested as its own value.
                if (Char.IsSurrogatePair(text, i))
                {
                    codepoint = Char.ConvertToUtf32(text, i);
                    i++;
                }
                else
                {
                    codepoint = c;
                }

                if (!HasGlyph(typeface, codepoint))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the input split into Unicode codepoints, duplicates removed but in first-occurrence order.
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

                // Contains keeps the first-occurrence order at the cost of a linear scan of the
                // list for each character.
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
                // Glyph id 0 is the missing-glyph placeholder in font files, so a non-zero id
                // means the typeface can draw the codepoint.
                return typeface.GetGlyph(codepoint) != 0;
            }
            catch (Exception ex)
            {
                Tracer.Trace($"BitmapFonts: Could not query glyph U+{codepoint:X4} in typeface '{typeface.FamilyName}', assuming missing: {ex.Message}");
                // Treating an error as a missing glyph lets ResolveTypeface keep searching instead
                // of failing the draw.
                return false;
            }
        }

        private static Int32 CountMissingGlyphs(SKTypeface typeface, Int32[] codepoints)
        {
            if (typeface == null)
            {
                // A null typeface counts as missing every codepoint, so it can never beat a
                // candidate that has any of them.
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

        /// <summary>
        /// Finds a system typeface that draws <paramref name="codepoint"/>, preferring the current UI language.
        /// </summary>
        private static SKTypeface MatchSystemTypeface(Int32 codepoint)
        {
            var language = CurrentLanguage;
            // The language is part of the key, so the same codepoint can map to a different
            // typeface per language; for example, language "de" and U+00E9 give the key "de #233".
            var cacheKey = $"{language} #{codepoint}";
            if (_resolvedTypefaceCache.TryGetValue(cacheKey, out var cached))
            {
                return cached;
            }
            SKTypeface typeface = null;
            try
            {
                if (!String.IsNullOrEmpty(language))
                {
                    // The language is passed as the only preferred language, with no family name,
                    // so the system may pick any family that covers the codepoint for that
                    // language.
                    typeface = SKFontManager.Default.MatchCharacter((String)null, new[] { language }, codepoint);
                }
                // When no language is set, or the language-aware match returns null, the plain
                // codepoint match is tried.
                typeface ??= SKFontManager.Default.MatchCharacter(codepoint);
            }
            catch (Exception ex)
            {
                Tracer.Trace($"BitmapFonts: Could not match a system typeface for U+{codepoint:X4}: {ex.Message}");
            }
            // Failures are cached too, as null, until SetLanguage clears the cache.
            _resolvedTypefaceCache[cacheKey] = typeface;

            return typeface;
        }

        /// <summary>
        /// Returns the default typeface of the SDK, trying to load it on demand.
        /// </summary>
        public static SKTypeface GetDefaultTypeface()
        {
            // After the first successful load, Initialize returns at once, so later calls cost
            // only the lock.
            Initialize();

            return _defaultTypeface;
        }

        public static SKTypeface GetTypeface(String fontName)
        {
            // Null, empty or blank names go straight to the default typeface and are not cached.
            if (String.IsNullOrWhiteSpace(fontName))
            {
                return GetDefaultTypeface();
            }

            //
            // See if we have already created the typeface
            //

            if (_typefaceCache.TryGetValue(fontName, out var typeface))
            {
                return typeface;
            }

            try
            {
                // Font files found on disk are tried before system fonts of the same name.
                if (TryGetFontStream(fontName, out var stream))
                {
                    typeface = SKTypeface.FromStream(stream);
                    if (typeface == null)
                    {
                        // The stream gave no typeface, so it is closed here; on success the stream
                        // is left open for the typeface to use.
                        stream.Dispose();
                    }
                    else
                    {
                        _typefaceCache[fontName] = typeface;
                        Tracer.Trace($"BitmapFonts: Loaded typeface \"{fontName}\" from file.");
                        return typeface;
                    }
                }

                //
                // Let the system see if it can manage to load the font
                //
                typeface = SKTypeface.FromFamilyName(fontName);
                // The trace logs the family actually returned, which can differ from the requested
                // name.
                if (typeface != null)
                {
                    _typefaceCache[fontName] = typeface;
                    Tracer.Trace($"BitmapFonts: Loaded typeface \"{fontName}\" from font family \"{typeface.FamilyName}\".");

                    return typeface;
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace($"BitmapFonts: Error while trying to obtain typeface \"{fontName}\": {ex.Message}");
            }

            //
            // None found, use default
            //
            var defaultTypeface = GetDefaultTypeface();
            // Caching the default under the failed name lets later calls skip the file and system
            // lookups and this warning.
            _typefaceCache[fontName] = defaultTypeface;
            Tracer.Warning($"BitmapFonts: Could not load font \"{fontName}\", using default typeface!");
            return defaultTypeface;
        }

        public static Stream GetDefaultFontStream()
        {
            // Shares Initialize's lock, so opening this stream never runs at the same time as the
            // first load of the default typeface. Each call opens a new stream that the caller
            // must dispose; null means no font file was found.
            lock (_initializationLock)
            {
                return OpenDefaultFontStream();
            }
        }

        private static Stream OpenDefaultFontStream()
        {
            try
            {
                // An optional text file in the data directory names a replacement default font;
                // its trimmed contents go through the same name lookup as GetTypeface.
                var configurationPath = Path.Combine(Helpers.GetZalbevanDataDirectory(), "BitmapFonts.cfg");
                if (IoHelpers.FileExists(configurationPath))
                {
                    if (IoHelpers.TryReadTextFile(configurationPath, out var contents))
                    {
                        contents = contents.Trim();
                        if (TryGetFontFilePath(contents, out var fontFile))
                        {
                            Tracer.Warning($"BitmapFonts: Loading requested default font \"{contents}\" from \"{fontFile}\"");
                            return File.OpenRead(fontFile);
                        }

                        // A configured font that cannot be found falls through to the bundled
                        // default file.
                        Tracer.Error($"BitmapFonts: Requested font \"{contents}\" was not found, using built-in font instead!");
                    }
                }

                // Try to load from file.
                if (TryGetFontFilePath(DefaultFontFileName, out var defaultFontFile))
                {
                    Tracer.Trace($"BitmapFonts: Using default font \"{DefaultFontFileName}\" from \"{defaultFontFile}\"");
                    return File.OpenRead(defaultFontFile);
                }

                Tracer.Error("BitmapFonts: Could not find built-in default font!");
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "BitmapFonts: Error while trying to open default font file:");
            }

            // Null tells Initialize to use a system typeface instead.
            return null;
        }

        private static Boolean TryGetFontStream(String fontName, out Stream stream)
        {
            stream = null;
            try
            {
                if (!TryGetFontFilePath(fontName, out var fullPath))
                {
                    return false;
                }

                Tracer.Trace($"BitmapFonts: Loading font name \"{fontName}\" from \"{fullPath}\".");
                // The opened stream belongs to the caller, which hands it to SKTypeface.FromStream
                // or disposes it.
                stream = File.OpenRead(fullPath);

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"BitmapFonts: Could not get font stream for font name \"{fontName}\" due to exception:");
            }

            return false;
        }

        private static Boolean TryGetFontFilePath(String fontName, out String filePath)
        {
            if (String.IsNullOrWhiteSpace(fontName))
            {
                filePath = null;
                return false;
            }

            // Lookup order is the mapped file name, as given, then with .ttf, then with .otf, then
            // the font name the same way; the first hit wins. For example, "Nyala" is tried first
            // as its mapped file name "nyala", then "nyala.ttf" and "nyala.otf", before the name.
            if (_fontNameToFileMapping.TryGetValue(fontName, out var fileName))
            {
                // Try the file name mapped to the font name
                if (ResourceFileHelper.TryGetFilePath(FontsDirectoryName, fileName, out filePath)
                    || ResourceFileHelper.TryGetFilePath(FontsDirectoryName, $@"{fileName}.ttf", out filePath)
                    || ResourceFileHelper.TryGetFilePath(FontsDirectoryName, $@"{fileName}.otf", out filePath))
                {
                    return true;
                }
            }
            // Try the font name itself as file name
            if (ResourceFileHelper.TryGetFilePath(FontsDirectoryName, fontName, out filePath))
            {
                return true;
            }
            if (ResourceFileHelper.TryGetFilePath(FontsDirectoryName, $@"{fontName}.ttf", out filePath))
            {
                return true;
            }

            return ResourceFileHelper.TryGetFilePath(FontsDirectoryName, $@"{fontName}.otf", out filePath);
        }

        /// <summary>
        /// Initialize the fonts.
        /// </summary>
        private static void Initialize()
        {
            lock (_initializationLock)
            {
                if (_defaultTypeface != null) // Already loaded
                {
                    return;
                }

                // The file listing only feeds the trace; the default font is still located through
                // TryGetFontFilePath.
                var traceMessage = new StringBuilder(Environment.NewLine);
                traceMessage.AppendLine("BitmapFonts: Initializing font files:");
                var fontFileCount = 0;
                foreach (var fontFile in ResourceFileHelper.EnumerateFiles(FontsDirectoryName))
                {
                    traceMessage.AppendLine($"       File '{Path.GetFileName(fontFile)}'");
                    fontFileCount++;
                }
                traceMessage.AppendLine($"BitmapFonts: Font files found: {fontFileCount}");
                //
                // Load default font file stream
                //
                var fontStream = OpenDefaultFontStream();
                //
                // Create typeface from the stream data
                //
                if (fontStream != null)
                {
                    try
                    {
                        // On success the stream stays open and is used by the typeface.
                        _defaultTypeface = SKTypeface.FromStream(fontStream);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Error(ex, "BitmapFonts: Error while trying to load builtin default font:");
                    }
                    if (_defaultTypeface == null)
                    {
                        fontStream.Dispose();
                    }
                }
                //
                // If we don't get a typeface, we try to use the system default
                //
                if (_defaultTypeface == null)
                {
                    // FromFamilyName(null) asks the system for its default family, and
                    // SKTypeface.Default is used if that returns null.
                    _defaultTypeface = (SKTypeface.FromFamilyName(null) ?? SKTypeface.Default);
                }
                traceMessage.Append($"BitmapFonts: Loaded default typeface '{_defaultTypeface?.FamilyName}'");
                Tracer.Trace(traceMessage.ToString());
            }
        }

        /// <summary>
        /// Runs before any static member is used, so the lock and caches exist before Initialize or
        /// SetLanguage touch them.
        /// </summary>
        static BitmapFonts()
        {
            _initializationLock = new Object();
            _typefaceCache = new DictionaryNoCase<SKTypeface>();
            _resolvedTypefaceCache = new ConcurrentDictionary<String, SKTypeface>();

            // Keys are the names GetFontNames reports; values are the file names that
            // TryGetFontFilePath passes to ResourceFileHelper.TryGetFilePath under the Fonts directory.
            _fontNameToFileMapping = new DictionaryNoCase<String>
            {
                { "Nyala", "nyala" },
                { "Noto Sans Myanmar", "notosansmyanmar-medium" },
                { "Noto Sans Devanagari", "notosansdevanagari-medium" },
                { "Noto Sans Medium", "notosans-medium" },
                { "Noto Sans Malayalam", "notosansmalayalam-medium" },
                { "Noto Sans Regular", "notosans-regular" },
                { "Noto Sans Ethiopic", "notosansethiopic-medium" },
                { "Noto Sans Ol Chiki", "notosansolchiki-medium" },
                { "Noto Sans Simplified Chinese", "notosanssc-medium" },
                { "Noto Sans Traditional Chinese", "notosanstc-medium" },
                { "Noto Sans Japanese", "notosansjp-medium" },
            };
        }
    }
}
