/*
 * Presents the actions as a scrolling list in which the current adjustment is the selected item.
 * Each pan move shifts the selection by exactly one place, whatever the size of the delta, stops
 * at either end, and then redraws and vibrates. A tap release calls ExecuteResetAction with null.
 * The image draws the selection with up to two neighbors above and below it.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Runtime.CompilerServices;

    public class WheelToolGenericList : WheelToolGeneric
    {
        public WheelToolGenericList() : base("Generic List", Tracing.CreateTraceSource(), 0) { }

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            if (deviceTouchEvent.EventType == DeviceTouchEventType.PanMove)
            {
                var actionIndex = this.GetAdjustmentIndex();
                // A negative DeltaY steps forward; any other value, including 0, steps back.
                var newActionIndex = actionIndex + (deviceTouchEvent.DeltaY < 0 ? 1 : -1);
                // The new index is clamped into the array. For example, at index 0 a positive
                // DeltaY gives -1, which clamps to 0, so nothing changes and there is no redraw or
                // vibration.
                newActionIndex = Math.Min(newActionIndex, this.Actions.Length - 1);
                newActionIndex = Math.Max(newActionIndex, 0);
                if (newActionIndex != actionIndex)
                {
                    // Making the chosen action the adjustment is what changes the selection, since
                    // GetAdjustmentIndex locates it again on the next draw.
                    this.Adjustment = this.Actions[newActionIndex];
                    this.Draw();
                    this.Vibrate();
                }
            }
            else if (deviceTouchEvent.EventType == DeviceTouchEventType.TapRelease)
            {
                this.ExecuteResetAction(null);
            }
        }

        protected override BitmapImage CreateImage()
        {
            Int32 adjustmentIndex;
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                bitmapBuilder.Clear(BitmapColor.Black);
                adjustmentIndex = this.GetAdjustmentIndex();
                // There are five rows, two before and two after the selection. Each row has its
                // own y position, size and alpha.
                DrawAction(adjustmentIndex - 2, 50, 238, 36, 311);
                DrawAction(adjustmentIndex - 1, 24, 238, 218, 149);
                DrawAction(adjustmentIndex, 261, 54, 210, 10);
                DrawAction(adjustmentIndex + 1, 326, 238, 218, 149);
                DrawAction(adjustmentIndex + 2, 286, 238, 36, 311);

                return bitmapBuilder.ToImage();

                void DrawAction(Int32 actionIndex, Int32 imageY, Int32 textWidth, Int32 textHeight, Int32 fontAlpha)
                {
                    // Rows past either end of the list are skipped, so at index 0 only slots 0, 1
                    // and 2 are drawn.
                    if (actionIndex < 0)
                    {
                        return;
                    }
                    if (actionIndex >= this.Actions.Length)
                    {
                        return;
                    }
                    var actionText = this.GetActionDisplayName(this.Actions[actionIndex].ActionString, PluginImageSize.Image40x40) ?? "";
                    // Double spaces collapse to a single space here, so every name stays on one
                    // line.
                    actionText = actionText.Replace("  ", " ");
                    // The last argument of DrawAction sets the alpha of the white text.
                    var color = new BitmapColor(BitmapColor.White, fontAlpha);
                    bitmapBuilder.DrawText(actionText, 0, imageY, 310, textWidth, color, textHeight);
                }
            }
        }

        protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage("WheelToolGenericList.png");
    }
}
