/*
 * A single-action wheel tool that treats the whole wheel as slot 0 and draws that action's image.
 * A double-click resets the adjustment; a click also resets it when useImageForState is set and
 * otherwise falls through to the base handling.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    using static Wheel;
    using static ActionString;

    public class WheelToolGeneric1x1 : WheelToolGeneric
    {
        private Boolean useImageForState;

        public WheelToolGeneric1x1() : base("Wheel - Generic 1x1", "Generic Tools", numberOfActions: 1)
        {
        }

        protected override Int32 GetButtonIndex(Int32 x, Int32 y) => 0;

        protected override void OnButtonDoubleClick(Int32 index) => this.ExecuteResetAction(null);

        protected override void OnButtonClick(Int32 index)
        {
            if (this.useImageForState)
            {
                this.ExecuteResetAction(null);
            }
            else
            {
                base.OnButtonClick(index);
            }
        }

        protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage("PluginApi.Resources.Zalbevan2.WheelToolGeneric1x1.png");

        protected override BitmapImage CreateImage()
        {
            using (var bb = this.CreateBitmapBuilder())
            {
                bb.TranslateToCenter();
                bb.Clear(BitmapColor.Black);

                // If slot 0 holds no action, the adjustment's image is used, so a tool set up only
                // through the Adjustment parameter still shows an icon.
                var actionString = this.Actions[0]?.ActionString;
                if (ActionString.IsNoAction(actionString))
                {
                    actionString = this.Adjustment?.ActionString;
                }

                if (!ActionString.IsNoAction(actionString))
                {
                    using (var image = this.GetActionImage(actionString, PluginImageSize.Width90))
                    {
                        bb.DrawImage(image, 70, 70, BitmapRotation.Deg0);
                    }
                }

                return bb.ToImage();
            }
        }
    }
}
