/*
 * Models a branch of an action tree whose children, leaf items and further nodes alike, share one
 * list in the order they were added.
 */
namespace Zalbevan
{
    using System.Collections.Generic;

    // Represents a single tree node, which holds parameter items and sub-nodes.
    public class PluginProfileActionTreeNode : PluginProfileActionItem
    {
        public List<PluginProfileActionItem> Items
        {
            get { return this._items; }
        }

        private readonly List<PluginProfileActionItem> _items = new List<PluginProfileActionItem>();

        internal PluginProfileActionTreeNode(string displayName, string description = null)
            : base(PluginProfileActionItemType.Node, displayName, description)
        {
        }

        /// <summary>
        /// AddItem and AddNode both append to Items and return the new child, so a caller can keep
        /// filling a sub-node it has just created.
        /// </summary>
        public PluginProfileActionTreeItem AddItem(string name, string displayName, string description = null)
        {
            var ret = new PluginProfileActionTreeItem(name, displayName, description);
            this.Items.Add(ret);
            return ret;
        }

        public PluginProfileActionTreeNode AddNode(string displayName, string description = null)
        {
            var ret = new PluginProfileActionTreeNode(displayName, description);
            this.Items.Add(ret);
            return ret;
        }
    }
}
