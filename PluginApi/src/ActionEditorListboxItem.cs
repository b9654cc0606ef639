/*
 * Holds one listbox entry: its name, display name and description, set once in the constructor and
 * stored as given without validation.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorListboxItem
    {
        public String Name { get; }
        public String DisplayName { get; }
        public String Description { get; }

        public ActionEditorListboxItem(String name, String displayName, String description)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
        }
    }
}
