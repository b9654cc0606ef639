/*
 * Attribute that carries one fixed name string, set at construction.
 */
using System;

namespace Zalbevan
{
    public class FolderNameAttribute : Attribute
    {
        public String Name { get; }
        public FolderNameAttribute(String name) => this.Name = name;
    }
}
