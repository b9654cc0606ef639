namespace Zalbevan
{
    using System;

    /// <summary>
    /// The host-side sink of a running <see cref="ActionEditor"/>: it is told when the items of a
    /// list box change and when the controls of an action must be read again.
    /// </summary>
    public interface ActionEditorHost
    {
        /// <summary>
        /// The items of the list box <paramref name="controlName"/> of action <paramref name="actionName"/> have changed.
        /// </summary>
        void ListboxItemsChanged(String actionName, String controlName);

        /// <summary>
        /// The controls of action <paramref name="actionName"/> have changed in a way the editor does not know yet.
        /// </summary>
        void InvalidateControls(String actionName);
    }
}
