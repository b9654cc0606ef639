namespace Zalbevan
{
    using System;

    /// <summary>
    /// The text shown for an enum member, read through EnumExtensions.GetDisplayName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(String name)
        {
            this.Name = name;
        }

        public String Name { get; }
    }
}
