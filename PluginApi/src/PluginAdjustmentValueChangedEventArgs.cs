/*
 * Extends the image-changed event data with an adjustment value, so handlers taking the base type
 * still get the action name and all-parameters flag.
 */
namespace Zalbevan
{
    using System;

    public class PluginAdjustmentValueChangedEventArgs : PluginActionImageChangedEventArgs
    {
        public PluginAdjustmentValue AdjustmentValue { get; }

        public PluginAdjustmentValueChangedEventArgs(String actionName, Boolean affectsAllParameters, PluginAdjustmentValue adjustmentValue)
            : base(actionName, affectsAllParameters) => this.AdjustmentValue = adjustmentValue;
    }
}
