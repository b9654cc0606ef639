namespace Zalbevan
{
    using System;

    /// <summary>
    /// What every event of a device control carries: the control it came from and the modifiers
    /// held with it; a positive ModifierIds means Fn is held.
    /// </summary>
    public class DeviceControlEvent
    {
        public DeviceControlCode ControlCode { get; }

        public Int32 ModifierIds { get; }

        public DeviceControlEvent(DeviceControlCode controlCode, Int32 modifierIds)
        {
            this.ControlCode = controlCode;
            this.ModifierIds = modifierIds;
        }
    }
}
