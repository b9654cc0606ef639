/*
 * Wheel tool that steps the Adjustment through the configured action list, one entry per
 * touch-move event. Each step redraws and vibrates. The bitmap shows up to five labels: the
 * current entry and two neighbours on each side, each with its own size and opacity. A touch start
 * triggers a reset with no specific action.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    // Cycle through configurable action list (minimum 2 defined actions) inspired by Media Center remote interface.

    public class WheelToolGenericList : WheelToolGeneric
    {
        public WheelToolGenericList()
            : base("Channel Flip [4800] PREVIEW", "imgTVFlip", 0)
        {
        }

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            switch (deviceTouchEvent.EventType)
            {
                case DeviceTouchEventType.Move:
                {
                    var currentIndex = this.GetAdjustmentIndex();
                    // Only the sign matters, so each Move event moves at most one entry. Negative
                    // DeltaY goes forward, and any other DeltaY, zero included, goes back.
                    var nextIndex = currentIndex + (deviceTouchEvent.DeltaY < 0 ? +1 : -1);

                    // Clamps to the list ends: with 4 actions at index 3, a forward step gives 4,
                    // clamps back to 3, and nothing is redrawn.
                    nextIndex = Math.Min(nextIndex, this.Actions.Length - 1);
                    nextIndex = Math.Max(nextIndex, 0);

                    if (nextIndex != currentIndex)
                    {
                        this.Adjustment = this.Actions[nextIndex];

                        // The redraw makes CreateImage recentre on the new adjustment.
                        this.Draw();
                        this.Vibrate(-1);
                    }

                    break;
                }

                // On touch start we reset.

                case DeviceTouchEventType.Start:
                {
                    this.ExecuteResetAction(null);
                    break;
                }
            }
        }

        protected override BitmapImage CreateImage()
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                bitmapBuilder.Clear(BitmapColor.Black);

                var center = this.GetAdjustmentIndex();

                // Neighbour indices can fall outside the list; DrawText skips them, so near either
                // end fewer than five labels appear.
                this.DrawText(center - 2, 50, 239, 36, 311, bitmapBuilder);
                this.DrawText(center - 1, 24, 239, 218, 149, bitmapBuilder);
                this.DrawText(center, 261, 54, 210, 10, bitmapBuilder);
                this.DrawText(center + 1, 325, 239, 218, 149, bitmapBuilder);
                this.DrawText(center + 2, 286, 239, 36, 311, bitmapBuilder);

                return bitmapBuilder.ToImage();
            }
        }

        protected override BitmapImage CreateDemoImage()
        {
            return EmbeddedResources.ReadImage(@"Zalbevan.Devices.Zalbevan2Devices.Tool.Wheel.appListDemo.png");
        }

        private void DrawText(Int32 actionIndex, Int32 x, Int32 y, Int32 size, Int32 opacity, BitmapBuilder builder)
        {
            // Out-of-range indices from CreateImage's offsets are dropped here instead of indexing
            // Actions.
            if (actionIndex >= this.Actions.Length)
            {
                return;
            }

            if (actionIndex < 0)
            {
                return;
            }

            var label = this.GetActionDisplayName(this.Actions[actionIndex].ActionString, PluginImageSize.Width90) ?? "";

            label = label.Replace("vol.", "volume");

            builder.DrawText(label, 0, x, 310, y, new BitmapColor(BitmapColor.White, opacity), size, -1);
        }
    }
}
