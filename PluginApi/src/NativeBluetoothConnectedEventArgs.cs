/*
 * Event argument types for native Bluetooth notifications. Each carries the device's Bluetooth
 * address from the shared base. Connect events add a name and a raw signal strength, and data
 * events add the received bytes.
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
        /// Stored exactly as given, with no conversion or range check.
        /// </summary>
        public Int16 RawSignalStrengthInDBm { get; }

        public NativeBluetoothConnectedEventArgs(String bluetoothAddress, String name, Int16 rawSignalStrengthInDBm) : base(bluetoothAddress)
        {
            this.Name = name;
            this.RawSignalStrengthInDBm = rawSignalStrengthInDBm;
        }
    }

    public class NativeBluetoothDisconnectedEventArgs : NativeBluetoothEventArgs
    {
        public NativeBluetoothDisconnectedEventArgs(String bluetoothAddress) : base(bluetoothAddress)
        {
        }
    }

    public class NativeBluetoothDataReceivedEventArgs : NativeBluetoothEventArgs
    {
        public Byte[] Data { get; }

        /// <summary>
        /// The array is kept by reference, so a change made by the sender or by any handler is seen
        /// by every holder.
        /// </summary>
        public NativeBluetoothDataReceivedEventArgs(String bluetoothAddress, Byte[] data) : base(bluetoothAddress) => this.Data = data;
    }
}
