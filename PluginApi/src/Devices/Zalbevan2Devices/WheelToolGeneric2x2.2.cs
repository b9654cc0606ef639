/*
 * Four-slot wheel tools. WheelToolGeneric2x2Common draws each slot's image, with a 40-unit arc for
 * non-command actions, either at the four diagonal corners (offset 223) or at top, right, bottom
 * and left (offset 265). WheelToolGeneric2x2 uses the diagonal layout and maps touches by quadrant
 * split at 319.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    using static Wheel;

    public abstract class WheelToolGeneric2x2Common : WheelToolGeneric
    {
        public WheelToolGeneric2x2Common(String templateDisplayName)
            : base(templateDisplayName, "Generic 2x2 Tools", numberOfActions: 4)
        {
        }

        protected BitmapImage CreateImage(Boolean isVertical)
        {
            Int32 arcOffset;
            using (var bb = this.CreateBitmapBuilder())
            {
                bb.TranslateToCenter();
                bb.Clear(BitmapColor.Black);

                if (!isVertical)
                {
                    arcOffset = 223;
                    // Slots run clockwise from top-left: 0 top-left, 1 top-right, 2 bottom-right,
                    // 3 bottom-left, matching WheelToolGeneric2x2.GetButtonIndex.
                    this.DrawAction(0, -arcOffset, -arcOffset, 305f, bb);
                    this.DrawAction(1, arcOffset, -arcOffset, 45f, bb);
                    this.DrawAction(2, arcOffset, arcOffset, 0.0f, bb);
                    this.DrawAction(3, -arcOffset, arcOffset, 260f, bb);
                }
                else
                {
                    arcOffset = 265;
                    // Cross layout: 0 top, 1 right, 2 bottom, 3 left.
                    this.DrawAction(0, 0, -arcOffset, 130f, bb);
                    this.DrawAction(1, arcOffset, 0, 315f, bb);
                    this.DrawAction(2, 0, arcOffset, 223f, bb);
                    this.DrawAction(3, -arcOffset, 0, 50f, bb);
                }

                return bb.ToImage();
            }
        }

        private void DrawAction(Int32 actionIndex, Int32 x, Int32 y, Single angle, BitmapBuilder bb)
        {
            var action = this.Actions[actionIndex];
            // Here a slot holding NoAction draws nothing at all.
            if (action.IsNone)
            {
                return;
            }

            // The image is offset by -11,-11 and restored before the arc, so the arc stays
            // centred.
            bb.Translate(-11, -11);
            using (var image = this.GetActionImage(action.ActionString, PluginImageSize.Width90))
            {
                bb.DrawImage(image, x, y, BitmapRotation.Deg0);
            }

            bb.Translate(11, 11);
            if (!action.IsCommand)
            {
                bb.DrawArc(0, 0, 318, angle, 40, this.GetArcColor(action), this.ArcWidth);
            }
        }
    }

    public class WheelToolGeneric2x2 : WheelToolGeneric2x2Common
    {
        public WheelToolGeneric2x2() : base("Wheel - Generic 2x2")
        {
        }

        public WheelToolGeneric2x2(String templateDisplayName)
            : base(templateDisplayName)
        {
        }

        protected override Int32 GetButtonIndex(Int32 x, Int32 y)
        {
            // For example, (100, 500) is below and left of 319, so it gives slot 3, bottom-left.
            if (y < 319)
            {
                return x < 319 ? 0 : 1;
            }

            if (x < 319)
            {
                return 3;
            }

            return 2;
        }

        protected override BitmapImage CreateImage() => base.CreateImage(false);

        protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage(
            "PluginApi.Resources.Zalbevan2.WheelToolGeneric2x2.png");
    }
}
