namespace Zalbevan
{
    using System;

    /// <summary>
    /// Base class for the dial adjustments a plugin defines in code, with an optional reset
    /// command. The plugin registers it under AdjustmentName and, when it has a reset, under its
    /// reset name too; the reset command reaches RunCommand.
    /// </summary>
    public abstract class PluginDynamicAdjustment : PluginDynamicAction
    {
        /// <summary>
        /// An adjustment named after its type, with no display name of its own.
        /// </summary>
        protected PluginDynamicAdjustment(Boolean hasReset, DeviceType supportedDevices = DeviceType.All)
            : base(false, hasReset, supportedDevices)
        {
        }

        protected PluginDynamicAdjustment(String displayName, String description, String groupName, Boolean hasReset, DeviceType supportedDevices = DeviceType.All)
            : base(false, hasReset, displayName, description, groupName, supportedDevices)
        {
        }

        /// <summary>
        /// The name the adjustment is registered under; the second part of its action strings.
        /// </summary>
        public String AdjustmentName => this.Name;

        /// <summary>
        /// Builds the reset command that the plugin adds to its action list: named
        /// GetResetActionName and labelled GetResetDisplayName.
        /// </summary>
        public PluginAction CreateResetAction() => this.CreateResetAction(this.GetResetActionName(), this.GetResetDisplayName());

        /// <summary>
        /// A disabled adjustment never calls into plugin code.
        /// </summary>
        public Boolean TryApplyAdjustment(String actionParameter, Int32 diff)
            => this.IsEnabled && this.TryCallSafe(() => this.ApplyAdjustment(actionParameter, diff), nameof(this.ApplyAdjustment));

        /// <summary>
        /// Applies diff dial ticks (negative turns left) to the adjustment.
        /// </summary>
        protected virtual void ApplyAdjustment(String actionParameter, Int32 diff) { }

        public Boolean TryProcessEncoderEvent(String actionParameter, DeviceEncoderEvent encoderEvent)
            => this.IsEnabled && this.TryCallSafe(() => this.ProcessEncoderEvent(actionParameter, encoderEvent), nameof(this.ProcessEncoderEvent));

        /// <summary>
        /// Returns true when the event was handled; unhandled events reach the adjustment as ticks.
        /// </summary>
        protected virtual Boolean ProcessEncoderEvent(String actionParameter, DeviceEncoderEvent encoderEvent) => false;

        /// <summary>
        /// The name shown for the adjustment, falling back to DisplayName when the plugin gives
        /// none or the call fails.
        /// </summary>
        public String TryGetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize)
            => this.TryCallSafe(() => this.GetAdjustmentDisplayName(actionParameter, imageSize), nameof(this.GetAdjustmentDisplayName)) ?? this.DisplayName;

        /// <summary>
        /// By default the parameter's display name; null for an unknown parameter.
        /// </summary>
        protected virtual String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize)
            => this.TryGetParameter(actionParameter, out var parameter) ? parameter.DisplayName : null;

        public Boolean TryGetAdjustmentImage(String actionParameter, PluginImageSize imageSize, out BitmapImage image)
            => this.TryCallSafe(() => this.GetAdjustmentImage(actionParameter, imageSize), nameof(this.GetAdjustmentImage), out image) && image != null;

        protected virtual BitmapImage GetAdjustmentImage(String actionParameter, PluginImageSize imageSize) => null;

        /// <summary>
        /// Both out values are null on failure, including when the plugin returns no image.
        /// </summary>
        public Boolean TryGetAdjustmentLibraryImage(String actionParameter, out String imageFileName, out String imageLibraryName)
        {
            var success = this.TryCallSafe(() => this.GetAdjustmentLibraryImage(actionParameter), nameof(this.GetAdjustmentLibraryImage), out var image) && image != null;
            imageFileName = success ? image.ImageName : null;
            imageLibraryName = success ? image.LibraryName : null;
            return success;
        }

        protected virtual LibraryImage GetAdjustmentLibraryImage(String actionParameter) => null;

        /// <summary>
        /// Wraps the text from GetAdjustmentValue. For an adjustment parameter the value also
        /// carries the parameter's range, default and format.
        /// </summary>
        public Boolean TryGetAdjustmentValue(String actionParameter, out PluginAdjustmentValue adjustmentValue)
        {
            var valueString = this.TryCallSafe(() => this.GetAdjustmentValue(actionParameter), nameof(this.GetAdjustmentValue));
            if (valueString == null)
            {
                adjustmentValue = null;
                return false;
            }

            adjustmentValue = this.TryGetAdjustmentParameter(actionParameter, out var parameter)
                ? new PluginAdjustmentValue(valueString, parameter.AdjustmentFormatString, null, parameter.AdjustmentMinValue, parameter.AdjustmentMaxValue, parameter.AdjustmentDefaultValue)
                : new PluginAdjustmentValue(valueString);
            return true;
        }

        /// <summary>
        /// The value text shown with the adjustment; null when it shows none.
        /// </summary>
        protected virtual String GetAdjustmentValue(String actionParameter) => null;
    }
}
