namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using global::Newtonsoft.Json;

    public partial class FlagsEnumToStringListConverter<T> : JsonConverter where T : struct, Enum
    {
        /// <summary>
        /// Accepts any enum type, but WriteJson acts only on values of T.
        /// </summary>
        public override Boolean CanConvert(Type objectType)
            => typeof(Enum).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            if (value is T enumValue)
            {
                var result = new List<String>();
                var enumValues = EnumExtensions.GetEnumValues<T>();
                for (var i = 0; i < enumValues.Length; i++)
                {
                    var enumValue1 = enumValues[i];
                    // The zero member is skipped because HasFlag with zero is always true. A
                    // composite member whose bits are all set is listed alongside its parts.
                    if (enumValue.HasFlag(enumValue1) && Convert.ToInt64(enumValue1) != 0)
                    {
                        result.Add(enumValue1.ToString());
                    }
                }

                serializer.Serialize(writer, result);
            }
        }
    }
}
