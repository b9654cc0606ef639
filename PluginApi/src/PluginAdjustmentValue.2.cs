namespace Zalbevan
{
    using System;

    /// <summary>
    ///     Plugin adjustment value with printable values.
    /// </summary>
    public class PluginAdjustmentValue
    {
        /// <summary>
        /// The constructors that take a format store this field in place of a null format, so
        /// those instances format Value the same way as the "{0:.0}" initializer of the
        /// parameterless constructor.
        /// </summary>
        private readonly String _formatStringDefault = "{0:.0}";

        /// <summary>
        ///     Gets the printable value for adjustment value.
        /// </summary>
        public String ValueString { get; set; }

        /// <summary>
        ///     Gets the string that is used as format specifier for value string when values are available
        /// </summary>
        public String FormatString { get; set; } = "{0:.0}";

        /// <summary>
        ///     Gets the double value for adjustment value.
        /// </summary>
        public Double? Value { get; set; }

        /// <summary>
        ///     Gets the minimum value for adjustment.
        /// </summary>
        public Double? MinValue { get; set; }

        /// <summary>
        ///     Gets the maximum value for adjustment.
        /// </summary>
        public Double? MaxValue { get; set; }

        /// <summary>
        ///     Gets the default value for adjustment value.
        /// </summary>
        public Double? DefaultValue { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PluginAdjustmentValue" /> class.
        /// </summary>
        public PluginAdjustmentValue() { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PluginAdjustmentValue" /> class.
        /// </summary>
        public PluginAdjustmentValue(Double? currentValue, Double? minValue, Double? maxValue, Double? defaultValue)
            : this(null, null, currentValue, minValue, maxValue, defaultValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginAdjustmentValue" /> class.
        /// </summary>
        public PluginAdjustmentValue(String valueString, String formatString, Double? currentValue, Double? minValue, Double? maxValue, Double? defaultValue)
        {
            this.ValueString = valueString;
            // This overwrites the "{0:.0}" property initializer, so every constructor but the
            // parameterless one ends up with the given format or this field's value.
            this.FormatString = formatString ?? this._formatStringDefault;
            this.Value = currentValue;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.DefaultValue = defaultValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginAdjustmentValue" /> class.
        /// </summary>
        public PluginAdjustmentValue(String formatString, Double? minValue, Double? maxValue, Double? defaultValue)
            : this(null, formatString, null, minValue, maxValue, defaultValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginAdjustmentValue" /> class.
        /// </summary>
        public PluginAdjustmentValue(String valueString)
            : this(valueString, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Gets the value from ValueString or FormatString and Value
        /// </summary>
        /// <returns></returns>
        public String GetValueString()
        {
            Double? value = default;

            // A set ValueString wins over FormatString and Value, and even an empty ValueString is
            // returned as is, because only null falls through to formatting.
            if (this.ValueString is null)
            {
                if (String.IsNullOrEmpty(this.FormatString))
                {
                    return null;
                }
                value = this.Value;
                // Formatting uses the current culture. For example, "{0:.0}" with 12.34 gives
                // "12.3", and with 0.5 it gives ".5", because the format has no integer digit
                // placeholder. A null Value gives null.
                return value.HasValue
                    ? String.Format(this.FormatString, value.Value)
                    : null;
            }
            return this.ValueString;
        }
    }
}
