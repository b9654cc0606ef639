/*
 * Compares two action-editor parameter sets: null on either side or differing parameter counts
 * give false, and otherwise GetHashCode64 decides.
 */
using System;

namespace Zalbevan
{
    public static class ActionEditorExtensions
    {
        public static Boolean IsSameAs(this ActionEditorActionParameters @this, ActionEditorActionParameters that)
        {
            if ((@this == null) || (that == null))
            {
                return false;
            }

            if (@this.Parameters.Count != that.Parameters.Count)
            {
                return false;
            }

            // Only reached with matching counts, where equal 64-bit hashes count as the same
            // parameters.
            return @this.GetHashCode64() == that.GetHashCode64();
        }
    }
}
