/*
 * Makes the dial act as a mouse. A tap press sends a left click and a long press a right click.
 * A continued pan moves the pointer by the touch deltas, and a double-tap release sends a left
 * double click. Encoder turns scroll the wheel by the number of clicks.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    public class WheelToolMousePad : WheelTool
    {
        public WheelToolMousePad() : base("Mouse, with scroll & zoom", Tracing.CreateTraceSource()) => this.LockOnStart = false;

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            switch (deviceTouchEvent.EventType)
            {
                case DeviceTouchEventType.TapPress:
                    NativeMethods.MouseClick(MouseButton.Left);
                    break;
                case DeviceTouchEventType.LongPress:
                    NativeMethods.MouseClick(MouseButton.Right);
                    break;
                case DeviceTouchEventType.PanContinue:
                    NativeMethods.MouseMove(deviceTouchEvent.DeltaX, deviceTouchEvent.DeltaY);
                    break;
                case DeviceTouchEventType.DoubleTapRelease:
                    NativeMethods.MouseDoubleClick(MouseButton.Left);
                    break;
            }
        }

        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
            // Turns made while Fn is held are ignored here.
            if (!deviceEncoderEvent.IsFnPressed())
            {
                NativeMethods.MouseWheelMove(deviceEncoderEvent.Clicks);
            }
        }

        /// <summary>
        /// The image is a fixed embedded picture with no per-state drawing.
        /// </summary>
        protected override BitmapImage CreateImage() => EmbeddedResources.ReadImage("WheelToolMousePad.png");
    }
}
