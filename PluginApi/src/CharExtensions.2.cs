/*
 * Case helpers for single chars that use the culture in StringExtensions.CultureInfo, plus a test
 * for the NUL char.
 */
namespace Zalbevan
{
    using global::System;
    
    public static class CharExtensions
    {
        public static Char ToUpper(this Char c)
        {
            return c = Char.ToUpper(c, StringExtensions.CultureInfo);
        }
        
        public static Char ToLower(this Char c)
        {
            return c = Char.ToLower(c, StringExtensions.CultureInfo);
        }
        
        public static Boolean EqualsNoCase(this Char @this, Char that)
        {
            return @this == ToLower(that) || @this == ToUpper(that);
        }
        
        /// <summary>
        /// Treats the NUL char '\0', the default Char, as empty.
        /// </summary>
        public static Boolean IsEmpty(this Char c)
        {
            return c == '\0';
        }
    }
}
