namespace Zalbevan;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

/// <summary>
/// Named mode layout with separate command and adjustment item lists. Add and remove assign the
/// result back to the field, so callers holding an earlier array keep the old contents.
/// </summary>
[DebuggerDisplay("Name '{Name}' CommandItems '{CommandItems.Length}' AdjustmentItems '{AdjustmentItems.Length}'")]
public class PluginModeLayout
{
    private readonly String _name;
    private PluginModeLayoutItem[] _commandItems;
    private PluginModeLayoutItem[] _adjustmentItems;

    // --------------------------------------------------

    public String Name => this._name;

    // --------------------------------------------------

    public PluginModeLayout(String name)
    {
        // One unbound item per generic action, with an empty parameter and no controls.
        // GetActions(true) fills the command list and GetActions(false) the adjustment list.
        List<PluginModeLayoutItem> GetLayoutItems(Boolean isSpecial)
        {
            var layoutItems = new List<PluginModeLayoutItem>();
            foreach (var pluginAction in GenericActions.GetActions(isSpecial))
            {
                var item = new PluginModeLayoutItem(pluginAction.Name, String.Empty, [], []);
                layoutItems.Add(item);
            }
            return layoutItems;
        }

        this._name = name;
        this._commandItems = GetLayoutItems(true).ToArray();
        this._adjustmentItems = GetLayoutItems(false).ToArray();
    }

    public PluginModeLayout(String name, PluginModeLayoutItem[] commandItems, PluginModeLayoutItem[] adjustmentItems)
    {
        this._name = name;
        this._commandItems = commandItems;
        this._adjustmentItems = adjustmentItems;
    }

    /// <summary>
    /// Only Command and Adjustment are accepted; any other control type throws ArgumentException.
    /// </summary>
    public PluginModeLayoutItem[] GetItems(DeviceControlType controlType)
    {
        switch (controlType)
        {
            case DeviceControlType.Command:
                return this._commandItems;

            case DeviceControlType.Adjustment:
                return this._adjustmentItems;

            default:
                throw new ArgumentException($"Not supported value {controlType}");
        }
    }

    /// <summary>
    /// Every control type other than Command goes to the adjustment list.
    /// </summary>
    public void AddItems(DeviceControlType controlType, List<PluginModeLayoutItem> layoutItems)
    {
        if (controlType == DeviceControlType.Command)
        {
            this._commandItems = this._commandItems.AddRange(layoutItems);
            return;
        }
        this._adjustmentItems = this._adjustmentItems.AddRange(layoutItems);
    }

    /// <summary>
    /// Removes all items whose action name matches ignoring case, so duplicates go together.
    /// </summary>
    public void RemoveItem(DeviceControlType controlType, String actionName)
    {
        if (controlType == DeviceControlType.Command)
        {
            this._commandItems = this._commandItems.RemoveAll(a => a.ActionName.EqualsNoCase(actionName));
            return;
        }
        this._adjustmentItems = this._adjustmentItems.RemoveAll(a => a.ActionName.EqualsNoCase(actionName));
    }

    public Boolean HasName(String name) => this.Name.EqualsNoCase(name);
}
