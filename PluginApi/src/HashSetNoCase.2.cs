/*
 * A string HashSet whose lookups and duplicate checks use StringExtensions.StringComparerNoCase
 * instead of the default comparer.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    using Zalbevan.Internal;

    public class HashSetNoCase : HashSet<String>
    {
        public HashSetNoCase() : base(StringExtensions.StringComparerNoCase)
        {
        }
    }
}
