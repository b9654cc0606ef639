// Stand-in for the Bluetooth link of the Windows native layer, which is not rebuilt here. It answers as
// a system with no Bluetooth device connected would: nothing connects, disconnects or sends data, and
// Send fails.
namespace Zalbevan
{
    using System;

    /// <summary>
    /// The Bluetooth device link of the native API.
    /// </summary>
    public class NativeBluetooth : INativeBluetooth
    {
        public event EventHandler<NativeBluetoothConnectedEventArgs> Connected;

        public event EventHandler<NativeBluetoothDisconnectedEventArgs> Disconnected;

        public event EventHandler<NativeBluetoothDataReceivedEventArgs> DataReceived;

        public Boolean Send(String bluetoothAddress, Byte[] data)
        {
            Tracer.Warning($"NativeBluetooth: cannot send {data?.Length ?? 0} bytes to {bluetoothAddress}: no Bluetooth device is connected");
            return false;
        }
    }
}
