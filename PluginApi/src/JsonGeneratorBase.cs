/*
 * Base for the nested handles. It holds the writer shared with JsonGenerator and lets each
 * subclass write its own end token on Dispose.
 */
namespace Zalbevan
{
    using System;
    using global::Newtonsoft.Json;

    public abstract class JsonGeneratorBase : IDisposable
    {
        private readonly JsonWriter _jsonWriter;

        public JsonGeneratorBase(JsonWriter jsonWriter)
        {
            this._jsonWriter = jsonWriter;
        }

        #region IDisposable Members

        public void Dispose() => this.OnDispose(this._jsonWriter);

        #endregion

        protected abstract void OnDispose(JsonWriter jsonWriter);
    }
}
