namespace Zalbevan
{
    using System;

    /// <summary>
    /// USB vendor and product ids of the Zalbevan devices; the same numbers DeviceHelpers looks for
    /// in device ids ("VID_2EC2", "PID_0005", "PID_0006").
    /// </summary>
    public static class DeviceInfo
    {
        public const Int32 ZalbevanVendorId = 0x2EC2;

        public const Int32 Zalbevan1ProductId = 0x0005;

        public const Int32 Zalbevan1SProductId = 0x0006;
    }
}
