namespace Zalbevan.Example
{
    using System;
    using System.Globalization;

    /// <summary>
    /// An action-editor adjustment with reset: each tick of the dial moves a level by the step
    /// entered in its editor; the reset sets the level back to zero.
    /// </summary>
    public class StepAdjustment : ActionEditorAdjustment
    {
        private const String StepControl = "step";

        private Double _level;

        public StepAdjustment()
            : base("Step level", "Moves a level by the entered step", "Example", hasReset: true)
        {
            this.ActionEditor.AddControlEx(new ActionEditorNumericUpDown(StepControl, "Step", "How far one tick moves the level").SetValues(1, 10, 1, 1));
        }

        protected override Boolean ApplyAdjustment(ActionEditorActionParameters actionParameters, Int32 diff)
        {
            if (!actionParameters.Parameters.TryGetValue(StepControl, out var text) || !Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var step))
            {
                return false;
            }

            this._level += diff * step;
            this.AdjustmentValueChanged(new PluginAdjustmentValue(this._level.ToString(CultureInfo.InvariantCulture)));
            return true;
        }

        protected override Boolean RunCommand(ActionEditorActionParameters actionParameters)
        {
            this._level = 0;
            this.AdjustmentValueChanged(new PluginAdjustmentValue("0"));
            return true;
        }
    }
}
