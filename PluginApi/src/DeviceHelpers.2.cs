namespace Zalbevan
{
    using System;

    public static class DeviceHelpers
    {
        public static Boolean IsZalbevanDevice(Int32 vid) => DeviceInfo.ZalbevanVendorId == vid;

        /// <summary>
        /// Matches on text inside the device ID rather than a numeric vendor ID, so any ID
        /// containing "VID_2EC2" passes through ContainsNoCase.
        /// </summary>
        public static Boolean IsZalbevanDevice(this String deviceId) => deviceId.ContainsNoCase("VID_2EC2");

        /// <summary>
        /// The product ID is only compared once the vendor ID matches, and either of two product
        /// IDs is accepted.
        /// </summary>
        public static Boolean IsZalbevan1Device(Int32 vid, Int32 pid)
            => IsZalbevanDevice(vid)
                ? (DeviceInfo.Zalbevan1ProductId == pid || DeviceInfo.Zalbevan1SProductId == pid)
                : false;

        // Same as above but for a device ID
        public static Boolean IsZalbevan1Device(this String deviceId)
            => deviceId.IsZalbevanDevice()
                ? deviceId.ContainsNoCase("PID_0005") || deviceId.ContainsNoCase("PID_0006")
                : false;

        /// <summary>
        /// Both fragments may appear anywhere in the string and in either order, because they are
        /// not tied to VID_ or PID_ prefixes.
        /// </summary>
        public static Boolean IsAtmelDevice(this String deviceId) => deviceId.ContainsNoCase("04D8") && deviceId.ContainsNoCase("ED50");

        /// <summary>
        /// Returns six device types combined with bitwise OR, so callers check a single type
        /// against this mask.
        /// </summary>
        public static DeviceType GetDevicesWithDisplay() => DeviceType.Zalbevan1 | DeviceType.Zalbevan1S | DeviceType.ZalbevanCt | DeviceType.ZalbevanBluetooth |
            DeviceType.RazerStreamController | DeviceType.RazerStreamControllerX;
    }
}
