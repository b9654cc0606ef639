namespace Zalbevan
{
    using System;

    /// <summary>
    /// A touch or gesture on a touch surface or wheel; DeltaX and DeltaY are the movement since the
    /// last event, in pixels; X and Y are where on the surface the touch is, which the wheel tools
    /// hit-test to find the tapped segment.
    /// </summary>
    public class DeviceTouchEvent : DeviceControlEvent
    {
        public DeviceTouchEventType EventType { get; }

        public Int32 DeltaX { get; }

        public Int32 DeltaY { get; }

        public Int32 X { get; }

        public Int32 Y { get; }

        public DeviceTouchEvent(DeviceTouchEventType eventType, Int32 deltaX = 0, Int32 deltaY = 0, DeviceControlCode controlCode = DeviceControlCode.Null, Int32 modifierIds = 0, Int32 x = 0, Int32 y = 0)
            : base(controlCode, modifierIds)
        {
            this.EventType = eventType;
            this.DeltaX = deltaX;
            this.DeltaY = deltaY;
            this.X = x;
            this.Y = y;
        }
    }
}
