/*
 * Builds a parameter tree for a profile action: an ordered list of level descriptions plus a root
 * node, under which items and sub-nodes are added through the node's own methods.
 */
namespace Zalbevan
{
    using System.Collections.Generic;

    // Represents a tree structure of action parameters.
    public class PluginProfileActionTree : PluginProfileActionData
    {
        public List<PluginProfileActionTreeLevel> Levels
        {
            get { return this._levels; }
        }

        public PluginProfileActionTreeNode Root
        {
            get { return this._root; }
        }

        private readonly List<PluginProfileActionTreeLevel> _levels = new List<PluginProfileActionTreeLevel>();
        /// <summary>
        /// The root has no display name; callers fill the tree by calling AddItem and AddNode on
        /// it.
        /// </summary>
        private readonly PluginProfileActionTreeNode _root = new PluginProfileActionTreeNode(null);

        public PluginProfileActionTree(string displayName, string description = null)
            : base(PluginProfileActionItemType.Tree, displayName, description)
        {
        }

        // Add levels from top to bottom
        public void AddLevel(string displayName, string description = null)
        {
            this.Levels.Add(new PluginProfileActionTreeLevel(displayName, description));
        }
    }
}
