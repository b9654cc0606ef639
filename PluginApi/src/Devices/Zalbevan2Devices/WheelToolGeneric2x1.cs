/*
 * Two-slot layouts, split left and right or top and bottom, with slot 0 always on the left or top.
 * A one-shot timer toggles Adjustment between the two slots when it fires. A double tap stops the
 * timer so that only a reset happens. Both taps defer to the base handling unless timerRunning is
 * set. The image draws each slot's icon 75 px from the centre, on opposite sides, with a
 * half-circle arc on its side.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Timers;

    /// <summary>
    /// Represents a 2 × 1 wheel tool.
    /// </summary>
    public abstract class WheelToolGeneric2x1 : WheelToolGeneric
    {
        /// <summary>
        /// One-shot timer with an interval of 0x150 milliseconds.
        /// </summary>
        private readonly System.Timers.Timer actionDoubleClickTimer;
        private Boolean timerRunning;

        public WheelToolGeneric2x1(String templateDisplayName)
            : base(templateDisplayName, "WheelToolGenericGroupName_2x1", 2)
        {
            this.actionDoubleClickTimer = new(0x150);
            // With AutoReset off, each Start produces at most one Elapsed call.
            this.actionDoubleClickTimer.AutoReset = false;
            this.actionDoubleClickTimer.Elapsed += this.OnActionDoubleClickTimerElapsed;
        }

        private void OnActionDoubleClickTimerElapsed(Object sender, ElapsedEventArgs eventArgs)
        {
            this.actionDoubleClickTimer.Stop();

            // Toggles the selection: if the Adjustment is slot 0 it becomes slot 1, otherwise it
            // becomes slot 0, including when it matches neither slot.
            this.Adjustment = this.Adjustment.IsSameAs(this.Actions[0]) ? this.Actions[1] : this.Actions[0];
            this.Draw();
        }

        protected override void OnButtonClick(Int32 index)
        {
            if (!this.timerRunning)
            {
                base.OnButtonClick(index);
                return;
            }

            // A single tap only starts the countdown; the switch happens when the timer elapses.
            this.actionDoubleClickTimer.Start();
        }

        protected override void OnButtonDoubleClick(Int32 index)
        {
            if (!this.timerRunning)
            {
                base.OnButtonDoubleClick(index);
                return;
            }

            // Stopping first cancels a pending switch, so a double tap resets without changing the
            // selection.
            this.actionDoubleClickTimer.Stop();
            this.ExecuteResetAction(this.Adjustment);
        }

        protected BitmapImage CreateImage(Boolean isVertical)
        {
            using var builder = this.CreateBitmapBuilder();

            // move to center
            builder.TranslateToCenter();

            builder.Clear(BitmapColor.Black);

            if (isVertical)
            {
                // Vertical layout: slot 0 sits above the centre with its arc starting at 180°, and
                // slot 1 sits below with its arc starting at 0°. Each arc spans 180°.
                this.DrawAction(0, 0, -75, 180f, builder);
                this.DrawAction(1, 0, 75, 0f, builder);
            }
            else
            {
                // Horizontal layout: slot 0 on the left with its arc starting at 90°, slot 1 on
                // the right with its arc starting at 270°.
                this.DrawAction(0, -75, 0, 90f, builder);
                this.DrawAction(1, 75, 0, 270f, builder);
            }

            return builder.ToImage();
        }

        private void DrawAction(Int32 index, Int32 x, Int32 y, Single arcPosition, BitmapBuilder builder)
        {
            var action = this.Actions[index];
            if (action == null)
            {
                return;
            }

            // Padding slots built from null have no string to draw, so they are skipped.
            if (action.ActionString == null)
            {
                return;
            }

            // Shifts the origin only around the icon draw and restores it afterwards, so the arc
            // below is still centred.
            builder.Translate(-36, -36);
            using (var image = this.GetActionImage(action.ActionString, PluginImageSize.PluginImageSize60))
            {
                builder.DrawImage(image, x, y, BitmapRotation.Rotation0);
            }
            builder.Translate(36, 36);

            // Commands cannot be selected for adjustment, so they get no arc.
            if (action.IsCommand)
            {
                return;
            }

            builder.DrawArc(0, 0, 0x38, arcPosition, 180f, this.GetArcColor(action), this.ArcWidth);
        }

        #region 2 × 1 Horizontal

        public class WheelToolGeneric2x1Horizontal : WheelToolGeneric2x1
        {
            public WheelToolGeneric2x1Horizontal()
                : base("UI_Tools_Generic_Generic2x1Horizontal")
            {
            }

            public WheelToolGeneric2x1Horizontal(String templateDisplayName)
                : base(templateDisplayName)
            {
            }

            protected override Int32 GetButtonIndex(Int32 x, Int32 y)
            {
                // Splits at x = 319: x = 100 gives slot 0 (left) and x = 400 gives slot 1 (right).
                return x < 319 == true ? 0 : 1;
            }

            protected override BitmapImage CreateImage()
            {
                return this.CreateImage(false);
            }

            protected override BitmapImage CreateDemoImage()
            {
                return EmbeddedResources.ReadImage("Zalbevan.StreamControllerPlugin.resources.Generic-Generic2x1-horizontal-off_demo.png");
            }
        }

        #endregion

        #region 2 × 1 Vertical

        public class WheelToolGeneric2x1Vertical : WheelToolGeneric2x1
        {
            public WheelToolGeneric2x1Vertical()
                : base("UI_Tools_Generic_Generic2x1Vertical")
            {
            }

            public WheelToolGeneric2x1Vertical(String templateDisplayName)
                : base(templateDisplayName)
            {
            }

            protected override Int32 GetButtonIndex(Int32 x, Int32 y)
            {
                // Splits at y = 319: a point above that line is slot 0, a point on or below it is
                // slot 1.
                return y < 319 == true ? 0 : 1;
            }

            protected override BitmapImage CreateImage()
            {
                return this.CreateImage(true);
            }

            protected override BitmapImage CreateDemoImage()
            {
                return EmbeddedResources.ReadImage("Zalbevan.StreamControllerPlugin.resources.Generic-Generic2x1-vertical-off_demo.png");
            }
        }

        #endregion
    }
}
