namespace Zalbevan
{
    using System;

    /// <summary>
    /// Callback of INativeUsbEvents when a USB serial device is attached or detached.
    /// </summary>
    public delegate void NativeUsbEventsProcessEventHandler(String usbDeviceId, Int32 vendorId, Int32 productId);
}
