/*
 * Wheel tool that drives two configured actions as axes of the touch surface. Encoder clicks go to
 * the Adjustment action. A touch start resets the adjustment and both axis actions, and touch
 * moves send DeltaX to action 0 and negated DeltaY to action 1. UpdateActions reads a ratio per
 * action from the parameters, and ExecuteActionX uses it to scale each move distance. The bitmap
 * shows the two action labels side by side.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    // Adjustment with configurable mapping between encoder input and actions (minimum 2 defined actions).

    public class WheelToolGenericAxes : WheelToolGeneric
    {
        /// <summary>
        /// Parameter names of this tool. The ratio lists hold one entry per line, which is how
        /// GetParameters splits them, so kActionSeparator is a line break.
        /// </summary>
        public const String kIconRepeat = "WheelToolGenericAxes-IconRepeat";

        public const String kActionsRatio = "WheelToolGenericAxes-ActionRatios";

        public const String kAdjustmentRatio = "WheelToolGenericAxes-AdjustmentRatio";

        public const String kActionSeparator = "\n";

        /// <summary>
        /// Parsed from the adjustment-ratio parameter by UpdateActions, falling back to 1.
        /// </summary>
        private Int32 adjustmentRatio;

        /// <summary>
        /// One integer per action, rebuilt by UpdateActions and indexed by ExecuteActionX with 0 or
        /// 1.
        /// </summary>
        private Int32[] actionsRatio;

        protected Int32 AdjustmentRatio
        {
            get => this.adjustmentRatio;
            set => this.adjustmentRatio = value;
        }

        protected Int32[] ActionsRatio
        {
            get => this.actionsRatio;
            set => this.actionsRatio = value;
        }

        public WheelToolGenericAxes()
            : base("Axial Adjustment [4800] PREVIEW", "imgAxialAdjustment", 2)
        {
            // Passes 2 to the base for the two axis actions.
            this.LockOnStart = false;
        }

        public override void SetDefaultParameters(Dictionary<String, String> parameters)
        {
            base.SetDefaultParameters(parameters);

            parameters.Add(WheelToolGenericAxes.kIconRepeat, "Large");
            // Writes "Large" once per action, or once if there are none. Int32.TryParse rejects
            // "Large", so these defaults produce a ratio of 1 for every action.
            parameters.Add(WheelToolGenericAxes.kActionsRatio, String.Join(WheelToolGenericAxes.kActionSeparator, Enumerable.Repeat("Large", this.NumberOfActions > 0 ? this.NumberOfActions : 1)));
        }

        protected override void UpdateActions()
        {
            base.UpdateActions();

            // Get adjustment ratio

            var adjustmentRatio = this.GetParameter(WheelToolGenericAxes.kAdjustmentRatio);

            // A missing or non-numeric value yields 1.
            this.AdjustmentRatio = Int32.TryParse(adjustmentRatio, out var ar) ? ar : 1;

            // Create ratios array.

            this.ActionsRatio = new Int32[this.NumberOfActions];

            // Get action ratios.

            var actionsRatio = this.GetParameters(WheelToolGenericAxes.kActionsRatio, this.NumberOfActions);

            // Extract all ratios from parameters list.

            for (var i = 0; i < this.NumberOfActions; i += 1)
            {
                // Each entry that does not parse as an integer becomes 1, which leaves distances
                // unscaled.
                this.ActionsRatio[i] = Int32.TryParse(actionsRatio[i], out var ratio) ? ratio : 1;
            }
        }

        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
            // Encoder turns act only on Adjustment, never on the axis actions.
            this.ExecuteAction(this.Adjustment, deviceEncoderEvent.Clicks);
        }

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            switch (deviceTouchEvent.EventType)
            {
                // On Touch we reset the adjustment and both axes.

                case DeviceTouchEventType.Start:
                {
                    // The adjustment is reset before the two axes.
                    this.ExecuteResetAction(this.Adjustment);
                    // Actions[0] and Actions[1] are both read here: the tool has one slot per
                    // axis.
                    this.ExecuteResetAction(this.Actions[0]);
                    this.ExecuteResetAction(this.Actions[1]);
                    break;
                }

                // On Move the horizontal distance drives the first axis and the vertical distance the second.

                case DeviceTouchEventType.Move:
                {
                    if (deviceTouchEvent.DeltaX != 0)
                    {
                        // Zero deltas are skipped, so a purely vertical move never touches action
                        // 0.
                        this.ExecuteActionX(0, deviceTouchEvent.DeltaX);
                    }

                    if (deviceTouchEvent.DeltaY != 0)
                    {
                        // Negated so the second axis runs opposite to DeltaY: a DeltaY of -5 sends
                        // +5.
                        this.ExecuteActionX(1, -deviceTouchEvent.DeltaY);
                    }

                    break;
                }
            }
        }

        protected override BitmapImage CreateImage()
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                bitmapBuilder.Clear(BitmapColor.Black);

                // Left label for action 0 at x 24, right label for action 1 at x 325, both at y
                // 239 and size 35.
                this.DrawTexts(0, 24, 239, 35, bitmapBuilder);
                this.DrawTexts(1, 325, 239, 35, bitmapBuilder);

                return bitmapBuilder.ToImage();
            }
        }

        protected override BitmapImage CreateDemoImage()
        {
            return EmbeddedResources.ReadImage(@"Zalbevan.Devices.Zalbevan2Devices.Tool.Wheel.appAxesDemo.png");
        }

        private void ExecuteActionX(Int32 action, Int32 distance)
        {
            var ratio = this.ActionsRatio[action];

            // Ratios above 1 multiply and ratios below -1 divide by their magnitude, while -1, 0
            // and 1 pass the distance through. With ratio 3, a distance of 4 becomes 12. With
            // ratio -3, a distance of 4 becomes 1 and 2 becomes 0, because integer division
            // truncates.
            switch (ratio)
            {
                case > 1:
                {
                    distance *= ratio;

                    break;
                }

                case < -1:
                {
                    distance /= Math.Abs(ratio);

                    break;
                }
            }

            this.ExecuteAction(this.Actions[action], distance);
        }

        private void DrawTexts(Int32 action, Int32 x, Int32 y, Int32 size, BitmapBuilder builder)
        {
            // A null display name becomes an empty label.
            var label = this.GetActionDisplayName(this.Actions[action].ActionString, PluginImageSize.Width90) ?? "";

            label = label.Replace("vol.", "volume");

            builder.DrawText(label, 0, x, 310, y, BitmapColor.White, size, -1);
        }
    }
}
