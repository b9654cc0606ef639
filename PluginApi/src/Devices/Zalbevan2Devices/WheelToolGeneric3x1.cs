/*
 * Draws a three-area dial screen in a horizontal or vertical layout and maps a touch point to one
 * of the three action slots. CreateImage(Boolean) clears a black canvas with the origin at its
 * center, then calls DrawAction for slots 0, 1 and 2, passing each slot's image position and arc
 * start angle. DrawAction draws the slot's 40x40 action image, then a colored arc, unless the
 * action is a command. The nested subclasses fix the orientation and the touch thresholds, and
 * supply a demo image.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Runtime.CompilerServices;

    public abstract class WheelToolGeneric3x1 : WheelToolGeneric
    {
        public WheelToolGeneric3x1(String templateDisplayName) : base(templateDisplayName, Tracing.CreateTraceSource(), 3) { }

        protected BitmapImage CreateImage(Boolean isVertical)
        {
            //
            // Draw action images and arcs
            //
            BitmapImage image;
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                // The origin moves to the center so that DrawAction's arcs, drawn around (0, 0),
                // wrap around the round display.
                bitmapBuilder.TranslateToCenter();
                bitmapBuilder.Clear(BitmapColor.Black);
                if (isVertical)
                {
                    // Vertical places the images along y and horizontal along x. The middle slot's
                    // angle of 0 is never read, because DrawAction gives slot 1 two fixed arcs
                    // instead.
                    this.DrawAction(0, 0, 325, 226.0f, isVertical, bitmapBuilder);
                    this.DrawAction(1, 0, 0, 0.0f, isVertical, bitmapBuilder);
                    this.DrawAction(2, 0, 25, 46.0f, isVertical, bitmapBuilder);
                }
                else
                {
                    this.DrawAction(0, 325, 0, 136.0f, isVertical, bitmapBuilder);
                    this.DrawAction(1, 0, 0, 0.0f, isVertical, bitmapBuilder);
                    this.DrawAction(2, 25, 0, 316.0f, isVertical, bitmapBuilder);
                }
                image = bitmapBuilder.ToImage();
            }

            return image;
        }

        private void DrawAction(Int32 actionIndex, Int32 imageX, Int32 imageY, Single startAngle, Boolean isVertical, BitmapBuilder bitmapBuilder)
        {
            // An empty slot draws neither an image nor an arc.
            if (this.Actions[actionIndex] == null)
            {
                return;
            }
            var colorActive = BitmapColor.Black;
            // Action images
            bitmapBuilder.Translate(24.0f, 24.0f);
            // The using block disposes the action image as soon as it has been drawn.
            using (var actionImage = this.GetActionImage(this.Actions[actionIndex].ActionString, PluginImageSize.Image40x40))
            {
                bitmapBuilder.DrawImage(actionImage, imageX, imageY);
            }
            bitmapBuilder.Translate(-24.0f, -24.0f);
            // Action arc
            if (this.Actions[actionIndex].IsCommand)
            {
                // Commands are disabled
                return;
            }
            // Commands have already returned above, so only adjustable actions reach this point
            // and get a colored arc.
            colorActive = this.GetArcColor(this.Actions[actionIndex]);
            if (isVertical)
            {
                // Each arc sweeps 88 degrees, so four arcs ring the dial with 2-degree gaps. In
                // vertical, slot 2 covers 46 to 134, slot 1 covers 136 to 224, slot 0 covers 226
                // to 314, and slot 1 again covers 316 to 44.
                if (1 == actionIndex)
                {
                    bitmapBuilder.DrawArc(0, 0, 318, 316.0f, 88.0f, colorActive, this.ArcWidth);
                    bitmapBuilder.DrawArc(0, 0, 318, 136.0f, 88.0f, colorActive, this.ArcWidth);
                }
                else
                {
                    bitmapBuilder.DrawArc(0, 0, 318, startAngle, 88.0f, colorActive, this.ArcWidth);
                }
                return;
            }
            // Horizontal turns the ring by 90 degrees: slot 0 starts at 136, slot 2 at 316, and
            // the middle slot takes 226 and 46.
            if (1 == actionIndex)
            {
                bitmapBuilder.DrawArc(0, 0, 318, 226.0f, 88.0f, colorActive, this.ArcWidth);
                bitmapBuilder.DrawArc(0, 0, 318, 46.0f, 88.0f, colorActive, this.ArcWidth);
            }
            else
            {
                bitmapBuilder.DrawArc(0, 0, 318, startAngle, 88.0f, colorActive, this.ArcWidth);
            }

        }

        public class WheelToolGeneric3x1Horizontal : WheelToolGeneric3x1
        {
            public WheelToolGeneric3x1Horizontal() : base("Generic 1x3 (Horizontal)") { }
            public WheelToolGeneric3x1Horizontal(String templateDisplayName) : base(templateDisplayName) { }
            /// <summary>
            /// Only x decides the slot: below 25 gives 0, 25 to 293 gives 1, and 294 or more gives
            /// 2. For example, x = 300 selects slot 2.
            /// </summary>
            protected override Int32 GetButtonIndex(Int32 x, Int32 y) => x >= 25
                ? x >= 294 ? 2 : 1
                : 0;
            protected override BitmapImage CreateImage() => this.CreateImage(false);
            protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage("Horizontal.png");
        }

        public class WheelToolGeneric3x1Vertical : WheelToolGeneric3x1
        {
            public WheelToolGeneric3x1Vertical() : base("Generic 1x3 (Vertical)") { }
            public WheelToolGeneric3x1Vertical(String templateDisplayName) : base(templateDisplayName) { }
            /// <summary>
            /// This is the same split as the horizontal variant, but on y, and x is ignored.
            /// </summary>
            protected override Int32 GetButtonIndex(Int32 x, Int32 y) => y >= 25
                ? y >= 294 ? 2 : 1
                : 0;
            protected override BitmapImage CreateImage() => this.CreateImage(true);
            protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage("Vertical.png");
        }
    }
}
