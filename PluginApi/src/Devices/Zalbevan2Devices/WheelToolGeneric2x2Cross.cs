/*
 * Cross four-slot layout: the hit test takes the angle of the touch point around the display
 * centre and maps it to one of four wedges, top, right, bottom or left. Drawing uses the vertical
 * form of the shared base.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    /// <summary>
    /// Represents a 2 × 2 wheel tool in cross layout.
    /// </summary>
    public class WheelToolGeneric2x2Cross : WheelToolGeneric2x2Common
    {
        public WheelToolGeneric2x2Cross()
            : base("UI_Tools_Generic_Generic2x2Cross")
        {
        }

        public WheelToolGeneric2x2Cross(String templateDisplayName)
            : base(templateDisplayName)
        {
        }

        protected override Int32 GetButtonIndex(Int32 x, Int32 y)
        {
            // The arguments are passed as (dx, dy), so 0° points down and angles grow toward +x.
            // Example: (319, 600) gives 0°, the bottom; (600, 319) gives 90°, the right.
            var rad = Math.Atan2(x - 319, y - 319);
            var deg = rad * 180 / Math.PI;
            // pre-normalize angle before hit test
            for (; deg < 0; deg += 360)
            {
            }
            switch (deg)
            {
                // The top and bottom wedges reach 24.131° either side of 180° and 0°. The right
                // and left wedges take the rest around 90° and 270°.
                case var _ when deg < 24.131:   // Bottom
                    return 2;
                case var _ when deg < 155.869:  // Right
                    return 1;
                case var _ when deg < 204.131:  // Top
                    return 0;
                case var _ when deg < 335.869:  // Left
                    return 3;
                // Angles from 335.869° up to 360° close the bottom wedge on its other side.
                default:                        // Bottom
                    return 2;
            }
        }

        protected override BitmapImage CreateImage()
        {
            return this.CreateImage(true);
        }

        protected override BitmapImage CreateDemoImage()
        {
            return EmbeddedResources.ReadImage("Zalbevan.StreamControllerPlugin.resources.Generic-Generic2x2-cross-off_demo.png");
        }
    }
}
