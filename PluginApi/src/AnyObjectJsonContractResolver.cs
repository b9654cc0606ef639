/*
 * Adds a per-instance ShouldSerialize check to each property that the camel-case resolver creates.
 * A property is skipped if it carries any of three ignore attributes, or if reading its getter
 * throws. A getter failure is logged as a warning and only that property is left out, so one
 * failing getter does not abort the whole write. Members that are not properties, such as fields,
 * are always written.
 */
namespace Zalbevan
{
    using System;
    using System.Reflection;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Serialization;

    public class AnyObjectJsonContractResolver : CamelCasePropertyNamesContractResolver
    {
        protected override JsonProperty CreateProperty (MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.ShouldSerialize = instance =>
            {
                // Fields and other non-property members return before the attribute checks, so an
                // ignore attribute on a field has no effect here.
                if (member is not PropertyInfo propertyInfo)
                {
                    return true;
                }

                if (member.GetCustomAttribute<global::Newtonsoft.Json.JsonIgnoreAttribute>() != null) // Newtonsoft
                {
                    return false;
                }

                if (member.GetCustomAttribute<System.Text.Json.Serialization.JsonIgnoreAttribute>() != null) // System.Text.Json
                {
                    return false;
                }

                // Zalbevan's own marker, with the same effect as the two checks above.
                if (member.GetCustomAttribute<JsonIgnoreAttribute>() != null) // Zalbevan
                {
                    return false;
                }

                try
                {
                    if (propertyInfo != null)
                    {
                        if (propertyInfo.CanRead)
                        {
                            // The value is discarded; this call only tests whether the getter
                            // throws for this instance.
                            propertyInfo.GetValue(instance, null);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Building the message dereferences instance and several types, so a failure
                    // there is logged on its own instead of escaping the predicate.
                    try
                    {
                        Tracer.Warning(exception,
                            "Failed to evaluate property ShouldSerialize. " +
                            $"Property: {propertyInfo.Name} " +
                            $"Property Type: {propertyInfo.PropertyType.FullName} " +
                            $"Property Name: {property.PropertyName} " +
                            $"Property Type: {property.PropertyType.FullName} " +
                            $"Object Type: {instance.GetType().FullName}");
                    }
                    catch (Exception exception2)
                    {
                        Tracer.Warning(exception2);
                    }

                    // Returning false omits just this property and lets serialization of the rest
                    // continue.
                    return false;
                }

                return true;
            };
            return property;
        }
    }
}
