namespace Zalbevan.Example
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A command with a parameter: each press counts, per parameter, and the button image shows
    /// the count, drawn with BitmapBuilder.
    /// </summary>
    public class CounterCommand : PluginDynamicCommand
    {
        private readonly Dictionary<String, Int32> _counts = new Dictionary<String, Int32>();

        public CounterCommand()
            : base("Counter", "Counts the presses", "Example")
        {
            this.AddParameter("a", "Counter A", "Counters");
            this.AddParameter("b", "Counter B", "Counters");
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override void RunCommand(String actionParameter)
        {
            this._counts[actionParameter ?? ""] = this.GetCount(actionParameter) + 1;
            this.ActionImageChanged(actionParameter);
        }

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => $"Count {this.GetCount(actionParameter)}";

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            using (var bitmapBuilder = new BitmapBuilder(imageSize))
            {
                bitmapBuilder.Clear(BitmapColor.Black);
                bitmapBuilder.FillCircle(bitmapBuilder.Width / 2, bitmapBuilder.Height / 2, bitmapBuilder.Width / 3, new BitmapColor(0xFF2060C0));
                bitmapBuilder.DrawText($"{this.GetCount(actionParameter)}", BitmapColor.White);
                return bitmapBuilder.ToImage();
            }
        }

        private Int32 GetCount(String actionParameter) => this._counts.TryGetValue(actionParameter ?? "", out var count) ? count : 0;
    }
}
