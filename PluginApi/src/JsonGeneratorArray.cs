/*
 * Handle returned by JsonGenerator.AddArray. Disposing it closes the array on the shared writer.
 */
namespace Zalbevan
{
    using global::Newtonsoft.Json;

    public sealed class JsonGeneratorArray : JsonGeneratorBase
    {
        public JsonGeneratorArray(JsonWriter jsonWriter)
            : base(jsonWriter)
        {
        }

        protected override void OnDispose(JsonWriter jsonWriter)
        {
            jsonWriter.WriteEndArray();
        }
    }
}
