/*
 * Drives actions from the dial on two axes. Encoder turns go straight to the adjustment action,
 * while horizontal and vertical pan deltas go to actions 0 and 1, scaled by per-action ratios.
 * UpdateActions reads the ratios from parameters, so it must run before any pan event reaches
 * ExecuteActionWithRatio. A tap release resets the adjustment and both axis actions. The image
 * shows the names of actions 0 and 1 as two text blocks.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public class WheelToolGenericAxes : WheelToolGeneric
    {
        /// <summary>
        /// This is 0 when the parameter is absent or not an integer.
        /// </summary>
        protected Int32 AdjustmentRatio { get; set; }
        /// <summary>
        /// There is one ratio per action, indexed like Actions and filled by UpdateActions.
        /// </summary>
        protected Int32[] ActionsRatio { get; set; }

        public WheelToolGenericAxes() : base("Generic Axes (Experimental)", Tracing.CreateTraceSource(), 2) => this.LockOnStart = false;

        public override void SetDefaultParameters(Dictionary<String, String> parameters)
        {
            base.SetDefaultParameters(parameters);
            parameters.Add("WheelToolGenericAxes-Adjustment", "One button action");
            // One default entry is made per action, and at least one even when NumberOfActions is
            // 0, all joined by the parameter separator.
            parameters.Add("WheelToolGenericAxes-Actions", String.Join(BaseFunctionality.ParameterSeparatorString, Enumerable.Repeat("One button action", this.NumberOfActions > 0 ? this.NumberOfActions : 1)));
        }

        protected override void UpdateActions()
        {
            base.UpdateActions();
            // The ratio keys get no defaults in SetDefaultParameters, so a missing value parses to
            // 0, which means no scaling.
            this.AdjustmentRatio = Int32.TryParse(this.GetParameter("WheelToolGenericAxes-AdjustmentRatio", null), out var val) ? val : 0;
            // The loop below reads NumberOfActions entries from this result.
            var actionsRatioString = this.GetParameters("WheelToolGenericAxes-ActionRatios", this.NumberOfActions);
            this.ActionsRatio = new Int32[this.NumberOfActions];
            for (var i = 0; i < this.NumberOfActions; i++)
            {
                this.ActionsRatio[i] = Int32.TryParse(actionsRatioString[i], out val) ? val : 0;
            }
        }

        /// <summary>
        /// Encoder clicks go through without any ratio applied.
        /// </summary>
        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent) => this.ExecuteAction(this.Adjustment, deviceEncoderEvent.Clicks);
        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            switch (deviceTouchEvent.EventType)
            {
                case DeviceTouchEventType.TapRelease:
                    this.ExecuteResetAction(this.Adjustment);
                    // This indexes slots 0 and 1 directly, so it relies on at least two actions
                    // being present.
                    this.ExecuteResetAction(this.Actions[0]);
                    this.ExecuteResetAction(this.Actions[1]);
                    break;
                case DeviceTouchEventType.PanContinue:
                    {
                        if (deviceTouchEvent.DeltaX != 0)
                        {
                            this.ExecuteActionWithRatio(0, deviceTouchEvent.DeltaX);
                        }
                        if (deviceTouchEvent.DeltaY != 0)
                        {
                            // DeltaY is negated, so action 1 receives the vertical movement with
                            // its sign reversed.
                            this.ExecuteActionWithRatio(1, -deviceTouchEvent.DeltaY);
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
                // Action 0's name sits near the top (y 24) and action 1's near the bottom (y 326),
                // both at size 35.
                DrawAction(0, 24, 238, 35);
                DrawAction(1, 326, 238, 35);

                return bitmapBuilder.ToImage();

                void DrawAction(Int32 actionIndex, Int32 imageY, Int32 textWidth, Int32 textFontSize)
                {
                    // A missing display name becomes an empty string.
                    var actionText = this.GetActionDisplayName(this.Actions[actionIndex].ActionString, PluginImageSize.Image40x40) ?? "";
                    // Double spaces in the name become line breaks.
                    actionText = actionText.Replace("  ", "\n");
                    bitmapBuilder.DrawText(actionText, 0, imageY, 310, textWidth, BitmapColor.White, textFontSize);
                }
            }
        }

        protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage("WheelToolGenericAxes.png");

        private void ExecuteActionWithRatio(Int32 actionIndex, Int32 val)
        {
            var actionRatio = this.ActionsRatio[actionIndex];
            // A ratio above 0 multiplies the delta: ratio 3 and delta 4 give 12. A ratio below -1
            // divides with integer truncation: ratio -4 and delta 6 give 1, and delta 3 gives 0.
            // Ratios 0, 1 and -1 leave the delta unchanged.
            switch (actionRatio)
            {
                case > 0:
                    val *= actionRatio;
                    break;
                case < -1:
                    val /= Math.Abs(actionRatio);
                    break;
                default:
                    break;
            }
            // The action still runs when the division has truncated the value to 0.
            this.ExecuteAction(this.Actions[actionIndex], val);
        }
    }
}
