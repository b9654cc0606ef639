/*
 * Static entry points over Newtonsoft with two rule sets. The default methods write with the
 * assembly-filtering serializer settings and read with plain camel-case settings. The AnyObject
 * methods use the relaxed settings for both directions. Every route funnels into the private
 * helpers at the bottom. The plain Serialize and Deserialize methods throw on failure. The Try and
 * file methods log the failure and return false, with null or default as the output.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Text;
    using global::Newtonsoft.Json;

    public static class JsonHelpers
    {
        // JsonHelpers by default uses ZalbevanJsonSerializerSettings and ZalbevanJsonDeserializerSettings in all methods that do not take JsonSerializerSettings as input:

        #region Base implementation with default serialization rules

        public static String SerializeObject(Object value)
            => SerializeObject(value, ZalbevanJsonSerializerSettings.Instance);

        /// <summary>
        /// On failure, jsonString is null and the exception is logged as a warning.
        /// </summary>
        public static Boolean TrySerializeObject(Object value, out String jsonString)
            => TrySerializeObject(value, ZalbevanJsonSerializerSettings.Instance, out jsonString);

        /// <summary>
        /// Returns false both when serialization throws and when IoHelpers.WriteTextFile reports
        /// failure.
        /// </summary>
        public static Boolean SerializeObjectToFile(Object value, String filePath)
            => SerializeObjectToFile(value, filePath, ZalbevanJsonSerializerSettings.Instance);

        /// <summary>
        /// Unlike TryDeserializeObject, this throws on malformed JSON.
        /// </summary>
        public static T DeserializeObject<T>(String value)
            => JsonConvert.DeserializeObject<T>(value, ZalbevanJsonDeserializerSettings.Instance);

        public static Boolean TryDeserializeObject<T>(String jsonString, out T value)
            => TryDeserializeObject(jsonString, ZalbevanJsonDeserializerSettings.Instance, out value);

        /// <summary>
        /// A missing file, a failed read and bad JSON all yield default(T), which cannot be told
        /// apart from a file that holds JSON null.
        /// </summary>
        public static T DeserializeObjectFromFile<T>(string filePath)
            => TryDeserializeObjectFromFile<T>(filePath, out var value) ? value : default;

        public static Boolean TryDeserializeObjectFromFile<T>(String filePath, out T value)
            => TryDeserializeObjectFromFile(filePath, ZalbevanJsonDeserializerSettings.Instance, out value);

        #endregion

        #region Implementation with more relaxed serialization rules

        /// <summary>
        /// Properties whose getters throw are skipped instead of failing the whole call.
        /// </summary>
        public static String SerializeAnyObject(Object value)
            => SerializeObject(value, AnyObjectJsonSerializerSettings.Instance);

        public static Boolean TrySerializeAnyObject(Object value, out String jsonString)
            => TrySerializeObject(value, AnyObjectJsonSerializerSettings.Instance, out jsonString);

        public static Boolean SerializeAnyObjectToFile(Object value, String filePath)
            => SerializeObjectToFile(value, filePath, AnyObjectJsonSerializerSettings.Instance);

        /// <summary>
        /// Reads with the same relaxed settings that the AnyObject write methods use.
        /// </summary>
        public static T DeserializeAnyObject<T>(String jsonString)
            => JsonConvert.DeserializeObject<T>(jsonString, AnyObjectJsonSerializerSettings.Instance);

        public static Boolean TryDeserializeAnyObject<T>(String jsonString, out T value)
            => TryDeserializeObject(jsonString, AnyObjectJsonSerializerSettings.Instance, out value);

        public static T DeserializeAnyObjectFromFile<T>(string filePath)
            => TryDeserializeAnyObjectFromFile<T>(filePath, out var value) ? value : default;

        public static Boolean TryDeserializeAnyObjectFromFile<T>(String filePath, out T value)
            => TryDeserializeObjectFromFile(filePath, AnyObjectJsonSerializerSettings.Instance, out value);

        #endregion

        #region Private methods

        /// <summary>
        /// Because Formatting is None, IndentChar and Indentation have no effect and the output is
        /// a single line.
        /// </summary>
        private static String SerializeObject(Object obj, JsonSerializerSettings jsonSerializerSettings)
        {
            using var stringWriter = new StringWriter(new StringBuilder(256));
            using var jsonWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.None, IndentChar = ' ', Indentation = 2 };
            // CreateDefault starts from any global JsonConvert.DefaultSettings and then applies
            // the given settings over them.
            JsonSerializer.CreateDefault(jsonSerializerSettings).Serialize(jsonWriter, obj);
            return stringWriter.ToString();
        }

        private static Boolean TrySerializeObject(Object obj, JsonSerializerSettings jsonSerializerSettings, out String jsonString)
        {
            try
            {
                jsonString = SerializeObject(obj, jsonSerializerSettings);
                return true;
            }
            catch (Exception exception)
            {
                // The log names the settings class, for example ZalbevanJsonSerializerSettings, to
                // show which rule set failed.
                Tracer.Warning(exception, $"Failed to serialize to JSON with settings {jsonSerializerSettings?.GetType().Name}");
                jsonString = null;
                return false;
            }
        }

        private static Boolean SerializeObjectToFile(Object obj, String filePath, JsonSerializerSettings jsonSerializerSettings)
        {
            try
            {
                var jsonString = SerializeObject(obj, jsonSerializerSettings);
                return IoHelpers.WriteTextFile(filePath, jsonString);
            }
            catch (Exception exception)
            {
                Tracer.Warning(exception, $"Failed to serialize to JSON and write to file '{filePath}' with settings {jsonSerializerSettings?.GetType().Name}");
                return false;
            }
        }

        private static Boolean TryDeserializeObject<T>(String jsonString, JsonSerializerSettings jsonSerializerSettings, out T value)
        {
            try
            {
                // A null jsonString makes this call throw, so it ends in the catch and returns
                // false.
                value = JsonConvert.DeserializeObject<T>(jsonString, jsonSerializerSettings);
                return true;
            }
            catch (Exception exception)
            {
                // Read failures are logged as errors, while write failures are logged as warnings.
                Tracer.Error(exception, $"Failed to deserialize JSON string with settings {jsonSerializerSettings?.GetType().Name}");
                value = default(T);
                return false;
            }
        }

        private static Boolean TryDeserializeObjectFromFile<T>(String filePath, JsonSerializerSettings jsonSerializerSettings, out T value)
        {
            // A missing file or a failed read returns false here without logging.
            if (IoHelpers.FileExists(filePath) && IoHelpers.TryReadTextFile(filePath, out var jsonString))
            {
                return TryDeserializeObject(jsonString, jsonSerializerSettings, out value);
            }

            value = default;
            return false;
        }

        #endregion
    }
}
