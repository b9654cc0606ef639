/*
 * Holds a named layout of action items split into two arrays, one for command-style controls and
 * one for adjustment-style controls. Callers pick a list through a DeviceControlType: the button
 * kinds map to commands, and the encoder and dial kinds map to adjustments. A layout is built
 * either from the generic action catalogue or from supplied arrays. It is then grown or trimmed by
 * replacing those arrays.
 */
namespace Zalbevan;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

[DebuggerDisplay("Name '{Name}' CommandItems '{CommandItems.Length}' AdjustmentItems '{AdjustmentItems.Length}'")]
public class PluginModeLayout
{
    private readonly String _name;
    /// <summary>
    /// These fields are not readonly because AddItems and RemoveItem assign new arrays to them;
    /// GetItems returns the current array itself.
    /// </summary>
    private PluginModeLayoutItem[] _commandItems;
    private PluginModeLayoutItem[] _adjustmentItems;

    // --------------------------------------------------

    public String Name => this._name;

    // --------------------------------------------------

    public PluginModeLayout(String name)
    {
        // Wraps every generic action of one kind in an item with an empty parameter and no default
        // or other controls. Passing true yields the command set and false the adjustment set.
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

    /// <summary>
    /// Stores the arrays as given, without copying. Changes made through the caller's references
    /// show up here until AddItems or RemoveItem assigns a new array.
    /// </summary>
    public PluginModeLayout(String name, PluginModeLayoutItem[] commandItems, PluginModeLayoutItem[] adjustmentItems)
    {
        this._name = name;
        this._commandItems = commandItems;
        this._adjustmentItems = adjustmentItems;
    }

    /// <summary>
    /// Command and the button types give the command items, Adjustment and the encoder and dial
    /// types the adjustment items; any other value throws ArgumentException.
    /// </summary>
    public PluginModeLayoutItem[] GetItems(DeviceControlType controlType)
    {
        switch (controlType)
        {
            case DeviceControlType.Command:
            case DeviceControlType.Button:
            case DeviceControlType.KeypadOrButton:
                return this._commandItems;

            case DeviceControlType.Adjustment:
            case DeviceControlType.Encoder:
            case DeviceControlType.Dial:
                return this._adjustmentItems;

            default:
                throw new ArgumentException($"Not supported value {controlType}");
        }
    }

    /// <summary>
    /// Command and the button types go to the command list, every other type to the adjustment
    /// list.
    /// </summary>
    public void AddItems(DeviceControlType controlType, List<PluginModeLayoutItem> layoutItems)
    {
        // Any type outside the three command kinds is routed to the adjustment list here.
        // GetItems, by contrast, throws for types it does not list.
        if (controlType is DeviceControlType.Command or DeviceControlType.Button or DeviceControlType.KeypadOrButton)
        {
            this._commandItems = this._commandItems.AddRange(layoutItems);
            return;
        }
        this._adjustmentItems = this._adjustmentItems.AddRange(layoutItems);
    }

    public void RemoveItem(DeviceControlType controlType, String actionName)
    {
        if (controlType is DeviceControlType.Command or DeviceControlType.Button or DeviceControlType.KeypadOrButton)
        {
            // Drops every item whose ActionName matches by EqualsNoCase, so duplicates are removed
            // together. A name with no match leaves the contents unchanged.
            this._commandItems = this._commandItems.RemoveAll(a => a.ActionName.EqualsNoCase(actionName));
            return;
        }
        this._adjustmentItems = this._adjustmentItems.RemoveAll(a => a.ActionName.EqualsNoCase(actionName));
    }

    /// <summary>
    /// Uses EqualsNoCase, the same test RemoveItem applies to action names.
    /// </summary>
    public Boolean HasName(String name) => this.Name.EqualsNoCase(name);
}
