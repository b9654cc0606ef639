/*
 * Streams indented JSON that the caller builds step by step. The constructor can open a root array
 * or object, and Dispose closes it, flushes, and closes the output. AddObject and AddArray return
 * handles that share the same writer and write the matching end token when disposed, so their
 * using blocks must nest in the same order as the JSON. Overloads that take a property name are
 * meant for use inside an open object; the unnamed ones are for array elements or the root.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using global::Newtonsoft.Json;

    public sealed class JsonGenerator : IDisposable
    {
        /// <summary>
        /// Owned by this instance: Dispose disposes it even when the caller passed it in.
        /// </summary>
        private readonly StreamWriter _streamWriter = null;
        private readonly JsonTextWriter _jsonTextWriter = null;
        /// <summary>
        /// With None, no root token is written, and the caller must write a single root value
        /// itself.
        /// </summary>
        private readonly JsonGeneratorRootType _jsonGeneratorRootType = JsonGeneratorRootType.None;

        public JsonGenerator(StreamWriter streamWriter, JsonGeneratorRootType jsonGeneratorRootType = JsonGeneratorRootType.None)
        {
            this._streamWriter = streamWriter;
            this._jsonTextWriter = new JsonTextWriter(this._streamWriter) { Formatting = Formatting.Indented };
            this._jsonGeneratorRootType = jsonGeneratorRootType;
            // The root token is written at once so that every later Add call lands inside it.
            switch (this._jsonGeneratorRootType)
            {
                case JsonGeneratorRootType.Array:
                    this._jsonTextWriter.WriteStartArray();
                    break;

                case JsonGeneratorRootType.Object:
                    this._jsonTextWriter.WriteStartObject();
                    break;
            }
        }

        /// <summary>
        /// The StreamWriter created here wraps the caller's stream and is disposed with the
        /// generator, which by default closes that stream too.
        /// </summary>
        public JsonGenerator(Stream stream, JsonGeneratorRootType jsonGeneratorRootType = JsonGeneratorRootType.None)
            : this(new StreamWriter(stream), jsonGeneratorRootType)
        {
        }

        /// <summary>
        /// Creates or overwrites the file at filePath; the writer's ownership passes to this
        /// instance.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "1#")]
        public JsonGenerator(String filePath, JsonGeneratorRootType jsonGeneratorRootType = JsonGeneratorRootType.None)
            : this(new StreamWriter(filePath), jsonGeneratorRootType)
        {
        }
        #region IDisposable Members

        public void Dispose()
        {
            if (this._jsonTextWriter != null)
            {
                // The root end token must be written before Flush, or the output would be left
                // unterminated.
                switch (this._jsonGeneratorRootType)
                {
                    case JsonGeneratorRootType.Array:
                        this._jsonTextWriter.WriteEndArray();
                        break;

                    case JsonGeneratorRootType.Object:
                        this._jsonTextWriter.WriteEndObject();
                        break;
                }

                this._jsonTextWriter.Flush();
                this._jsonTextWriter.Close();
            }

            this._streamWriter?.Dispose();
        }

        #endregion

        /// <summary>
        /// Valid as an array element, or right after a property name has been written.
        /// </summary>
        public void AddValue(String value)
        {
            this._jsonTextWriter.WriteValue(value);
        }

        public void AddValue(Boolean value)
        {
            this._jsonTextWriter.WriteValue(value);
        }

        /// <summary>
        /// Writes the name and value as a pair, so it is valid only while an object is open.
        /// </summary>
        public void AddProperty(String propertyName, String propertyValue)
        {
            this._jsonTextWriter.WritePropertyName(propertyName);
            this._jsonTextWriter.WriteValue(propertyValue);
        }

        public void AddProperty(String propertyName, Boolean propertyValue)
        {
            this._jsonTextWriter.WritePropertyName(propertyName);
            this._jsonTextWriter.WriteValue(propertyValue);
        }

        /// <summary>
        /// Every Add call after this writes inside the new object until the returned handle is
        /// disposed.
        /// </summary>
        public JsonGeneratorObject AddObject()
        {
            this._jsonTextWriter.WriteStartObject();
            return new JsonGeneratorObject(this._jsonTextWriter);
        }

        /// <summary>
        /// The name is written first, so the new object becomes that property's value.
        /// </summary>
        public JsonGeneratorObject AddObject(String propertyName)
        {
            this._jsonTextWriter.WritePropertyName(propertyName);
            return this.AddObject();
        }

        /// <summary>
        /// Writes {} in one step and returns no handle, so there is nothing to dispose.
        /// </summary>
        public void AddEmptyObject()
        {
            this._jsonTextWriter.WriteStartObject();
            this._jsonTextWriter.WriteEndObject();
        }

        public void AddEmptyObject(String propertyName)
        {
            this._jsonTextWriter.WritePropertyName(propertyName);
            this.AddEmptyObject();
        }

        /// <summary>
        /// Every Add call after this writes inside the new array until the returned handle is
        /// disposed.
        /// </summary>
        public JsonGeneratorArray AddArray()
        {
            this._jsonTextWriter.WriteStartArray();
            return new JsonGeneratorArray(this._jsonTextWriter);
        }

        public JsonGeneratorArray AddArray(String propertyName)
        {
            this._jsonTextWriter.WritePropertyName(propertyName);
            return this.AddArray();
        }

        public void AddEmptyArray()
        {
            this._jsonTextWriter.WriteStartArray();
            this._jsonTextWriter.WriteEndArray();
        }

        public void AddEmptyArray(String propertyName)
        {
            this._jsonTextWriter.WritePropertyName(propertyName);
            this.AddEmptyArray();
        }
    }
}
