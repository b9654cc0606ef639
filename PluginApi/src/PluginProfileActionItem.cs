/*
 * An abstract base that stores an item type, a display name and a description, set once in the
 * constructor and exposed read-only.
 */
namespace Zalbevan;

using System;

public abstract class PluginProfileActionItem
{
    private readonly PluginProfileActionItemType _itemType;
    private readonly String _displayName;
    private readonly String _description;

    // --------------------------------------------------

    public PluginProfileActionItemType ItemType => this._itemType;

    public String DisplayName => this._displayName;

    public String Description => this._description;

    // --------------------------------------------------

    public PluginProfileActionItem(PluginProfileActionItemType itemType, String displayName, String description)
    {
        // Values are stored exactly as passed, with no null or empty checks.
        this._itemType = itemType;
        this._displayName = displayName;
        this._description = description;
    }
}
