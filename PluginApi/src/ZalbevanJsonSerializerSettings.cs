/*
 * Default write settings: the assembly-filtering resolver plus the Base64 byte-array and 64-bit
 * IntPtr converters, added after the base enum converter. One lazily built instance is shared
 * through Instance.
 */
namespace Zalbevan
{
    using System;
    using global::Newtonsoft.Json;

    public class ZalbevanJsonSerializerSettings : ZalbevanJsonSettings
    {
        public static JsonSerializerSettings Instance => InstanceValue.Value;

        private static readonly Lazy<ZalbevanJsonSerializerSettings> InstanceValue = new Lazy<ZalbevanJsonSerializerSettings>();

        public ZalbevanJsonSerializerSettings()
        {
            this.ContractResolver = new ZalbevanJsonContractResolver();
            this.Converters.Add(new ByteArrayConverter());
            this.Converters.Add(new IntPtrConverter());
        }
    }
}
