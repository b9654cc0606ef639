/*
 * Extension methods on String that wrap framework string operations with null-tolerant,
 * culture-invariant behaviour. Most of them return false, -1, the input, an empty string or an
 * empty array instead of throwing when the text or an argument is null. The NoCase helpers share
 * the invariant ignore-case constants declared at the top. The Exactly helpers use Ordinal or
 * invariant-culture comparison depending on the method. Parsing helpers turn failure into 0, NaN
 * or false, while Format and TrySingleMatch catch exceptions, report them through Tracer and
 * return null or false. Command-line and query-string splitting build on a private
 * predicate-driven Split and on TrimMatchingQuotes.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class StringExtensions
    {
        /// <summary>
        /// Case-insensitive comparison under the invariant culture, so NoCase results do not depend
        /// on the current thread culture.
        /// </summary>
        public const StringComparison StringComparisonNoCase = StringComparison.InvariantCultureIgnoreCase;

        /// <summary>
        /// Invariant-culture, case-sensitive comparison, which is not Ordinal. TrimEndExactly,
        /// CompareToExactly and the question-mark search use it, while EqualsExactly,
        /// StartsWithExactly and EndsWithExactly pass Ordinal directly.
        /// </summary>
        public const StringComparison StringComparisonExactly = StringComparison.InvariantCulture;

        public static readonly StringComparer StringComparerNoCase = StringComparer.InvariantCultureIgnoreCase;

        /// <summary>
        /// Passed to every Format overload, so numeric placeholders such as {0:F2} always use '.'
        /// as the decimal separator.
        /// </summary>
        public static readonly CultureInfo CultureInfo = CultureInfo.InvariantCulture;

        #region Alias methods for String

        public static bool IsNullOrEmpty(this String text) => String.IsNullOrEmpty(text);

        /// <summary>
        /// A null text yields false rather than throwing.
        /// </summary>
        public static bool Contains(this String text, Char c) => text != null && text.IndexOf(c) >= 0;

        /// <summary>
        /// Searches for the lower-case form of c and then the upper-case form, so 'a' matches text
        /// containing either 'a' or 'A'. A null text gives false.
        /// </summary>
        public static bool ContainsNoCase(this String text, Char c) => text != null && (text.Contains(Char.ToLower(c)) || text.Contains(Char.ToUpper(c)));

        /// <summary>
        /// Null text or null value gives false. An empty value matches at index 0, so it returns
        /// true for any non-null text.
        /// </summary>
        public static bool ContainsNoCase(this String text, String value) => text != null && value != null && text.IndexOf(value, StringComparisonNoCase) >= 0;

        /// <summary>
        /// Two nulls compare equal and exactly one null compares unequal. Otherwise the strings are
        /// compared under invariant culture, ignoring case.
        /// </summary>
        public static Boolean EqualsNoCase(this String @this, String that)
        {
            switch (@this)
            {
                case null when that == null: return true;
                case null when that != null: return false;
                case not null when that == null: return false;
                default: return @this.Equals(that, StringComparisonNoCase);
            }
        }

        /// <summary>
        /// Same null rules as EqualsNoCase, but the non-null comparison is Ordinal, so culturally
        /// equivalent but differently encoded strings differ.
        /// </summary>
        public static Boolean EqualsExactly(this String @this, String that)
        {
            switch (@this)
            {
                case null when that == null: return true;
                case null when that != null: return false;
                case not null when that == null: return false;
                default: return @this.Equals(that, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// False for null or empty text; compares the first char by value.
        /// </summary>
        public static Boolean StartsWith(this String text, Char c) => text != null && text.Length > 0 && text[0] == c;

        public static Boolean StartsWithNoCase(this String text, String value) => text != null && value != null && text.StartsWith(value, StringComparisonNoCase);

        public static Boolean StartsWithExactly(this String text, String value) => text != null && value != null && text.StartsWith(value, StringComparison.Ordinal);

        public static Boolean EndsWith(this String text, Char c) => text != null && text.Length > 0 && text[text.Length - 1] == c;

        public static Boolean EndsWithNoCase(this String text, String value) => text != null && value != null && text.EndsWith(value, StringComparisonNoCase);

        public static Boolean EndsWithExactly(this String text, String value) => text != null && value != null && text.EndsWith(value, StringComparison.Ordinal);

        /// <summary>
        /// oldValue is regex-escaped so characters like '.' or '(' match literally. Every '$' in
        /// newValue is doubled so the replacement is inserted verbatim instead of being read as a
        /// group reference: replacing "a" with "$1" in "Abc" gives "$1bc". Any null argument
        /// returns text unchanged.
        /// </summary>
        public static String ReplaceNoCase(this String text, String oldValue, String newValue)
        {
            switch (text)
            {
                case not null when oldValue != null && newValue != null: return Regex.Replace(text, Regex.Escape(oldValue), newValue.Replace(@"$", @"$$"), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                default: return text;
            }
        }

        /// <summary>
        /// Any null argument returns text unchanged; String.Replace matches oldValue ordinally and
        /// replaces every occurrence.
        /// </summary>
        public static String ReplaceExactly(this String text, String oldValue, String newValue)
        {
            switch (text)
            {
                case not null when newValue != null && oldValue != null: return text.Replace(oldValue, newValue);
                default: return text;
            }
        }

        /// <summary>
        /// Wraps the char in a one-character string, so the invariant ignore-case string search is
        /// used.
        /// </summary>
        public static Int32 IndexOfNoCase(this String text, Char value) => IndexOfNoCase(text, new String(value, 1));

        public static Int32 IndexOfNoCase(this String text, String value) => text != null && value != null ? text.IndexOf(value, StringComparisonNoCase) : -1;

        /// <summary>
        /// startIndex is passed straight to String.IndexOf, which throws when it lies outside the
        /// text; null arguments give -1.
        /// </summary>
        public static Int32 IndexOfNoCase(this String text, String value, Int32 startIndex) => text != null && value != null ? text.IndexOf(value, startIndex, StringComparisonNoCase) : -1;

        /// <summary>
        /// Removes one trailing occurrence only: "fileTXTtxt" trimmed by "txt" becomes "fileTXT". A
        /// null or empty textToTrim leaves text unchanged.
        /// </summary>
        public static String TrimEndNoCase(this String text, String textToTrim)
        {
            switch (text)
            {
                case not null when !IsNullOrEmpty(textToTrim) && text.EndsWith(textToTrim, StringComparisonNoCase): return text.Substring(0, text.Length - textToTrim.Length);
                default: return text;
            }
        }

        public static String TrimEndExactly(this String text, String textToTrim)
        {
            switch (text)
            {
                case not null when !IsNullOrEmpty(textToTrim) && text.EndsWith(textToTrim, StringComparisonExactly): return text.Substring(0, text.Length - textToTrim.Length);
                default: return text;
            }
        }

        /// <summary>
        /// Cuts only when 0 &lt;= maxLength &lt;= Length; otherwise text is returned unchanged. For
        /// "abcdef": 3 gives "abc", while 10 and -1 both give "abcdef".
        /// </summary>
        public static String Truncate(this String text, Int32 maxLength)
        {
            switch (text)
            {
                case not null when maxLength >= 0 && maxLength <= text.Length: return text.Substring(0, maxLength);
                default: return text;
            }
        }

        public static Int32 CompareToNoCase(this String @this, String that) =>  CompareTo(@this, that, StringComparisonNoCase);

        public static Int32 CompareToExactly(this String @this, String that) => CompareTo(@this, that, StringComparisonExactly);

        /// <summary>
        /// Null sorts before any non-null string and two nulls are equal, so null cases give -1, 0
        /// or 1. Otherwise the result is String.Compare's value under comparisonType.
        /// </summary>
        public static Int32 CompareTo(this String @this, String that, StringComparison comparisonType)
        {
            if (@this == null)
            {
                return that != null ? -1 : 0;
            }

            return that != null ? String.Compare(@this, that, comparisonType) : 1;
        }

        /// <summary>
        /// Null stays null; casing uses the invariant culture.
        /// </summary>
        public static String ToLowerSafe(this String @this) => @this?.ToLowerInvariant();

        public static String ToUpperSafe(this String @this) => @this?.ToUpperInvariant();

        /// <summary>
        /// Null or empty text and an out-of-range startIndex return "" instead of throwing. A
        /// startIndex equal to Length is allowed and also yields "".
        /// </summary>
        public static String SubstringSafe(this String text, Int32 startIndex)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "";
            }

            if (startIndex < 0 || startIndex > text.Length)
            {
                return "";
            }

            return text.Substring(startIndex);
        }

        /// <summary>
        /// length is checked against the characters remaining after startIndex. For "hello", (1,4)
        /// gives "ello", while (1,5) gives "" rather than throwing.
        /// </summary>
        public static String SubstringSafe(this String text, Int32 startIndex, Int32 length)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "";
            }

            if (startIndex < 0 || startIndex > text.Length || length < 0 || length > (text.Length - startIndex))
            {
                return "";
            }

            return text.Substring(startIndex, length);
        }

        /// <summary>
        /// These overloads propagate null, returning null for null text.
        /// </summary>
        public static String[] Split(this String text, Char separator, StringSplitOptions stringSplitOptions) => text?.Split(separator, stringSplitOptions);

        public static String[] Split(this String text, String separator, StringSplitOptions stringSplitOptions) => text?.Split(new[] { separator }, stringSplitOptions);

        public static String[] Split(this String text, String separator) => text?.Split(separator, StringSplitOptions.None);

        /// <summary>
        /// Both '\n' and '\r' act as separators with empty entries dropped, so CRLF, LF and CR
        /// endings all split correctly. Blank lines vanish and each line is trimmed.
        /// </summary>
        public static String[] SplitLines(this String text) => SplitCsv(text, '\n', '\r');

        /// <summary>
        /// Pieces are trimmed and whitespace-only pieces dropped: " a, ,b " split on ',' gives
        /// ["a","b"]. Null or empty text, or an empty separator array, yields an empty array. A
        /// null separators array reaches String.Split, which then splits on white space.
        /// </summary>
        public static String[] SplitCsv(this String text, params Char[] separators)
        {
            return IsNullOrEmpty(text) || (separators?.Length == 0) ? Array.Empty<string>() : [.. text.Split(separators, StringSplitOptions.RemoveEmptyEntries).Select(part => part.Trim()).Where(part => !IsNullOrEmpty(part))];
        }

        /// <summary>
        /// Splits at the first separator and drops it: "a=b=c" gives ["a","b=c"]. Text without the
        /// separator gives a one-element array, and null or empty text gives an empty array.
        /// </summary>
        public static String[] SplitByFirst(this String text, Char separator)
        {
            if (IsNullOrEmpty(text))
            {
                return Array.Empty<string>();
            }

            var index = text.IndexOf(separator);
            return index >= 0 ? [text.Substring(0, index), text.Substring(index + 1)] : [text];
        }

        /// <summary>
        /// Like the char overload, but the separator is found case-insensitively and may span
        /// several characters. An empty separator returns the whole text as one element.
        /// </summary>
        public static String[] SplitByFirst(this String text, String separator)
        {
            if (IsNullOrEmpty(text))
            {
                return Array.Empty<string>();
            }

            if (IsNullOrEmpty(separator))
            {
                return [text];
            }

            var index = text.IndexOfNoCase(separator);
            // Skips the full separator length: "KeyAND value" split by "and" gives ["Key","
            // value"].
            return index >= 0 ? [text.Substring(0, index), text.Substring(index + separator.Length)] : [text];
        }

        public static String FirstCharToUpper(this String text) => FirstCharToUpperOrLower(text, true);

        public static String FirstCharToLower(this String text) => FirstCharToUpperOrLower(text, false);

        /// <summary>
        /// Only the first char changes, with casing delegated to CharExtensions. The StringBuilder
        /// is sized to exactly the text length, which is also its maximum capacity.
        /// </summary>
        private static String FirstCharToUpperOrLower(this String text, Boolean toUpper)
        {
            if (String.IsNullOrEmpty(text))
            {
                return text;
            }

            var firstChar = text[0];
            firstChar = toUpper ? CharExtensions.ToUpper(firstChar) : CharExtensions.ToLower(firstChar);

            var length = text.Length;
            var result = new StringBuilder(length, length);

            result.Append(firstChar);
            result.Append(text, 1, length - 1);

            return result.ToString();
        }

        /// <summary>
        /// Failure returns 0, which cannot be told apart from parsing "0". Int32.TryParse(String)
        /// here uses the current culture.
        /// </summary>
        public static Int32 ParseInt32(this String text)
        {
            return Int32.TryParse(text, out var value) ? value : 0;
        }

        /// <summary>
        /// Failure is signalled by NaN; callers must test it with Single.IsNaN because NaN never
        /// equals itself.
        /// </summary>
        public static Single ParseSingle(this String text)
        {
            return TryParseSingle(text, out var value) ? value : Single.NaN;
        }

        /// <summary>
        /// Commas become dots before invariant parsing, so "1,5" and "1.5" both yield 1.5.
        /// NumberStyles.Float allows a sign, an exponent and surrounding white space, but not
        /// thousands separators.
        /// </summary>
        public static Boolean TryParseSingle(this String text, out Single value)
        {
            return Single.TryParse(text?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static Double ParseDouble(this String text)
        {
            // As with ParseSingle, NaN marks failure.
            return TryParseDouble(text, out var value) ? value : Double.NaN;
        }

        public static Boolean TryParseDouble(this String text, out Double value)
        {
            return Double.TryParse(text?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// HexNumber accepts digits without a "0x" prefix: "ff" gives 255 and "0xff" fails. Values
        /// too large for the target type also fail.
        /// </summary>
        public static Boolean TryParseHex(this String text, out Byte value)
        {
            return Byte.TryParse(text, NumberStyles.HexNumber, null, out value);
        }

        public static Boolean TryParseHex(this String text, out UInt32 value)
        {
            return UInt32.TryParse(text, NumberStyles.HexNumber, null, out value);
        }

        public static Boolean TryParseHex(this String text, out UInt64 value)
        {
            return UInt64.TryParse(text, NumberStyles.HexNumber, null, out value);
        }

        /// <summary>
        /// Formats under the invariant culture. A malformed or null format is caught, logged via
        /// Tracer and turned into a null result instead of an exception.
        /// </summary>
        public static String Format(this String format, Object arg0)
        {
            try
            {
                return String.Format(CultureInfo, format, arg0);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"StringExtensions.Format: Exception with format='{format}'");
                return null;
            }
        }

        public static String Format(this String format, Object arg0, Object arg1)
        {
            try
            {
                return String.Format(CultureInfo, format, arg0, arg1);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"StringExtensions.Format: Exception with format='{format}'");
                return null;
            }
        }

        public static String Format(this String format, Object arg0, Object arg1, Object arg2)
        {
            try
            {
                return String.Format(CultureInfo, format, arg0, arg1, arg2);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"StringExtensions.Format: Exception with format='{format}'");
                return null;
            }
        }

        /// <summary>
        /// Same catch-and-log behaviour as the fixed-arity overloads, for any number of arguments.
        /// </summary>
        public static String Format(this String format, params Object[] args)
        {
            try
            {
                return String.Format(CultureInfo, format, args);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"StringExtensions.Format: Exception with format='{format}'");
                return null;
            }
        }

        /// <summary>
        /// Null or empty text or pattern returns false without running the regex. An invalid
        /// pattern still throws from Regex.IsMatch.
        /// </summary>
        public static Boolean IsMatch(this String text, String pattern)
        {
            return !IsNullOrEmpty(text) && !IsNullOrEmpty(pattern) ? Regex.IsMatch(text, pattern) : false;
        }

        /// <summary>
        /// Uses HTML entity decoding, which also covers the XML entities and numeric character
        /// references.
        /// </summary>
        public static String XmlDecode(this String text) => WebUtility.HtmlDecode(text);

        public static String XmlEncode(this String text) => WebUtility.HtmlEncode(text);

        public static String SplitWords(this String text)
        {
            if (IsNullOrEmpty(text))
            {
                return text;
            }

            // First pass inserts a space after a lowercase letter followed by an uppercase letter
            // or digit, and after an uppercase letter followed by uppercase-then-lowercase.
            // "HTTPServerName" becomes "HTTP Server Name".
            text = Regex.Replace(text, "([a-z](?=[A-Z0-9])|[A-Z](?=[A-Z][a-z]))", "$1 ");
            // Second pass appends a space after each letter-digit or digit-letter pair.
            text = Regex.Replace(text, @"([a-z]\d|\d[a-z])", "$1 ");
            // Third pass appends a space after each of the two block symbols, so their trailing
            // spaces are left for callers to trim.
            text = Regex.Replace(text, @"([▉◔])", "$1 ");

            return text;
        }

        /// <summary>
        /// When "PluginResources." occurs after position 0, everything up to and including it (16
        /// characters) is dropped, along with the listed member suffixes.
        /// "X.PluginResources.VolumeUp.Name" becomes "VolumeUp", then "Volume Up". A prefix at
        /// index 0 is not stripped, and the suffix removals are case-sensitive and apply anywhere
        /// in the text.
        /// </summary>
        public static String MakeDisplayName(this String text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "";
            }

            var resourcesIndex = text.IndexOfNoCase("PluginResources.");
            if (resourcesIndex > 0)
            {
                text = text.Substring(resourcesIndex + 16);
                text = text.Replace(".Name", "").Replace(".DisplayName", "").Replace(".AxisName", "").Replace(".DiffName", "").Replace(".ToggleName", "").Replace(".CommandName", "");
            }

            // Angle-quote characters and underscores become spaces before word splitting; the
            // result is then trimmed and its first letter capitalised.
            string displayName = SplitWords(text
                .Replace('›', ' ').Replace('‹', ' ')
                .Replace('_', ' '));

            return displayName?.Trim().FirstCharToUpper();
        }

        /// <summary>
        /// Finds the first opening tag case-insensitively, then the first closing tag after it;
        /// nesting is not tracked. "&lt;b&gt;x&lt;/b&gt;" with "B" gives "x". Tags carrying
        /// attributes, such as &lt;b id="1"&gt;, do not match the opening search.
        /// </summary>
        public static String GetTagInnerText(this String text, String tagName)
        {
            if (IsNullOrEmpty(text) || IsNullOrEmpty(tagName))
            {
                return null;
            }

            // Find the opening tag "<tagName>"
            var begin = IndexOfNoCase(text, "<" + tagName + ">");
            if (begin < 0)
            {
                return null;
            }

            // Skips '<', the name and '>' so begin points at the first inner character.
            begin += tagName.Length + 2;

            // Find the closing tag "</tagName>"
            var end = IndexOfNoCase(text, "</" + tagName + ">", begin);
            if (end >= 0)
            {
                return text.Substring(begin, end - begin);
            }

            return null;
        }

        /// <summary>
        /// Produces a log-friendly preview prefixed with the full length: "abcdef" with maxLength 3
        /// gives "[length=6]abc...". Null gives "[NULL]".
        /// </summary>
        public static String GetExtract(this String text, Int32 maxLength = 128)
        {
            switch (text)
            {
                case null: return "[NULL]";
                case not null when text.Length <= maxLength: return $"[length={text.Length}]{text}";
                default: return $"[length={text.Length}]{text.Substring(0, maxLength)}...";
            }
        }

        /// <summary>
        /// Accepts only '0'–'9' and '-', in any position and count. There is no decimal point, plus
        /// sign or white space; empty text gives false.
        /// </summary>
        public static Boolean IsDecimalString(this String text)
        {
            return IsNullOrEmpty(text) ? false : Array.TrueForAll(text.ToCharArray(), IsDecChar);

            static Boolean IsDecChar(Char c) => c is >= '0' and <= '9' || '-' == c;
        }

        /// <summary>
        /// No "0x" prefix is allowed, and odd lengths pass here; FromHexString checks the parity.
        /// </summary>
        public static Boolean IsHexString(this String text)
        {
            return IsNullOrEmpty(text) ? false : Array.TrueForAll(text.ToCharArray(), IsHexChar);

            static Boolean IsHexChar(Char c)
            {
                return (c is >= '0' and <= '9') || (c is >= 'a' and <= 'f') || (c is >= 'A' and <= 'F');
            }
        }

        /// <summary>
        /// Requires non-empty, even-length text. Null, odd length or any non-hex char gives null,
        /// which is logged via Tracer. "0aFF" gives {0x0A, 0xFF}.
        /// </summary>
        public static Byte[] FromHexString(this String text)
        {
            var length = text?.Length ?? 0;
            var value = length > 0 && (length % 2) == 0 ? FromHexStringInt(text) : null;
            if (value == null)
            {
                Tracer.Error("StringExtensions.FromHexString: FromHexString failed on text='" + text + "'.");
            }

            return value;
        }

        public static IEnumerable<Int32> GetUnicodeCodePoints(this String text)
        {
            // A null text yields nothing because the loop bound becomes 0.
            for (var index = 0; index < (text?.Length ?? 0); index++)
            {
                // Char.ConvertToUtf32 combines a surrogate pair at index and throws on a lone
                // surrogate. "😀" has length 2 and yields the single value 0x1F600.
                var utf32 = Char.ConvertToUtf32(text, index);

                // Skip the low surrogate of a surrogate pair
                if (utf32 > 0xffff)
                {
                    index++;
                }

                yield return utf32;
            }
        }

        /// <summary>
        /// \p{C} covers control, format, private-use, surrogate and unassigned characters, so tabs
        /// and newlines go too. Each run collapses to a single replacementText. .NET regex works on
        /// UTF-16 chars, so the surrogate halves of characters outside the Basic Multilingual Plane
        /// are also matched.
        /// </summary>
        public static String RemoveNonPrintableCharacters(this String text, String replacementText = "")
        {
            return !string.IsNullOrEmpty(text) ? Regex.Replace(text, @"\p{C}+", replacementText) : text;
        }

        /// <summary>
        /// Reads two chars per byte with the high nibble first: "A7" gives (10 &lt;&lt; 4) | 7 =
        /// 0xA7. FromHexString guarantees an even, non-zero length before calling.
        /// </summary>
        private static Byte[] FromHexStringInt(String text)
        {
            var length = text.Length / 2;
            var value = new Byte[length];
            var ipText = 0;
            for (var ipValue = 0; ipValue < length; ipValue++)
            {
                var high = GetHex(text[ipText]);
                ipText++;

                var low = GetHex(text[ipText]);
                ipText++;

                // Returns null on the first invalid pair rather than a partially filled array.
                if (high < 0 || low < 0)
                {
                    return null;
                }

                value[ipValue] = (Byte)((high << 4) | low);
            }

            return value;

            static Int32 GetHex(Char c) => IsDecimalChar(c) ? c - '0' : IsUpperCaseHexChar(c) ? c - 'A' + 10 : IsLowerCaseHexChar(c) ? c - 'a' + 10 : -1;

            static Boolean IsDecimalChar(Char c) => (c >= '0') && (c <= '9');

            static Boolean IsUpperCaseHexChar(Char c) => (c >= 'A') && (c <= 'F');

            static Boolean IsLowerCaseHexChar(Char c) => (c >= 'a') && (c <= 'f');
        }

        /// <summary>
        /// Replaces double quotes with spaces as well as CR and LF; a CRLF pair becomes two spaces.
        /// </summary>
        public static String ReplaceNewLineWithSpaces(this String text) => !IsNullOrEmpty(text) ? text.Replace("\r", " ").Replace("\n", " ").Replace("\"", " ") : text;

        /// <summary>
        /// Counts exact char matches without culture or case folding; null or empty text gives 0.
        /// </summary>
        public static Int32 GetCharacterCount(this String text, Char characterToCount)
        {
            if (IsNullOrEmpty(text))
            {
                return 0;
            }

            var count = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == characterToCount)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// text is passed to CheckNullArgument before encoding. The hash is computed over its UTF-8
        /// bytes by the byte-array GetKnuthHash, so equal strings give equal values regardless of
        /// culture.
        /// </summary>
        public static UInt64 GetKnuthHash(this String text)
        {
            text.CheckNullArgument(nameof(text));
            return Encoding.UTF8.GetBytes(text).GetKnuthHash();
        }

        /// <summary>
        /// Returns the value so the check can be chained inline; the exception names parameterName.
        /// </summary>
        public static String CheckNullOrEmptyArgument(this String value, String parameterName)
        {
            if (String.IsNullOrEmpty(value))
            {
                throw new ArgumentException("Argument '" + parameterName + "' is null or empty.", parameterName);
            }

            return value;
        }

        /// <summary>
        /// Reverses by text elements rather than chars, so surrogate pairs and
        /// base-plus-combining-mark sequences keep their internal order.
        /// </summary>
        public static String Reverse(this String value)
        {
            var textElements = GetTextElements(value).Reverse().ToArray();
            return String.Join("", textElements);
        }

        private static IEnumerable<String> GetTextElements(this String text)
        {
            var textEnumerator = System.Globalization.StringInfo.GetTextElementEnumerator(text);
            // Comparing with true treats a null enumerator as an empty sequence.
            while (textEnumerator?.MoveNext() == true)
            {
                yield return textEnumerator.Current as String;
            }
        }

        #endregion

        /// <summary>
        /// Splits on spaces outside quote characters, and unquotes an argument only when it is
        /// wrapped in quotes as a whole: run "a b" c gives ["run","a b","c"]. With splitInTwoParts,
        /// splitting stops after the first unquoted space and parts are neither trimmed nor
        /// unquoted, so the same line gives ["run", "\"a b\" c"]. Empty pieces from repeated spaces
        /// are dropped.
        /// </summary>
        public static IEnumerable<String> SplitCommandLine(this String commandLine, Boolean splitInTwoParts, Char quote = '"')
        {
            commandLine = commandLine?.Trim();
            if (IsNullOrEmpty(commandLine))
            {
                return Enumerable.Empty<String>();
            }

            // Flags captured by the separator lambda and updated per character while the result is
            // being enumerated.
            var separatedArguments = true;
            var insideQuotes = false;

            return commandLine
                .Split(
                    c =>
                    {
                        if (!separatedArguments)
                        {
                            return false;
                        }

                        // Each quote char toggles the quoted state, so spaces between a pair are
                        // not separators.
                        if (quote == c)
                        {
                            insideQuotes = !insideQuotes;
                        }

                        var isSeparator = insideQuotes
                            ? false
                            : ' ' == c;

                        // After the first separator, separatedArguments is false and the early
                        // return makes every later character part of the second segment.
                        if (splitInTwoParts && isSeparator)
                        {
                            separatedArguments = false;
                        }

                        return isSeparator;
                    })
                .Select(argument => splitInTwoParts ? argument : argument.Trim().TrimMatchingQuotes(quote))
                .Where(argument => !IsNullOrEmpty(argument));
        }

        #region Private methods

        /// <summary>
        /// Yields the text between separators, including empty segments for leading, trailing or
        /// repeated separators, and always a final segment: "a  b" gives ["a","","b"].
        /// </summary>
        static IEnumerable<String> Split(this String text, Func<Char, Boolean> isSeparator)
        {
            var segment = String.Empty;
            var characters = text.ToCharArray();
            for (var index = 0; index < characters.Length; index++)
            {
                if (isSeparator(characters[index]))
                {
                    yield return segment;
                    segment = String.Empty;
                }
                else
                {
                    segment += characters[index];
                }
            }

            yield return segment;
        }

        #endregion

        /// <summary>
        /// Strips one pair only when the length is at least 2 and both ends are the quote char:
        /// "\"x\"" gives "x" and "\"\"" gives "". A lone "\"" or null is returned unchanged.
        /// </summary>
        public static String TrimMatchingQuotes(this String input, Char quote)
        {
            return (input == null ? false : input.Length >= 2 && input[0] == quote && input[^1] == quote)
                ? input.Substring(1, input.Length - 2)
                : input;
        }

        public static Boolean ParseQueryKeyValuePairs(this String query, out IDictionary<String, String> keyValuePairs)
        {
            // The query must start with '?'; otherwise a warning is logged and the method returns
            // false with a null dictionary.
            if (IsNullOrEmpty(query) || (query[0] != '?'))
            {
                Tracer.Warning("StringExtensions.ParseQueryKeyValuePairs: Invalid query '" + query + "'.");
                keyValuePairs = null;
                return false;
            }

            var input = query.Substring(1);
            // Tokens are separated by '&' or '='. Within a token, the first comma-separated part
            // is the key and the rest, rejoined with commas, is the value; a token without a comma
            // gets "". Parts are unescaped after the comma split. Repeated keys have their values
            // joined with commas. "?x,1&y,2,3&x,4" gives {x:"1,4", y:"2,3"}.
            keyValuePairs = input.Split(new[] { '&', '=' }, StringSplitOptions.RemoveEmptyEntries).Select(pair => pair.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).Where(parts => parts.Length > 0).Select(parts => parts.Select(part => Uri.UnescapeDataString(part)).ToArray()).GroupBy(parts => parts[0], parts => parts.Length > 2 ? String.Join(",", parts, 1, parts.Length - 1) : parts.Length > 1 ? parts[1] : "").ToDictionary(group => group.Key, group => String.Join(",", group));

            return true;
        }

        /// <summary>
        /// Accepts text with any prefix, such as a full URL: everything up to the first '?' is
        /// dropped, along with further leading '?'. The result is never null; failures log a
        /// warning and return an empty dictionary. Tokens are parsed as in the out overload.
        /// </summary>
        public static IDictionary<String, String> ParseQueryKeyValuePairs(this String query)
        {
            if (IsNullOrEmpty(query))
            {
                Tracer.Warning("StringExtensions.ParseQueryKeyValuePairs: Empty query string.");
                return new Dictionary<String, String>();
            }

            var questionMarkIndex = query.IndexOf("?", StringComparisonExactly);
            switch (questionMarkIndex)
            {
                case -1:
                    Tracer.Warning("StringExtensions.ParseQueryKeyValuePairs: Query string '" + query + "' doesn't start with question mark.");
                    return new Dictionary<String, String>();
                default:
                    return query.Substring(questionMarkIndex + 1).TrimStart('?').Split(new[] { '&', '=' }, StringSplitOptions.RemoveEmptyEntries).Select(pair => pair.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).Where(parts => parts.Length > 0).Select(parts => parts.Select(part => Uri.UnescapeDataString(part)).ToArray()).GroupBy(parts => parts[0], parts => parts.Length > 2 ? String.Join(",", parts, 1, parts.Length - 1) : parts.Length > 1 ? parts[1] : "").ToDictionary(group => group.Key, group => String.Join(",", group));
            }
        }

        /// <summary>
        /// Returns null when the match fails or the pattern does not have exactly one capture
        /// group.
        /// </summary>
        public static String SingleMatch(this String input, String pattern, RegexOptions options = RegexOptions.None)
        {
            return TrySingleMatch(input, pattern, options, out var value) ? value : null;
        }

        public static Boolean TrySingleMatch(this String input, String pattern, out String value)
        {
            return TrySingleMatch(input, pattern, RegexOptions.None, out value);
        }

        /// <summary>
        /// Succeeds only when the pattern defines exactly one capture group (Groups.Count includes
        /// group 0) and matches. "id=42" with "id=(\d+)" gives "42", while a pattern with zero or
        /// two groups returns false. An invalid pattern or null input is caught and logged as a
        /// warning.
        /// </summary>
        public static Boolean TrySingleMatch(this String input, String pattern, RegexOptions options, out String value)
        {
            try
            {
                var match = Regex.Match(input, pattern, options);
                if (match.Success && match.Groups.Count == 2)
                {
                    value = match.Groups[1].Value;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Couldn't process regular expression with pattern '{0}' and options '{1}' for input string '{2}'.", pattern, options, input);
            }

            value = null;
            return false;
        }

        public static String RemoveUtfPreamble(this String text)
        {
            switch (text)
            {
                // Removes a single leading U+FEFF byte-order mark, such as remains when bytes with
                // a BOM are decoded without stripping it.
                case not null when text.Length > 0 && ((Char)0xfeff) == text[0]: return text.Substring(1);
                default: return text;
            }
        }
    }
}
