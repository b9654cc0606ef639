/*
 * Square four-slot layout: the hit test splits the display into quadrants at 319 on both axes,
 * numbered clockwise from the top-left to match the non-vertical drawing in the shared base.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    /// <summary>
    /// Represents a 2 × 2 wheel tool in square layout.
    /// </summary>
    public class WheelToolGeneric2x2 : WheelToolGeneric2x2Common
    {
        public WheelToolGeneric2x2()
            : base("UI_Tools_Generic_Generic2x2")
        {
        }

        public WheelToolGeneric2x2(String templateDisplayName)
            : base(templateDisplayName)
        {
        }

        protected override Int32 GetButtonIndex(Int32 x, Int32 y)
        {
            // Bottom half: x = 400, y = 500 gives slot 2 (bottom-right) and x = 100, y = 500 gives
            // slot 3. In the top half, x = 100, y = 100 gives slot 0.
            if (y >= 319)
            {
                if (x >= 319)
                {
                    return 2;
                }
                else
                {
                    return 3;
                }
            }
            else
            {
                return x < 319 == true ? 0 : 1;
            }
        }

        protected override BitmapImage CreateImage()
        {
            return this.CreateImage(false);
        }

        protected override BitmapImage CreateDemoImage()
        {
            return EmbeddedResources.ReadImage("Zalbevan.StreamControllerPlugin.resources.Generic-Generic2x2-square-off_demo.png");
        }
    }
}
