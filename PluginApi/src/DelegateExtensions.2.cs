/*
 * Builds a "DeclaringType.Method:ModuleScopeName" label for a delegate's target method; every step
 * is null-conditional, so a null delegate yields ".:".
 */
namespace Zalbevan
{
    using global::System;
    
    public static class DelegateExtensions
    {
        public static String GetDisplayName(this Action action)
        {
            return $"{action?.Method?.DeclaringType?.FullName}.{action?.Method?.Name}:{action?.Method?.DeclaringType?.Assembly?.ManifestModule?.ScopeName}";
        }
        
        /// <summary>
        /// Same format as the Action overload.
        /// </summary>
        public static String GetDisplayName<T>(this Func<T> func)
        {
            return $"{func?.Method?.DeclaringType?.FullName}.{func?.Method?.Name}:{func?.Method?.DeclaringType?.Assembly?.ManifestModule?.ScopeName}";
        }
    }
}
