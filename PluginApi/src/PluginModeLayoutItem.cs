/*
 * Holds one action of a mode layout: its name, a parameter string, and two arrays of device
 * controls, all fixed at construction. The arrays are kept by reference as passed in;
 * PluginModeLayout's catalogue constructor supplies an empty parameter and empty arrays.
 */
namespace Zalbevan;

using System;
using System.Diagnostics;

[DebuggerDisplay("ActionName '{ActionName}' ActionParameter '{ActionParameter}' DefaultControls '{DefaultControls.Length}' OtherControls '{OtherControls.Length}'")]
public class PluginModeLayoutItem
{
    private readonly String _actionName;
    private readonly String _actionParameter;
    private readonly DeviceControl[] _defaultControls;
    private readonly DeviceControl[] _otherControls;

    // --------------------------------------------------

    public String ActionName => this._actionName;

    public String ActionParameter => this._actionParameter;

    public DeviceControl[] DefaultControls => this._defaultControls;

    public DeviceControl[] OtherControls => this._otherControls;

    // --------------------------------------------------

    public PluginModeLayoutItem(String actionName, String actionParameter, DeviceControl[] defaultControls, DeviceControl[] otherControls)
    {
        this._actionName = actionName;
        this._actionParameter = actionParameter;
        this._defaultControls = defaultControls;
        this._otherControls = otherControls;
    }

    /// <summary>
    /// Matches with EqualsNoCase against the stored name, the same test PluginModeLayout.RemoveItem
    /// applies.
    /// </summary>
    public Boolean HasActionName(String actionName) => this.ActionName.EqualsNoCase(actionName);
}
