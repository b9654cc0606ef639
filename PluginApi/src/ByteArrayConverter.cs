/*
 * Write-only converter that emits byte arrays as one Base64 string. Because CanRead is false,
 * reading falls back to the serializer's default handling, so ReadJson is never reached.
 */
namespace Zalbevan
{
    using System;
    using global::Newtonsoft.Json;

    public class ByteArrayConverter : JsonConverter
    {
        public override Boolean CanRead => false;

        public override Boolean CanConvert(Type objectType)
            => typeof(Byte[]).IsAssignableFrom(objectType);

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
            => throw new NotSupportedException();

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, Convert.ToBase64String((Byte[])value));
        }
    }
}
