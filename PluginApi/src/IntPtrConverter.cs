/*
 * Stores an IntPtr as a 64-bit JSON integer and rebuilds the IntPtr from that number.
 */
namespace Zalbevan
{
    using System;
    using global::Newtonsoft.Json;

    public class IntPtrConverter : JsonConverter
    {
        public override Boolean CanConvert(Type objectType)
            => typeof(IntPtr).IsAssignableFrom(objectType);

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // Integer tokens arrive as a boxed Int64. A null or string token makes this unboxing
            // cast throw.
            var i64Value = (Int64)reader.Value;
            return new IntPtr(i64Value);
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            var ptr = (IntPtr)value;
            serializer.Serialize(writer, ptr.ToInt64());
        }
    }
}
