/*
 * Relaxed settings that use the probing camel-case resolver and no type names. One lazily built
 * instance is shared through Instance.
 */
namespace Zalbevan
{
    using System;
    using global::Newtonsoft.Json;

    public class AnyObjectJsonSerializerSettings : ZalbevanJsonSettings
    {
        public static JsonSerializerSettings Instance => InstanceValue.Value;

        private static readonly Lazy<AnyObjectJsonSerializerSettings> InstanceValue = new Lazy<AnyObjectJsonSerializerSettings>();

        public AnyObjectJsonSerializerSettings()
        {
            this.ContractResolver = new AnyObjectJsonContractResolver();
            this.TypeNameHandling = TypeNameHandling.None;
        }
    }
}
