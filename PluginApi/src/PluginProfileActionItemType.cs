namespace Zalbevan
{
    /// <summary>
    /// Kind of node in a profile-action tree.
    /// </summary>
    public enum PluginProfileActionItemType
    {
        Tree,
        Level,
        Node,
        Item,
    }
}
