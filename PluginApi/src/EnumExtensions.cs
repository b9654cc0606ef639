/*
 * Parses enum values from text, either as single names or as comma-separated lists. Also lists
 * enum members and reads a DisplayNameAttribute from the member a value names. Parsing goes
 * through TryGetEnumValue, and display-name lookup goes through GetCustomAttribute.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Reflection;

    public static class EnumExtensions
    {
        public static T[] GetEnumValues<T>()
            where T : struct
        {
            // Only types whose direct base is Enum get through; any other struct throws
            // InvalidCastException.
            if (!typeof(Enum).Equals(typeof(T).BaseType))
            {
                throw new InvalidCastException();
            }

            return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
        }

        public static T GetEnumValue<T>(this String enumValueName, T defaultValue = default)
            where T : struct, IConvertible => TryGetEnumValue<T>(enumValueName, out var enumValue) ? enumValue : defaultValue;

        public static Boolean TryGetEnumValue<T>(this String enumValueName, out T value)
            where T : struct, IConvertible
        {
            enumValueName = enumValueName?.Trim();
            // Matching ignores case and surrounding whitespace. Enum.TryParse also accepts numeric
            // text, and null text returns false.
            return Enum.TryParse<T>(enumValueName, true, out value);
        }

        public static T[] GetEnumValuesAsArray<T>(this String enumValueNames)
            where T : struct, IConvertible => enumValueNames.SplitCsv(',').Select(a => a.GetEnumValue<T>()).ToArray();

        public static Int32 GetEnumValuesAsBitmap<T>(this String enumValueNames)
            where T : struct, IConvertible => GetEnumValuesAsArray<T>(enumValueNames).Cast<Int32>().Sum(a => a);

        public static TAttributeType GetCustomAttribute<TAttributeType>(this Enum enumValue)
            where TAttributeType : Attribute
        {
            if (enumValue == null)
            {
                return default;
            }

            var type = enumValue.GetType();
            if (type == null)
            {
                return default;
            }

            // ToString gives the member name only for a single defined value. Combined flags or
            // undefined numbers match no member, so the empty result falls through to default.
            var memberInfo = type.GetMember(enumValue.ToString());
            if (memberInfo == null)
            {
                return default;
            }

            var member = memberInfo.FirstOrDefault();
            if (member == null)
            {
                return default;
            }

            return member.GetCustomAttribute<TAttributeType>();
        }

        /// <summary>
        /// True only when the attribute exists and its Name is not null.
        /// </summary>
        public static Boolean TryGetDisplayName(this Enum enumValue, out String displayName) => (displayName = GetDisplayName(enumValue, null)) != null;

        public static String GetDisplayName(this Enum enumValue) => GetDisplayName(enumValue, enumValue?.ToString());

        public static String GetDisplayName(this Enum enumValue, String defaultValue) => GetCustomAttribute<DisplayNameAttribute>(enumValue)?.Name ?? defaultValue;

        public static Int32 GetMaxEnumValue(this Type type)
        {
            // Starting at -1 means an enum with no members, or with only negative values, returns
            // -1.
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
                // Any exception, such as a non-enum type argument or a null value, is turned into
                // false.
                return Enum.IsDefined(typeof(TEnum), enumValue);
            }
            catch
            {
                return false;
            }
        }
    }
}
