namespace Zalbevan
{
    using System;

    /// <summary>
    /// A dial or encoder rotation; Clicks is the signed tick count (negative turns left).
    /// </summary>
    public class DeviceEncoderEvent : DeviceControlEvent
    {
        public Int32 Clicks { get; }

        public DeviceEncoderEvent(Int32 clicks, DeviceControlCode controlCode = DeviceControlCode.Null, Int32 modifierIds = 0)
            : base(controlCode, modifierIds)
        {
            this.Clicks = clicks;
        }
    }
}
