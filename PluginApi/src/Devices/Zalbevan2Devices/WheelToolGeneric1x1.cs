/*
 * Single-slot layout: any point on the display maps to slot 0, and a double tap always resets the
 * Adjustment. A single tap also resets while doubleClickInProgress is set; otherwise it goes to
 * the base handling. The image shows slot 0's icon, or the Adjustment's icon when slot 0 is empty.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    /// <summary>
    /// Represents a 1 × 1 wheel tool.
    /// </summary>
    public class WheelToolGeneric1x1 : WheelToolGeneric
    {
        private Boolean doubleClickInProgress;

        public WheelToolGeneric1x1()
            : base("UI_Tools_Generic_Generic1x1", "WheelToolGenericGroupName_1x1", 1)
        {
        }

        protected override Int32 GetButtonIndex(Int32 x, Int32 y)
        {
            // Coordinates are ignored because the single slot covers the whole display.
            return 0;
        }

        protected override void OnButtonDoubleClick(Int32 index)
        {
            // we always trigger a static reset action
            this.ExecuteResetAction();
        }

        protected override void OnButtonClick(Int32 index)
        {
            // in case we have a double click pending, execute a static reset action
            if (this.doubleClickInProgress)
            {
                this.ExecuteResetAction();
            }
            else
            {
                base.OnButtonClick(index);
            }
        }

        protected override BitmapImage CreateDemoImage()
        {
            return EmbeddedResources.ReadImage("Zalbevan.StreamControllerPlugin.resources.Generic-Generic1x1-off_demo.png");
        }

        protected override BitmapImage CreateImage()
        {
            using (var builder = this.CreateBitmapBuilder())
            {
                // move to center
                builder.TranslateToCenter();

                builder.Clear(BitmapColor.Black);

                // Slot 0 may be empty while the separate Adjustment parameter holds an action, so
                // that action is shown instead.
                var action = this.Actions[0]?.ActionString;
                if (ActionString.IsNoAction(action))
                {
                    action = this.Adjustment?.ActionString;
                }
                // When both are empty, the image stays plain black.
                if (!ActionString.IsNoAction(action))
                {
                    using (var image = this.GetActionImage(action, PluginImageSize.PluginImageSize60))
                    {
                        builder.DrawImage(image, 0x3C, 0x3C, BitmapRotation.Rotation0);
                    }
                }

                return builder.ToImage();
            }
        }
    }
}
