/*
 * Holds one selectable leaf of an action tree and keeps the name passed in as its action
 * parameter, apart from its display name; instances are created through
 * PluginProfileActionTreeNode.AddItem.
 */
namespace Zalbevan
{
    // Represents a single parameter item in the action tree. 
    public class PluginProfileActionTreeItem : PluginProfileActionItem
    {
        private readonly string _actionParameter;

        public string ActionParameter
        {
            get { return this._actionParameter; }
        }

        internal PluginProfileActionTreeItem(string name, string displayName, string description = null)
            : base(PluginProfileActionItemType.Item, displayName, description)
        {
            this._actionParameter = name;
        }
    }
}
