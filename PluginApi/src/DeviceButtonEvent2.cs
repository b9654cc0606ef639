namespace Zalbevan
{
    using System;

    /// <summary>
    /// A button event (press or release) given to ProcessButtonEvent2.
    /// </summary>
    public class DeviceButtonEvent2 : DeviceControlEvent
    {
        public DeviceButtonEventType EventType { get; }

        public DeviceButtonEvent2(DeviceButtonEventType eventType, DeviceControlCode controlCode = DeviceControlCode.Null, Int32 modifierIds = 0)
            : base(controlCode, modifierIds)
        {
            this.EventType = eventType;
        }

        public Boolean IsValid() => this.EventType != DeviceButtonEventType.None;
    }
}
