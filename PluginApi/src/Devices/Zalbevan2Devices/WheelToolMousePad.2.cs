/*
 * Turns the wheel into a mouse pad through NativeMethods. Tap, long press and double tap become
 * left click, right click and left double click. Move deltas move the pointer unscaled, and
 * encoder clicks scroll the mouse wheel. The image is a fixed embedded picture.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    // Mouse adjustments based on touch events.

    public class WheelToolMousePad : WheelTool
    {
        public WheelToolMousePad()
            : base("Mouse Controller Wheel [4800] PREVIEW", "imgMouseWheel")
        {
            // Not locked on start.
            this.LockOnStart = false;
        }

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            switch (deviceTouchEvent.EventType)
            {
                case DeviceTouchEventType.Tap:
                {
                    NativeMethods.MouseClick(MouseButton.Left);
                    break;
                }

                case DeviceTouchEventType.LongPress:
                {
                    NativeMethods.MouseClick(MouseButton.Right);
                    break;
                }

                case DeviceTouchEventType.DoubleTap:
                {
                    NativeMethods.MouseDoubleClick(MouseButton.Left);
                    break;
                }

                case DeviceTouchEventType.Move:
                {
                    // Touch deltas are passed through as they come, with no scaling.
                    NativeMethods.MouseMove(deviceTouchEvent.DeltaX, deviceTouchEvent.DeltaY);
                    break;
                }
            }
        }

        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
            // While Fn is held, encoder turns are ignored entirely.
            if (!deviceEncoderEvent.IsFnPressed())
            {
                NativeMethods.MouseWheelMove(deviceEncoderEvent.Clicks);
            }
        }

        protected override BitmapImage CreateImage()
        {
            return EmbeddedResources.ReadImage(@"Zalbevan.Devices.Zalbevan2Devices.Tool.Wheel.appMouseControllerDemo.png");
        }
    }
}
