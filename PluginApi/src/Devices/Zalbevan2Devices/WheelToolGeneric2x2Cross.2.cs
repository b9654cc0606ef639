/*
 * Cross-shaped four-slot tool that uses the top, right, bottom and left layout of the shared
 * CreateImage and picks a slot from the touch angle around (319, 319).
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    public class WheelToolGeneric2x2Cross : WheelToolGeneric2x2Common
    {
        public WheelToolGeneric2x2Cross() : base("Wheel - Generic 2x2 Cross")
        {
        }

        public WheelToolGeneric2x2Cross(String templateDisplayName)
            : base(templateDisplayName)
        {
        }

        protected override Int32 GetButtonIndex(Int32 x, Int32 y)
        {
            // Atan2(dx, dy) measures from straight down toward +x. For example, (319, 600) gives
            // 0° and slot 2, (600, 319) gives 90° and slot 1, (319, 0) gives 180° and slot 0, and
            // (0, 319) gives -90°, which becomes 270° and slot 3.
            var angle = Math.Atan2(x - 319, y - 319) * 180.0 / Math.PI;
            while (angle < 0)
            {
                angle += 360;
            }

            if (angle < 45)
            {
                return 2;
            }

            if (angle < 135)
            {
                return 1;
            }

            if (angle < 225)
            {
                return 0;
            }

            if (angle < 315)
            {
                return 3;
            }

            return 2;
        }

        protected override BitmapImage CreateImage() => base.CreateImage(true);

        protected override BitmapImage CreateDemoImage()
            => EmbeddedResources.ReadImage("PluginApi.Resources.Zalbevan2.WheelToolGeneric2x2Cross.png");
    }
}
