namespace Zalbevan
{
    using System;

    /// <summary>
    /// The older button event that the legacy ProcessButtonEvent handlers get, built from a
    /// DeviceButtonEvent2; a null event gives an event of type None.
    /// </summary>
    public class DeviceButtonEvent : DeviceControlEvent
    {
        public DeviceButtonEventType EventType { get; }

        public Boolean IsPressed => this.EventType == DeviceButtonEventType.Press;

        public DeviceButtonEvent(DeviceButtonEvent2 deviceButtonEvent)
            : base(deviceButtonEvent?.ControlCode ?? DeviceControlCode.Null, deviceButtonEvent?.ModifierIds ?? 0)
        {
            this.EventType = deviceButtonEvent?.EventType ?? DeviceButtonEventType.None;
        }
    }
}
