/*
 * Event payloads for native Bluetooth notifications. A shared abstract base holds the device
 * address, and three subclasses add what each notification carries: the name and raw signal
 * strength on connect, nothing more on disconnect, and the received bytes on data.
 */
namespace Zalbevan
{
    using System;

    public abstract class NativeBluetoothEventArgs : EventArgs
    {
        public String BluetoothAddress { get; }

        public NativeBluetoothEventArgs(String bluetoothAddress) => this.BluetoothAddress = bluetoothAddress;
    }

    public class NativeBluetoothConnectedEventArgs : NativeBluetoothEventArgs
    {
        public String Name { get; }

        /// <summary>
        /// This is a signed 16-bit value stored exactly as passed in, so negative dBm readings keep
        /// their sign.
        /// </summary>
        public Int16 RawSignalStrengthInDBm { get; }

        public NativeBluetoothConnectedEventArgs(String bluetoothAddress, String name, Int16 rawSignalStrengthInDBm)
            : base(bluetoothAddress)
        {
            this.Name = name;
            this.RawSignalStrengthInDBm = rawSignalStrengthInDBm;
        }
    }

    public class NativeBluetoothDisconnectedEventArgs : NativeBluetoothEventArgs
    {
        public NativeBluetoothDisconnectedEventArgs(String bluetoothAddress)
            : base(bluetoothAddress)
        {
        }
    }

    public class NativeBluetoothDataReceivedEventArgs : NativeBluetoothEventArgs
    {
        public Byte[] Data { get; }

        public NativeBluetoothDataReceivedEventArgs(String bluetoothAddress, Byte[] data)
            : base(bluetoothAddress) => this.Data = data;
    }
}
