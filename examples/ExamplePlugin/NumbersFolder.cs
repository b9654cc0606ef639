namespace Zalbevan.Example
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A dynamic folder: its buttons pick a number and its encoder sets the step the numbers are
    /// shown with; the first button goes back up and the last one, "Done", closes the folder.
    /// </summary>
    public class NumbersFolder : PluginDynamicFolder
    {
        private const String DoneParameter = "done";

        private String _selected;

        private Int32 _step = 1;

        public NumbersFolder()
        {
            this.DisplayName = "Numbers";
            this.GroupName = "Example";
        }

        public override Boolean Load() => true;

        public override Boolean Unload() => true;

        public override Boolean Activate() => true;

        public override Boolean Deactivate() => true;

        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
            => new[] { PluginDynamicFolder.NavigateUpActionName, this.CreateCommandName("1"), this.CreateCommandName("2"), this.CreateCommandName("3"), this.CreateCommandName(DoneParameter) };

        public override IEnumerable<String> GetEncoderRotateActionNames(DeviceType deviceType) => new[] { this.CreateAdjustmentName("step") };

        public override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
            => actionParameter == DoneParameter ? "Done" : $"{Int32.Parse(actionParameter) * this._step}{(actionParameter == this._selected ? " (picked)" : "")}";

        public override void RunCommand(String actionParameter)
        {
            // The host gets the closing as a generic action request.
            if (actionParameter == DoneParameter)
            {
                this.Close();
                return;
            }

            var previous = this._selected;
            this._selected = actionParameter;
            if (previous != null)
            {
                this.CommandImageChanged(previous);
            }

            this.CommandImageChanged(actionParameter);
        }

        public override String GetAdjustmentDisplayName(String actionParameter, PluginImageSize imageSize) => "Step";

        public override String GetAdjustmentValue(String actionParameter) => $"{this._step}";

        public override void ApplyAdjustment(String actionParameter, Int32 diff)
        {
            this._step = Math.Max(1, this._step + diff);
            this.AdjustmentValueChanged(actionParameter);
            this.ButtonActionNamesChanged();
        }
    }
}
