/*
 * Writes a BitmapColor as its bare ARGB number and reads it back from either that number or an
 * object form.
 */
namespace Zalbevan
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;

    public class BitmapColorConverter : JsonConverter
    {
        public override Boolean CanConvert(Type objectType)
            => typeof(BitmapColor).IsAssignableFrom(objectType);

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            try
            {
                var jObject = JToken.ReadFrom(reader);
                try
                {
                    // Tries the numeric form first, which is what WriteJson emits.
                    return new BitmapColor(jObject.ToObject<UInt32>(serializer));
                }
                catch
                {
                    // The fallback uses a new default serializer, which does not carry the
                    // caller's converters list.
                    return jObject.ToObject<BitmapColor>(new JsonSerializer());
                }
            }
            catch (Exception ex)
            {
                // Any failure, including malformed JSON, returns BitmapColor.Invalid instead of
                // throwing.
                Tracer.Error(ex, $"Failed to parse {nameof(BitmapColor)}");
                return BitmapColor.Invalid;
            }
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            var bitmapColor = (BitmapColor)value;
            serializer.Serialize(writer, bitmapColor.ARGB);
        }
    }
}
