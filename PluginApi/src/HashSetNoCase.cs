/*
 * The parameterless constructor hands StringExtensions.StringComparerNoCase to the base HashSet,
 * which then uses it for every lookup and duplicate check.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    // A HashSet-derived container to operate with case-insensitive strings

    public class HashSetNoCase : HashSet<String>
    {
        public HashSetNoCase()
            : base(StringExtensions.StringComparerNoCase)
        {
        }
    }
}
