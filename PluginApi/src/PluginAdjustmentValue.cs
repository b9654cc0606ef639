/*
 * Holds the numbers and text the host shows for one adjustment of a dynamic folder. It keeps a
 * current value with an optional minimum, maximum and default, plus either a ready-made display
 * string or a composite format string. Every constructor funnels into the six-argument one, so the
 * fallback for a null format is applied in one place. GetValueString turns this data into display
 * text and prefers the ready-made string over formatting the number.
 */
namespace Zalbevan
{
    using System;

    // ReSharper disable UnusedAutoPropertyAccessor.Global

    /// <summary>
    /// Represents adjustment value for <see cref="PluginDynamicFolder">Dynamic Folders</see>.
    /// </summary>
    public class PluginAdjustmentValue
    {
        /// <summary>
        /// Gets or sets the preformatted display string value.
        /// Use this to provide the value if the value is not easily convertible to decimal representation.
        /// </summary>
        public String ValueString { get; set; }

        /// <summary>
        /// Gets or sets the format string (for <see cref="Double.ToString(System.String,System.IFormatProvider)"/>, for example "{0:F2}%").
        /// </summary>
        public String FormatString { get; set; } = "{0:0}";

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        public Double? Value { get; set; }

        /// <summary>
        /// Gets or sets the minimum value of the adjustment.
        /// </summary>
        public Double? MinValue { get; set; }

        /// <summary>
        /// Gets or sets the maximum value of the adjustment.
        /// </summary>
        public Double? MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the default value of the adjustment.
        /// </summary>
        public Double? DefaultValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginAdjustmentValue" /> class.
        /// </summary>
        public PluginAdjustmentValue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginAdjustmentValue" /> class.
        /// </summary>
        /// <param name="currentValue">The current value of the adjustment.</param>
        /// <param name="minValue">The minimum value of the adjustment.</param>
        /// <param name="maxValue">The maximum value of the adjustment.</param>
        /// <param name="defaultValue">The default value of the adjustment.</param>
        public PluginAdjustmentValue(Double? currentValue, Double? minValue, Double? maxValue, Double? defaultValue)
            : this(null, null, currentValue, minValue, maxValue, defaultValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginAdjustmentValue" /> class.
        /// </summary>
        /// <param name="valueString">The preformatted string representation of the adjustment value.</param>
        /// <param name="formatString">The format string for the value.</param>
        /// <param name="currentValue">The current value of the adjustment.</param>
        /// <param name="minValue">The minimum value of the adjustment.</param>
        /// <param name="maxValue">The maximum value of the adjustment.</param>
        /// <param name="defaultValue">The default value of the adjustment.</param>
        public PluginAdjustmentValue(
            String valueString,
            String formatString,
            Double? currentValue,
            Double? minValue,
            Double? maxValue,
            Double? defaultValue)
        {
            // A non-null valueString later overrides all formatting in GetValueString, even when
            // currentValue is also supplied.
            this.ValueString = valueString;
            // Only null is replaced by the default format; an empty formatString is kept and makes
            // GetValueString return null. The two-double and valueString-only constructors pass
            // null here, so they also end up with the default format.
            this.FormatString = formatString ?? "{0:0}";
            this.Value = currentValue;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.DefaultValue = defaultValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginAdjustmentValue" /> class.
        /// </summary>
        /// <param name="formatString">The format string for the value.</param>
        /// <param name="minValue">The minimum value of the adjustment.</param>
        /// <param name="maxValue">The maximum value of the adjustment.</param>
        /// <param name="defaultValue">The default value of the adjustment.</param>
        public PluginAdjustmentValue(String formatString, Double? minValue, Double? maxValue, Double? defaultValue)
            : this(null, formatString, null, minValue, maxValue, defaultValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginAdjustmentValue"/> class.
        /// </summary>
        /// <param name="valueString">The preformatted string representation of the adjustment value.</param>
        public PluginAdjustmentValue(String valueString)
            : this(valueString, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Resolves display text in a fixed order: ValueString if set, then null when there is no
        /// Value or no format, otherwise the formatted Value. Example: Value 42.6 with the default
        /// "{0:0}" gives "43", and Value 12.345 with "{0:F2}%" gives "12.35%", using the current
        /// culture's decimal separator.
        /// </summary>
        public String GetValueString()
        {
            // If own string representation is provided, use it and return
            if (this.ValueString != null)
            {
                // Returned unchanged; Value and FormatString are not consulted at all.
                return this.ValueString;
            }

            // The format-only constructor leaves Value null, so such an instance shows no text
            // until Value is assigned.
            if (this.Value == null)
            {
                return null;
            }

            // FormatString is a composite format passed to String.Format, so it needs a {0}
            // placeholder. A bare specifier such as F2 without braces would be printed literally
            // instead of being applied.
            if (String.IsNullOrEmpty(this.FormatString))
            {
                return null;
            }

            // Format the value as a string using the provided format
            return String.Format(this.FormatString, this.Value.Value);
        }
    }
}
