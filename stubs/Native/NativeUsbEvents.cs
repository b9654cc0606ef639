// Stand-in for the USB device notifications of the Windows native layer, which is not rebuilt here. It
// answers as a system without USB serial devices would: the device list is empty, and while it listens
// no device connects or disconnects.
namespace Zalbevan
{
    using System;

    /// <summary>
    /// USB serial device arrival and removal of the native API.
    /// </summary>
    public class NativeUsbEvents : INativeUsbEvents
    {
        public NativeUsbEventsProcessEventHandler DeviceConnected { get; set; }

        public NativeUsbEventsProcessEventHandler DeviceDisconnected { get; set; }

        public void StartListening() => Tracer.Trace("NativeUsbEvents: listening for USB serial devices");

        public void StopListening() => Tracer.Trace("NativeUsbEvents: no longer listening for USB serial devices");

        public NativeUsbDevice[] GetSerialUsbDevices() => Array.Empty<NativeUsbDevice>();
    }
}
