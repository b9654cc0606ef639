/*
 * Shared drawing for the four-slot layouts. The vertical (cross) form places icons on the axes 75
 * px from the centre. The square form places them diagonally, 45 px off each axis. Each
 * non-command slot gets a 90° arc in its own quadrant, and subclasses supply the hit test and pick
 * the form.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    /// <summary>
    /// Represents a 2 × 2 wheel tool.
    /// </summary>
    public abstract class WheelToolGeneric2x2Common : WheelToolGeneric
    {
        public WheelToolGeneric2x2Common(String templateDisplayName)
            : base(templateDisplayName, "WheelToolGenericGroupName_2x2", 4)
        {
        }

        protected BitmapImage CreateImage(Boolean isVertical)
        {
            using var builder = this.CreateBitmapBuilder();

            // move to center
            builder.TranslateToCenter();

            builder.Clear(BitmapColor.Black);

            Int32 halfDistance;
            if (isVertical)
            {
                halfDistance = 75;
                // Cross order runs clockwise from the top: slot 0 at the top, 1 on the right, 2 at
                // the bottom, 3 on the left. Their arcs start at 225°, 315°, 45° and 135°.
                this.DrawAction(0, 0, -halfDistance, 225, builder);
                this.DrawAction(1, halfDistance, 0, 315, builder);
                this.DrawAction(2, 0, halfDistance, 45, builder);
                this.DrawAction(3, -halfDistance, 0, 135, builder);
            }
            else
            {
                halfDistance = 45;
                // Square order runs clockwise from the top-left: 0 top-left, 1 top-right, 2
                // bottom-right, 3 bottom-left.
                this.DrawAction(0, -halfDistance, -halfDistance, 180, builder);
                this.DrawAction(1, halfDistance, -halfDistance, 270, builder);
                this.DrawAction(2, halfDistance, halfDistance, 0, builder);
                this.DrawAction(3, -halfDistance, halfDistance, 90, builder);
            }

            return builder.ToImage();
        }

        private void DrawAction(Int32 index, Int32 x, Int32 y, Int32 arcStart, BitmapBuilder builder)
        {
            var action = this.Actions[index];
            // Empty slots draw neither an icon nor an arc.
            if (action.IsNone)
            {
                return;
            }

            // The origin shift is undone right after the icon, so the arc is drawn around the
            // centre.
            builder.Translate(-38, -38);
            using (var image = this.GetActionImage(action.ActionString, PluginImageSize.PluginImageSize60))
            {
                builder.DrawImage(image, x, y, BitmapRotation.Rotation0);
            }
            builder.Translate(38, 38);

            if (!action.IsCommand)
            {
                builder.DrawArc(0, 0, 0x38, arcStart, 90f, this.GetArcColor(action), this.ArcWidth);
            }
        }
    }
}
