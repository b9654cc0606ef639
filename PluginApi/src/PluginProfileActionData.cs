/*
 * An abstract subclass of PluginProfileActionItem that passes its three constructor values
 * straight to the base.
 */
namespace Zalbevan;

using System;

public abstract class PluginProfileActionData : PluginProfileActionItem
{
    public PluginProfileActionData(PluginProfileActionItemType itemType, String displayName, String description) : base(itemType, displayName, description) { }
}
