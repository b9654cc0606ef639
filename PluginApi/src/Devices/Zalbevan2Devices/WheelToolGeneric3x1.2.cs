/*
 * Abstract base for wheel tools split into three touch areas. It passes "3x1" and an area count of
 * 3 to the base constructor. The horizontal and vertical nested subclasses differ in which touch
 * coordinate picks the area and in which flag they pass to the shared CreateImage(Boolean). That
 * method clears a centred bitmap and lets DrawArea paint each of the three actions as an icon plus
 * arc. Demo pictures are loaded from embedded resources.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    // The base class for 3x1 tools.

    public abstract class WheelToolGeneric3x1 : WheelToolGeneric
    {
        public WheelToolGeneric3x1(String templateDisplayName)
            : base(templateDisplayName, "3x1", 3)
        {
        }

        public class WheelToolGeneric3x1Horizontal : WheelToolGeneric3x1
        {
            public WheelToolGeneric3x1Horizontal()
                : base("3x1Generic Horizontal (4800) PREVIEW")
            {
            }

            public WheelToolGeneric3x1Horizontal(String templateDisplayName)
                : base(templateDisplayName)
            {
            }

            // Return (axis) index of the active area based on the coordinates within the bitmap.

            protected override Int32 GetButtonIndex(Int32 x, Int32 y)
            {
                // Only x matters here. The cut points are 369 and 587, so x = 400 gives area 1 and
                // x = 600 gives area 2.
                if (x < 359 + 10)
                {
                    return 0;
                }
                else if (x < 288 + 289 + 10)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }

            protected override BitmapImage CreateImage()
            {
                // False selects the horizontal layout: outer icons offset along x and a middle arc
                // pair at 162 and 342 degrees.
                return this.CreateImage(false);
            }

            protected override BitmapImage CreateDemoImage()
            {
                return EmbeddedResources.ReadImage(@"Zalbevan.Devices.Zalbevan2Devices.Tool.Wheel3x1.appGeneric3x1Hdemo.png");
            }
        }

        public class WheelToolGeneric3x1Vertical : WheelToolGeneric3x1
        {
            public WheelToolGeneric3x1Vertical()
                : base("3x1Generic Vertical (4800)")
            {
            }

            public WheelToolGeneric3x1Vertical(String templateDisplayName)
                : base(templateDisplayName)
            {
            }

            // Return (axis) index of the active area based on the coordinates within the bitmap.

            protected override Int32 GetButtonIndex(Int32 x, Int32 y)
            {
                // Same cut points as the horizontal tool but on y, so y = 370 gives area 1 and x
                // is ignored.
                if (y < 359 + 10)
                {
                    return 0;
                }
                else if (y < 288 + 289 + 10)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }

            protected override BitmapImage CreateImage()
            {
                // True selects the vertical layout: outer icons offset along y and a middle arc
                // pair at 72 and 252 degrees.
                return this.CreateImage(true);
            }

            protected override BitmapImage CreateDemoImage()
            {
                return EmbeddedResources.ReadImage(@"Zalbevan.Devices.Zalbevan2Devices.Tool.Wheel3x1.appGeneric3x1Vdemo.png");
            }
        }

        // Create image for a slider wheel. This code is the same for vertical and horizontal cases so we put it into a base class.

        protected BitmapImage CreateImage(Boolean isVertical)
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                // DrawArea draws icons and arcs relative to (0, 0), so the origin must be moved to
                // the centre before any area is drawn.
                bitmapBuilder.TranslateToCenter();

                bitmapBuilder.Clear(BitmapColor.Black);

                if (isVertical)
                {
                    // Area 0 sits 324 along the layout axis and area 2 at 25, each with its own
                    // start angle, while area 1 stays at the origin.
                    this.DrawArea(0, 0, 324, 35.0f, isVertical, bitmapBuilder);
                    this.DrawArea(1, 0, 0, 3.0f, isVertical, bitmapBuilder);
                    this.DrawArea(2, 0, 25, 36.0f, isVertical, bitmapBuilder);
                }
                else
                {
                    this.DrawArea(0, 324, 0, 37.0f, isVertical, bitmapBuilder);
                    this.DrawArea(1, 0, 0, 3.0f, isVertical, bitmapBuilder);
                    this.DrawArea(2, 25, 0, 38.0f, isVertical, bitmapBuilder);
                }

                return bitmapBuilder.ToImage();
            }
        }

        // Draw an icon of a single axis.

        private void DrawArea(Int32 axis, Int32 x, Int32 y, Single startAngle, Boolean isVertical, BitmapBuilder builder)
        {
            // An empty action slot draws nothing at all, neither icon nor arc.
            var actualAction = this.Actions[axis];
            if (actualAction == null)
            {
                return;
            }

            // Draw icon.

            builder.Translate(12, 12);

            using (BitmapImage icon = this.GetActionImage(actualAction.ActionString, PluginImageSize.Width90))
            {
                builder.DrawImage(icon, x, y);
            }

            // This undoes the earlier 12,12 shift so the arcs and the next area's icon use the
            // unshifted origin; without it the offsets would pile up across the three calls.
            builder.Translate(-12, -12);

            // Draw arc.

            if (actualAction.IsCommand)
            {
                // Command actions show only their icon, with no arc.
                return;
            }

            var colour = this.GetArcColor(actualAction);

            if (axis != 1)
            {
                // Outer areas get one 72-degree arc sweeping backwards from startAngle, for
                // example 35 down to -37 for vertical area 0.
                builder.DrawArc(0, 0, 295, startAngle, -72.0f, colour, this.ArcWidth);
            }
            else if (isVertical)
            {
                // The middle area gets two 36-degree arcs 180 degrees apart, one on each side of
                // the wheel.
                builder.DrawArc(0, 0, 295, 72.0f, 36.0f, colour, this.ArcWidth);
                builder.DrawArc(0, 0, 295, 252.0f, 36.0f, colour, this.ArcWidth);
            }
            else
            {
                builder.DrawArc(0, 0, 295, 162.0f, 36.0f, colour, this.ArcWidth);
                builder.DrawArc(0, 0, 295, 342.0f, 36.0f, colour, this.ArcWidth);
            }
        }
    }
}
