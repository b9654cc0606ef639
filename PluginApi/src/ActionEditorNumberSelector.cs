/*
 * Base for numeric controls. It holds a range, default, step and format string, each set through
 * chainable calls; SetValues checks the four numbers against each other before storing any of
 * them. Until SetValues runs, all four numbers are zero.
 */
namespace Zalbevan
{
    using System;

    public abstract class ActionEditorNumberSelector : ActionEditorControl<ActionEditorNumberSelector>
    {
        public Double MinimumValue { get; private set; }
        public Double MaximumValue { get; private set; }
        public Double DefaultValue { get; private set; }
        public Double Step { get; private set; }
        /// <summary>
        /// Defaults to "{0}", a composite format placeholder that shows the bare value.
        /// </summary>
        public String FormatString { get; private set; } = "{0}";


        public ActionEditorNumberSelector(ActionEditorControlType type, String name, String labelText, String description) : base(type, name, labelText, description)
        {
        }

        /// <summary>
        /// Checks run in order and the first failure throws ArgumentException, leaving all four
        /// stored values unchanged.
        /// </summary>
        public ActionEditorNumberSelector SetValues(Double minimumValue, Double maximumValue, Double defaultValue, Double step)
        {   
            // Equal bounds are rejected as well, so the range always has some width.
            if (minimumValue >= maximumValue)
            {
                throw new ArgumentException("must be less than maximumValue", nameof(minimumValue));
            }
            if (defaultValue < minimumValue || defaultValue > maximumValue)
            {
                throw new ArgumentException("must not be less than minimumValue nor larger than maximumValue", nameof(defaultValue));
            }
            // Step must be positive and smaller than the larger absolute bound: for the range -10
            // to 5 that limit is 10, so a step of 10 fails and 9.5 passes; the range 0 to 1
            // rejects a step of 1.
            if (step >= Math.Max(Math.Abs(minimumValue), Math.Abs(maximumValue)) || step <= 0)
            {
                throw new ArgumentException("must be greater than 0 and not greater than the absolute value of the value range", nameof(step));
            }

            this.MinimumValue = minimumValue;
            this.MaximumValue = maximumValue;
            this.DefaultValue = defaultValue;
            this.Step = step;
            return this;
        }

        public ActionEditorNumberSelector SetFormatString(String formatString)
        {
            this.FormatString = formatString;
            return this;
        }
    }
}
