namespace Zalbevan
{
    using System;

    /// <summary>
    /// USB serial device arrival and removal.
    /// </summary>
    public interface INativeUsbEvents
    {
        NativeUsbEventsProcessEventHandler DeviceConnected { get; set; }

        NativeUsbEventsProcessEventHandler DeviceDisconnected { get; set; }

        void StartListening();

        void StopListening();

        NativeUsbDevice[] GetSerialUsbDevices();
    }
}
