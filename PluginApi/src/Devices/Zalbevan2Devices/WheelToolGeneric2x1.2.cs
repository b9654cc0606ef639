/*
 * Two-slot wheel tools split at coordinate 319: the nested Horizontal variant picks the slot by x
 * and the Vertical variant by y. Both call the shared CreateImage, which places each action's
 * image 233 from the centre on opposite sides and adds an arc for non-command actions. When
 * useImageForState is set, a click starts a one-shot 1200 ms timer that switches the adjustment to
 * the other slot and redraws. A double-click stops that timer and resets the current adjustment.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Timers;

    using static Wheel;

    public abstract class WheelToolGeneric2x1 : WheelToolGeneric
    {
        private readonly Timer backToPreviousTimer;

        private Boolean useImageForState;

        public WheelToolGeneric2x1(String templateDisplayName) :
            base(templateDisplayName, "Generic 2x1 Tools", numberOfActions: 2)
        {
            this.backToPreviousTimer = new Timer(1200);
            this.backToPreviousTimer.Elapsed += (sender, e) =>
            {
                this.backToPreviousTimer.Stop();
                // If the adjustment matches slot 0 it becomes slot 1; in every other case it
                // becomes slot 0.
                this.Adjustment = this.Adjustment.IsSameAs(this.Actions[0]) ? this.Actions[1] : this.Actions[0];
                this.Draw();
            };
            // With AutoReset off, the timer fires once per Start.
            this.backToPreviousTimer.AutoReset = false;
        }

        protected override void OnButtonClick(Int32 index)
        {
            if (this.useImageForState)
            {
                this.backToPreviousTimer.Start();
            }
            else
            {
                base.OnButtonClick(index);
            }
        }

        protected override void OnButtonDoubleClick(Int32 index)
        {
            if (this.useImageForState)
            {
                this.backToPreviousTimer.Stop();
                this.ExecuteResetAction(this.Adjustment);
            }
            else
            {
                base.OnButtonDoubleClick(index);
            }
        }

        public class WheelToolGeneric2x1Horizontal : WheelToolGeneric2x1
        {
            public WheelToolGeneric2x1Horizontal() : base(templateDisplayName: "Wheel - Generic 2x1 Horizontal")
            {
            }

            public WheelToolGeneric2x1Horizontal(String templateDisplayName) : base(templateDisplayName)
            {
            }

            /// <summary>
            /// For example, x = 100 gives slot 0 (left) and x = 319 or more gives slot 1 (right).
            /// </summary>
            protected override Int32 GetButtonIndex(Int32 x, Int32 y) => x < 319 ? 0 : 1;

            protected override BitmapImage CreateImage() => base.CreateImage(false);

            protected override BitmapImage CreateDemoImage()
                => EmbeddedResources.ReadImage("PluginApi.Resources.Zalbevan2.WheelToolGeneric2x1Horizontal.png");
        }

        public class WheelToolGeneric2x1Vertical : WheelToolGeneric2x1
        {
            public WheelToolGeneric2x1Vertical() : base(templateDisplayName: "Wheel - Generic 2x1 Vertical")
            {
            }

            public WheelToolGeneric2x1Vertical(String templateDisplayName) : base(templateDisplayName)
            {
            }

            protected override Int32 GetButtonIndex(Int32 x, Int32 y) => y < 319 ? 0 : 1;

            protected override BitmapImage CreateImage() => base.CreateImage(true);

            protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage("PluginApi.Resources.Zalbevan2.WheelToolGeneric2x1Vertical.png");
        }

        protected BitmapImage CreateImage(Boolean isVertical)
        {
            using (var bb = this.CreateBitmapBuilder())
            {
                bb.TranslateToCenter();
                bb.Clear(BitmapColor.Black);

                if (isVertical)
                {
                    // Vertical layout puts slot 0 above the centre and slot 1 below it; the arc
                    // angles 55 and 235 are 180 apart to match.
                    this.DrawAction(0, 0, -233, 55f, bb);
                    this.DrawAction(1, 0, 233, 235f, bb);
                }
                else
                {
                    this.DrawAction(0, -233, 0, 125f, bb);
                    this.DrawAction(1, 233, 0, 305f, bb);
                }

                return bb.ToImage();
            }
        }

        private void DrawAction(Int32 actionIndex, Int32 x, Int32 y, Single angle, BitmapBuilder bb)
        {
            var action = this.Actions[actionIndex];
            // Only slots with a null string are skipped; a NoAction string is still drawn.
            if (action?.ActionString == null)
            {
                return;
            }

            // The image is raised by 10 and the translation is undone afterwards, so the arc uses
            // the unshifted centre.
            bb.Translate(0, -10);
            using (var image = this.GetActionImage(action.ActionString, PluginImageSize.Width90))
            {
                bb.DrawImage(image, x, y, BitmapRotation.Deg0);
            }

            bb.Translate(0, 10);

            // Command actions, including unresolved ones, show only their image and no arc.
            if (action.IsCommand)
            {
                return;
            }

            bb.DrawArc(0, 0, 318, angle, 50, this.GetArcColor(action), this.ArcWidth);
        }
    }
}
