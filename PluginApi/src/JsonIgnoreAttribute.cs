/*
 * Marker attribute: AnyObjectJsonContractResolver skips properties that carry it when writing.
 */
namespace Zalbevan
{
    using System;

    public class JsonIgnoreAttribute : Attribute
    {
        public JsonIgnoreAttribute() { }
    }
}
