namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// An adjustment with reset: turning the encoder moves a level, its reset command sets it back
    /// to zero.
    /// </summary>
    public class LevelAdjustment : PluginDynamicAdjustment
    {
        private Int32 _level;

        public LevelAdjustment()
            : base("Level", "Turns a level", "Example", hasReset: true)
        {
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override void ApplyAdjustment(String actionParameter, Int32 diff)
        {
            this._level += diff;
            this.AdjustmentValueChanged();
        }

        protected override void RunCommand(String actionParameter)
        {
            this._level = 0;
            this.AdjustmentValueChanged();
        }

        protected override String GetAdjustmentValue(String actionParameter) => $"{this._level}";
    }
}
