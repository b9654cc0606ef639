/*
 * Handle returned by JsonGenerator.AddObject. Disposing it closes the object on the shared writer.
 */
namespace Zalbevan
{
    using global::Newtonsoft.Json;

    public sealed class JsonGeneratorObject : JsonGeneratorBase
    {
        public JsonGeneratorObject(JsonWriter jsonWriter)
            : base(jsonWriter)
        {
        }

        protected override void OnDispose(JsonWriter jsonWriter)
        {
            jsonWriter.WriteEndObject();
        }
    }
}
