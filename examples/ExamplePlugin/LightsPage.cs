namespace Zalbevan.Example
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A dynamic button page: a button for each light, picked by parameter; a press switches the
    /// light on or off, and the button shows it.
    /// </summary>
    public class LightsPage : PluginDynamicButtonPage
    {
        public static readonly String[] Lights = { "kitchen", "hall" };

        private readonly HashSet<String> _on = new HashSet<String>();

        public LightsPage()
        {
            this.DisplayName = "Lights";
        }

        public override Boolean Load() => true;

        public override Boolean Unload() => true;

        protected override void RunCommand(String actionParameter)
        {
            if (Array.IndexOf(Lights, actionParameter) < 0)
            {
                this.Plugin.OnPluginStatusChanged(PluginStatus.Warning, $"No light '{actionParameter}'");
                return;
            }

            if (!this._on.Remove(actionParameter))
            {
                this._on.Add(actionParameter);
            }

            this.Plugin.OnActionImageChanged(this.CommandName, actionParameter, false);
        }

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
            => $"{actionParameter} {(this._on.Contains(actionParameter) ? "on" : "off")}";

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            using (var bitmapBuilder = new BitmapBuilder(imageSize))
            {
                bitmapBuilder.Clear(BitmapColor.Black);
                bitmapBuilder.FillCircle(bitmapBuilder.Width / 2, bitmapBuilder.Height / 2, bitmapBuilder.Width / 3, new BitmapColor(this._on.Contains(actionParameter) ? 0xFFFFD040 : 0xFF404040));
                return bitmapBuilder.ToImage();
            }
        }
    }
}
