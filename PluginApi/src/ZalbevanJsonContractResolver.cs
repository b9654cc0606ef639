namespace Zalbevan
{
    using System;
    using System.Linq;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Serialization;

    /// <summary>
    /// Adds a stable member order and an assembly allow-list on top of the AnyObject rules.
    /// </summary>
    public class ZalbevanJsonContractResolver : AnyObjectJsonContractResolver
    {
        protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(
            Type type,
            MemberSerialization memberSerialization)
        {
            // Members from shallower declaring types come first, e.g. a base declared with 2 types
            // in its chain sorts before a subclass with 3. OrderBy is stable, so order within one
            // type is kept.
            var result = base.CreateProperties(type, memberSerialization)?
                // We assign order to each property in the order of the base classes so that Name is serialized first and Id lastEnsuring always same order in all serializations.
                // We could just sort bu property.PropertyName, but that would effectively set Id first instead of last how it is now.
                .OrderBy(o => o.DeclaringType?.GetSelfAndBaseTypes()?.Count())
                .ToList();

            foreach (var property in result)
            {
                var assemblyName = property.DeclaringType.Assembly.GetName().Name;
                // Members declared in any other assembly stay in the contract but are marked
                // Ignored, so they are neither written nor read.
                property.Ignored = !(
                    assemblyName.EqualsNoCase(CommonStrings.PluginApiAssemblyName) ||
                    assemblyName.EqualsNoCase(CommonStrings.ZalbevanServiceAssemblyName) ||
                    assemblyName.EqualsNoCase(CommonStrings.ZalbevanSharedAssemblyName) ||
                    assemblyName.EqualsNoCase("PluginSdk") ||
                    assemblyName.EqualsNoCase("System") ||
                    assemblyName.EqualsNoCase("Microsoft"));

                // Logged each time a contract is built; Newtonsoft caches contracts per resolver
                // instance.
                if (property.Ignored)
                {
                    Tracer.Warning(
                        "Ignoring type member for Json serialization/deserialization. " +
                        $"Member: {property.DeclaringType.Name}.{property.PropertyName} " +
                        $"Type: {property.PropertyType.FullName}");
                }
            }

            return result;
        }
    }
}
