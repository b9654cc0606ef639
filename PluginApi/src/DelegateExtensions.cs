/*
 * Formats a delegate's target method as the type's full name, the method name and the module scope
 * name. A null delegate gives the text ". in " instead of throwing.
 */
namespace Zalbevan
{
    using System;

    public static class DelegateExtensions
    {
        public static String GetDisplayName(this Action action) => $"{action?.Method?.DeclaringType?.FullName}.{action?.Method?.Name} in {action?.Method?.DeclaringType?.Assembly?.ManifestModule?.ScopeName}";

        public static String GetDisplayName<T>(this Func<T> func) => $"{func?.Method?.DeclaringType?.FullName}.{func?.Method?.Name} in {func?.Method?.DeclaringType?.Assembly?.ManifestModule?.ScopeName}";
    }
}
