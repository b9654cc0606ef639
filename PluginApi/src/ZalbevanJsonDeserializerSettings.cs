namespace Zalbevan
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Serialization;

    public class ZalbevanJsonDeserializerSettings : ZalbevanJsonSettings
    {
        public static JsonSerializerSettings Instance => InstanceValue.Value;

        private static readonly Lazy<ZalbevanJsonDeserializerSettings> InstanceValue = new Lazy<ZalbevanJsonDeserializerSettings>();

        /// <summary>
        /// Plain camel-case resolution: no assembly filter, and neither the Zalbevan nor the
        /// System.Text.Json ignore attribute is honoured when reading.
        /// </summary>
        public ZalbevanJsonDeserializerSettings()
        {
            this.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }
    }
}
