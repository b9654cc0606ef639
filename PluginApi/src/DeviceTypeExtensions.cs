namespace Zalbevan
{
    using System;

    /// <summary>
    /// Parses device type names and tells device generations and device numbers apart.
    /// </summary>
    public static class DeviceTypeExtensions
    {
        /// <summary>
        /// Parses one DeviceType name, ignoring case ("ocean" and "All" parse). Numbers and
        /// comma-separated lists are not names and give false, as do null and empty text.
        /// </summary>
        public static Boolean TryParseDeviceType(String deviceTypeName, out DeviceType deviceType)
        {
            deviceType = DeviceType.None;
            if (String.IsNullOrEmpty(deviceTypeName))
            {
                return false;
            }

            foreach (var name in Enum.GetNames(typeof(DeviceType)))
            {
                if (name.EqualsNoCase(deviceTypeName.Trim()))
                {
                    deviceType = (DeviceType)Enum.Parse(typeof(DeviceType), name);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True for the newer device generation: MicLogi and every device ordered after it, but not
        /// the Undefined and All markers.
        /// </summary>
        public static Boolean IsZalbevan30(this DeviceType deviceType) => deviceType >= DeviceType.MicLogi && deviceType < DeviceType.Undefined;

        /// <summary>
        /// The 1-based position of the device's flag (Zalbevan1 is 1, Zalbevan1S is 2, Ocean is 13),
        /// which device-specific file names carry. A value that is not exactly one device (None, a
        /// combination, All, Undefined) gives 0.
        /// </summary>
        public static Int32 GetDeviceTypeNumber(this DeviceType deviceType)
        {
            var value = (UInt32)deviceType;
            if (value == 0 || (value & (value - 1)) != 0 || deviceType == DeviceType.Undefined)
            {
                return 0;
            }

            var number = 1;
            while ((value >>= 1) != 0)
            {
                number++;
            }

            return number;
        }
    }
}
