/*
 * Carries an ExecuteRequest: the action string, often built by the three-argument ExecuteAction
 * from plugin, action and parameter, and the signed value change passed with it.
 */
namespace Zalbevan.Devices.Zalbevan2Devices;

using System;

public class WheelToolExecuteRequestEventArgs
{
    private readonly String _actionName;

    private readonly Int32 _valueDiff;

    public String ActionName => this._actionName;
    public Int32 ValueDiff => this._valueDiff;

    public WheelToolExecuteRequestEventArgs(String actionName, Int32 valueDiff)
    {
        this._actionName = actionName;
        this._valueDiff = valueDiff;
    }
}
