namespace Zalbevan
{
    using System;

    /// <summary>
    /// A Bluetooth device link.
    /// </summary>
    public interface INativeBluetooth
    {
        event EventHandler<NativeBluetoothConnectedEventArgs> Connected;

        event EventHandler<NativeBluetoothDisconnectedEventArgs> Disconnected;

        event EventHandler<NativeBluetoothDataReceivedEventArgs> DataReceived;

        Boolean Send(String bluetoothAddress, Byte[] data);
    }
}
