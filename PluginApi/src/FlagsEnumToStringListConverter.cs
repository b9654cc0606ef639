/*
 * Converts a flags enum to a JSON array of member names and back. When writing, every declared
 * nonzero member whose bits are all set is listed, so combined members appear as well. When
 * reading, names are trimmed and matched case-insensitively, unknown names are dropped, and the
 * bits are ORed together.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using global::Newtonsoft.Json;

    public partial class FlagsEnumToStringListConverter<T> : JsonConverter where T : struct, Enum
    {
        /// <summary>
        /// Accepts only T, the type WriteJson acts on.
        /// </summary>
        public override Boolean CanConvert(Type objectType)
            => objectType == typeof(T);

        /// <summary>
        /// The reverse of WriteJson: the listed member names are combined into one value of T.
        /// </summary>
        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // Bits are accumulated in an Int64. A null list, or a list with only unknown names,
            // yields the zero value of T.
            var result = 0L;
            var names = serializer.Deserialize<List<String>>(reader);
            if (names != null)
            {
                foreach (var name in names)
                {
                    // A name that fails to parse is skipped silently instead of raising an error.
                    if (Enum.TryParse<T>(name?.Trim(), true, out var enumValue))
                    {
                        result |= Convert.ToInt64(enumValue);
                    }
                }
            }

            return Enum.ToObject(typeof(T), result);
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            if (value is T enumValue)
            {
                var result = new List<String>();
                var enumValues = EnumExtensions.GetEnumValues<T>();
                for (var i = 0; i < enumValues.Length; i++)
                {
                    var flag = enumValues[i];
                    // Zero members are excluded because HasFlag(0) is true for every value, so a
                    // zero value writes an empty array. With A=1, B=2 and AB=3, the value 3 writes
                    // A, B and AB.
                    if (enumValue.HasFlag(flag) && Convert.ToInt64(flag) != 0)
                    {
                        result.Add(flag.ToString());
                    }
                }

                serializer.Serialize(writer, result);
            }
        }
    }
}
