/*
 * Enum helpers: listing values, parsing names (singly or from a comma-separated list into an array
 * or summed bitmap), reading an attribute on a member, and display-name lookup.
 */
namespace Zalbevan
{
    using global::System;
    using global::System.Linq;
    using global::System.Reflection;
    
    public static class EnumExtensions
    {
        public static T[] GetEnumValues<T>() where T : struct
        {
            // Rejects any T whose direct base type is not Enum, so non-enum structs throw
            // InvalidCastException.
            if (typeof(Enum) != typeof(T).BaseType)
            {
                throw new InvalidCastException();
            }
            
            return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
        }
        
        public static T GetEnumValue<T>(this String enumValueName, T defaultValue = default) where T : struct, IConvertible
        {
            return enumValueName.TryGetEnumValue<T>(out var value) ? value : defaultValue;
        }
        
        /// <summary>
        /// Trims and parses ignoring case; a null name gives false with value left at default.
        /// </summary>
        public static Boolean TryGetEnumValue<T>(this String enumValueName, out T value) where T : struct, IConvertible
        {
            enumValueName = enumValueName?.Trim();
            return Enum.TryParse(enumValueName, ignoreCase: true, out value);
        }
        
        public static T[] GetEnumValuesAsArray<T>(this String enumValueNames) where T : struct, IConvertible
        {
            // Each piece that fails to parse becomes default(T), so the array has one entry per
            // piece.
            return enumValueNames.SplitCsv(new[] { ',' }).Select(a => GetEnumValue(a, default(T))).ToArray();
        }
        
        public static Int32 GetEnumValuesAsBitmap<T>(this String enumValueNames) where T : struct, IConvertible
        {
            // Cast<Int32> needs an Int32 underlying type; values are added, so "A,A" with A=2
            // gives 4.
            return enumValueNames.GetEnumValuesAsArray<T>().Cast<Int32>().Sum(a => a);
        }
        
        public static TAttributeType GetCustomAttribute<TAttributeType>(this Enum enumValue) where TAttributeType : Attribute
        {
            if (enumValue is null)
            {
                return null;
            }
            
            var type = enumValue.GetType();
            if (type is null)
            {
                return null;
            }
            
            // The member is found by ToString name; a combined flags value prints as "A, B",
            // matches no member and yields null.
            var memberInfo = type.GetMember(enumValue.ToString());
            return memberInfo?.FirstOrDefault()?.GetCustomAttribute<TAttributeType>();
        }
        
        public static Boolean TryGetDisplayName(this Enum enumValue, out String displayName)
        {
            // Null default, so false means no DisplayNameAttribute was found.
            displayName = enumValue.GetDisplayName(null);
            return displayName != null;
        }
        
        public static String GetDisplayName(this Enum enumValue)
        {
            return enumValue.GetDisplayName(enumValue?.ToString());
        }
        
        public static String GetDisplayName(this Enum enumValue, String defaultValue)
        {
            return enumValue.GetCustomAttribute<DisplayNameAttribute>()?.Name ?? defaultValue;
        }
        
        public static Int32 GetMaxEnumValue(this Type type)
        {
            // Starting at -1 means an enum with no values returns -1; each value is unboxed to
            // Int32.
            var maxValue = -1;
            foreach (var value in Enum.GetValues(type))
            {
                maxValue = Math.Max(maxValue, (Int32)value);
            }
            
            return maxValue;
        }
        
        public static Boolean IsDefined<TEnum>(this TEnum enumValue)
        {
            try
            {
                return Enum.IsDefined(typeof(TEnum), enumValue);
            }
            catch
            {
                // Any exception, such as TEnum not being an enum type, is reported as not defined.
                return false;
            }
        }
    }
}
