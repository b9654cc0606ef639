/*
 * Packs up to four strings into one text, with three underscores between parts, and parses such a
 * text back into its parts. Before joining, every separator inside a part is replaced by
 * SeparatorReplacement. Parsing splits on the separator and turns the replacement back into the
 * separator. Example: Combine("a", "b") gives "a___b", and new CombinedString("a___b") gives
 * String1 "a", String2 "b" and PartsCount 2.
 */
using System;
using System.Linq;

namespace Zalbevan
{
    /// <summary>
    /// Combine several strings to one string, so that it can be sent somewhere and parsed back to the individual strings.
    /// Strings must not contain 3 consecutive underscores. 
    /// </summary>
    public class CombinedString
    {
        /// <summary>
        /// Used to seperate the multiple strings in a combined string.
        /// </summary>
        public const String Separator = "___";

        /// <summary>
        ///Used as replacement whenever a string contains the separator string.
        /// </summary>
        public const String SeparatorReplacement = "#¤%&+?";

        /// <summary>
        /// Each holds the unescaped part at that position, or null when that part is missing or
        /// empty; parts after the fourth are not kept.
        /// </summary>
        private readonly String _string1;
        private readonly String _string2;
        private readonly String _string3;
        private readonly String _string4;
        private readonly Int32 _partsCount;

        public String String1 => this._string1;
        public String String2 => this._string2;
        public String String3 => this._string3;
        public String String4 => this._string4;
        public Int32 PartsCount => this._partsCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="CombinedString" /> class.
        /// Empty parts will be removed.
        /// </summary>
        public CombinedString(String actionString)
            : this(actionString, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CombinedString" /> class.
        /// </summary>
        public CombinedString(String actionString, Boolean allowEmptyParts)
        {
            if (String.IsNullOrEmpty(actionString))
            {
                // Null or empty input leaves all four strings null and PartsCount 0.
                return;
            }
            var parts = actionString.Split(new[] { CombinedString.Separator }, StringSplitOptions.None);
            this._string1 = Unescape(parts, 0);
            this._string2 = Unescape(parts, 1);
            this._string3 = Unescape(parts, 2);
            this._string4 = Unescape(parts, 3);
            if (allowEmptyParts)
            {
                // Counts every split part, including empty ones and those after the fourth, so it
                // can exceed 4.
                this._partsCount = parts.Length;
                return;
            }
            // The position of the last non-empty part among the first four, not the number of
            // non-empty parts. Example: "a______c" splits into "a", "" and "c", so String2 is null
            // and PartsCount is 3.
            this._partsCount = (this.String4 != null) ? 4 : (this.String3 != null) ? 3 : (this.String2 != null) ? 2 : (this.String1 != null) ? 1 : 0;
        }

        /// <summary>
        /// Returns string1 if string2 is empty. Otherwise combines both strings and returns it.
        /// </summary>
        public static String GetString(String string1, String string2)
        {
            // Empty strings at the end are dropped, so no trailing separator is produced; a lone
            // string is only escaped.
            if (String.IsNullOrEmpty(string2))
            {
                return Escape(string1);
            }
            return CombinedString.Combine(string1, string2);
        }

        /// <summary>
        /// Returns string1 & 2 if string3 is empty. Otherwise combines all three strings to one combined string and returns it.
        /// </summary>
        public static String GetString(String string1, String string2, String string3)
        {
            if (String.IsNullOrEmpty(string3))
            {
                return GetString(string1, string2);
            }
            // Empty strings before the last non-empty one are kept. Example: GetString("a", "",
            // "c") gives "a______c".
            return CombinedString.Combine(string1, string2, string3);
        }

        /// <summary>
        /// Returns string1 & 2 & 3 if string4 is empty. Otherwise combines all four strings to one combined string and returns it.
        /// </summary>
        public static String GetString(String string1, String string2, String string3, String string4)
        {
            if (String.IsNullOrEmpty(string4))
            {
                return GetString(string1, string2, string3);
            }
            return CombinedString.Combine(string1, string2, string3, string4);
        }

        /// <summary>
        /// Takes a number of strings and merges them.
        /// </summary>
        public static String Combine(params String[] substrings) => String.Join(CombinedString.Separator, substrings.Select(CombinedString.Escape));

        /// <summary>
        /// Escapes separator.
        /// </summary>
        private static String Escape(String value) => value?.Replace(CombinedString.Separator, CombinedString.SeparatorReplacement);

        /// <summary>
        /// Unescapes separator.
        /// </summary>
        private static String Unescape(String value) => value?.Replace(CombinedString.SeparatorReplacement, CombinedString.Separator);

        /// <summary>
        /// Unescapes separator when part[i] is existing.
        /// </summary>
        private static String Unescape(String[] parts, Int32 index)
        {
            if (parts == null || parts.Length <= index)
            {
                return null;
            }
            // Any SeparatorReplacement text in the part becomes the separator, including text that
            // was already in the string before combining.
            var part = CombinedString.Unescape(parts[index]);
            // Empty parts become null, which the PartsCount rule in the constructor relies on.
            return (String.IsNullOrEmpty(part)) ? null : part;
        }
    }
}
