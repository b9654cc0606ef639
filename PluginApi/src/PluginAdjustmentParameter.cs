/*
 * Extends a parameter with an optional numeric range, a default value and a display format for
 * adjustments. These can be set directly or through the chaining SetAdjustmentParameters. The
 * converting constructor copies them from another parameter, together with all base metadata, but
 * only when the source is itself an adjustment parameter.
 */
using System;

namespace Zalbevan
{
    public class PluginAdjustmentParameter : PluginActionParameter
    {
        private String _adjustmentFormatString = "{0}";
        /// <summary>
        /// Null means no limit or default is defined. The class does not check that min is below
        /// max or that the default lies between them.
        /// </summary>
        private Double? _adjustmentMinValue;
        private Double? _adjustmentMaxValue;
        private Double? _adjustmentDefaultValue;

        #region Public properties

        public String AdjustmentFormatString {
            get => this._adjustmentFormatString;
            set => this._adjustmentFormatString = value;
        }

        public Double? AdjustmentMinValue {
            get => this._adjustmentMinValue;
            set => this._adjustmentMinValue = value;
        }

        public Double? AdjustmentMaxValue {
            get => this._adjustmentMaxValue;
            set => this._adjustmentMaxValue = value;
        }

        public Double? AdjustmentDefaultValue {
            get => this._adjustmentDefaultValue;
            set => this._adjustmentDefaultValue = value;
        }

        #endregion

        public PluginAdjustmentParameter(PluginAction pluginAction, String value, String displayName, String description, String groupName)
            : base(pluginAction, value, displayName, description, groupName)
        {
        }

        public PluginAdjustmentParameter(PluginAction pluginAction, String value, String displayName, String description, String groupName, String superGroupName, Boolean localize, DeviceType supportedDevices, ZalbevanOperatingSystem supportedOs)
            : base(pluginAction, value, displayName, description, groupName, superGroupName, localize, supportedDevices, supportedOs)
        {
            this._adjustmentFormatString = "{0}";
        }

        /// <summary>
        /// Rebuilds the given parameter around pluginAction, using its Name as the new value. When
        /// the source is a plain parameter, the format stays "{0}" and the three numbers stay null.
        /// </summary>
        public PluginAdjustmentParameter(PluginAction pluginAction, PluginActionParameter parameter)
        : this(pluginAction, parameter.Name, parameter.DisplayName, parameter.Description, parameter.GroupName, parameter.SuperGroupName, parameter.Localize, parameter.SupportedDevices, parameter.SupportedOs)
        {
            this.ResetDisplayName = parameter.ResetDisplayName;
            this.ResetGroupName = parameter.ResetGroupName;
            this.SetHidden(parameter.IsHidden);
            this.SetSupportedModes(parameter.SupportedModes);
            this.SetHasReset(parameter.HasReset);

            if (parameter is PluginAdjustmentParameter adjParam)
            {
                this.SetAdjustmentParameters(adjParam.AdjustmentMinValue, adjParam.AdjustmentMaxValue, adjParam.AdjustmentDefaultValue, adjParam.AdjustmentFormatString);
            }
        }

        /// <summary>
        /// Replaces all four settings at once and returns this for chaining. Leaving out the format
        /// resets it to "{0}", even if another format was set before.
        /// </summary>
        public PluginAdjustmentParameter SetAdjustmentParameters(Double? adjustmentMinValue, Double? adjustmentMaxValue, Double? adjustmentDefaultValue, String adjustmentFormatString = "{0}")
        {
            this.AdjustmentMinValue = adjustmentMinValue;
            this.AdjustmentMaxValue = adjustmentMaxValue;
            this.AdjustmentDefaultValue = adjustmentDefaultValue;
            this.AdjustmentFormatString = adjustmentFormatString;
            return this;
        }
    }
}
