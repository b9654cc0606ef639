namespace Zalbevan
{
    using System;

    /// <summary>
    /// The hardware families an action, parameter or page supports; bit flags, tested with
    /// (SupportedDevices & deviceType) == deviceType.
    /// </summary>
    [Flags]
    public enum DeviceType : UInt32
    {
        /// <summary>The default value: no device, and "not tied to one device" in ZalbevanDeviceAttribute.</summary>
        Unknown = 0,
        None = 0,
        Zalbevan1 = 0x00000001,
        Zalbevan1S = 0x00000002,
        ZalbevanCt = 0x00000004,
        Zalbevan2 = 0x00000008,
        ZalbevanBluetooth = 0x00000010,
        DialPad = 0x00000020,
        MuteBox = 0x00000040,
        RazerStreamController = 0x00000080,
        RazerStreamControllerX = 0x00000100,
        MXKeypad = 0x00000200,
        /// <summary>Devices from here on are ordered after the older ones (Plugin compares against it).</summary>
        MicLogi = 0x00000400,
        MiraBox = 0x00000800,
        Ocean = 0x00001000,
        External = 0x00002000,
        /// <summary>The result of a device list that names no valid device.</summary>
        Undefined = 0x40000000,
        /// <summary>Every device; the largest value, and what a missing XML attribute reads as.</summary>
        All = UInt32.MaxValue,
    }
}
