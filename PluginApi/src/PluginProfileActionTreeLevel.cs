namespace Zalbevan
{
    // Represents a single tree level, which can be embedded in the parent action tree.
    public class PluginProfileActionTreeLevel : PluginProfileActionItem
    {
        /// <summary>
        /// Internal, so plugin code creates levels through PluginProfileActionTree.AddLevel rather
        /// than directly.
        /// </summary>
        internal PluginProfileActionTreeLevel(string displayName, string description = null)
            : base(PluginProfileActionItemType.Level, displayName, description)
        {
        }
    }
}
