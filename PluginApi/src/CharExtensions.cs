/*
 * Converts the case of characters with StringExtensions.CultureInfo and builds case-insensitive
 * comparison on those conversions.
 */
namespace Zalbevan
{
    using System;
    using System.Globalization;

    public static class CharExtensions
    {
        public static Char ToUpper(this Char c) => Char.ToUpper(c, StringExtensions.CultureInfo);

        public static Char ToLower(this Char c) => Char.ToLower(c, StringExtensions.CultureInfo);

        public static Boolean EqualsNoCase(this Char @this, Char that) => @this == ToLower(that) || @this == ToUpper(that);

        /// <summary>
        /// True only for the null character '\0'.
        /// </summary>
        public static Boolean IsEmpty(this Char c) => c == Char.MinValue;
    }
}
