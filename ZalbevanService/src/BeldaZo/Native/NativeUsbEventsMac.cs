/*
 * Watches /dev for created or deleted entries and, on each change, re-reads the IOKit list of USB
 * communication devices and diffs it against the last snapshot, which is kept under a lock. A
 * Created event raises DeviceConnected for added devices, and a Deleted event raises
 * DeviceDisconnected for removed ones. No events fire until StartListening is called, and Dispose
 * stops the watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Zalbevan;
using MonoMac.IOKit;

namespace BeldaZo.Native
{
    public class NativeUsbEventsMac : INativeUsbEvents, IDisposable
    {
        System.IO.FileSystemWatcher fw = null;
        /// <summary>
        /// Filled in the constructor and then replaced on every /dev change, always under
        /// currentDevicesLock.
        /// </summary>
        List<MonoMac.IOKit.USBCommunicationDevice> currentDevices;
        private readonly object currentDevicesLock = new object();

        public NativeUsbEventsMac()
        {
            this.currentDevices = MonoMac.IOKit.SerialPortIOKit.GetUSBCommunicationDevices();
        }

        public NativeUsbEventsProcessEventHandler DeviceConnected { get; set; }
        public NativeUsbEventsProcessEventHandler DeviceDisconnected { get; set; }

        public void Dispose()
        {
            this.StopListening();
        }

        public void StartListening()
        {
            this.fw = new System.IO.FileSystemWatcher("/dev/");
            this.fw.Created += Fw_Created; ;
            this.fw.Deleted += Fw_Deleted;
            this.fw.EnableRaisingEvents = true;
        }

        private void Fw_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            CompareUSBDevices(true);
        }

        private void Fw_Deleted(object sender, System.IO.FileSystemEventArgs e)
        {
            CompareUSBDevices(false);
        }

        private void CompareUSBDevices(bool connect)
        {
            IEnumerable<MonoMac.IOKit.USBCommunicationDevice> newItems;
            lock (this.currentDevicesLock)
            {

                List<MonoMac.IOKit.USBCommunicationDevice> devices = MonoMac.IOKit.SerialPortIOKit.GetUSBCommunicationDevices();
                // The flag sets the direction of the diff. A Created event reports only devices
                // missing from the old snapshot, and a Deleted event reports only devices missing
                // from the new list.
                newItems = connect ? devices.Except(this.currentDevices) : this.currentDevices.Except(devices);

                this.currentDevices = devices;
            }
            // The deferred Except query runs here, outside the lock, over the two list references
            // taken inside it. Handlers therefore never hold the lock.
            foreach (var item in newItems)
            {

                if (connect)
                {
                    DeviceConnected?.Invoke(item.USBDeviceID, item.VendorID, item.ProductID);
                }
                else
                {
                    DeviceDisconnected?.Invoke(item.USBDeviceID, item.VendorID, item.ProductID);
                }

            }
        }

        public void StopListening()
        {
            // This check lets Dispose run before StartListening, or after an earlier stop, without
            // touching a null watcher.
            if (this.fw != null)
            {
                this.fw.Created -= Fw_Created; ;
                this.fw.Deleted -= Fw_Deleted;
                this.fw.EnableRaisingEvents = false;
                this.fw.Dispose();
                this.fw = null;
            }
        }

        /// <summary>
        /// Queries IOKit fresh instead of reading the snapshot, and also fills in the serial port
        /// name, which the events leave out.
        /// </summary>
        public NativeUsbDevice[] GetSerialUsbDevices()
        {
            List<USBCommunicationDevice> currentDevices = MonoMac.IOKit.SerialPortIOKit.GetUSBCommunicationDevices();
            List<NativeUsbDevice> result = new List<NativeUsbDevice>();
            foreach (USBCommunicationDevice device in currentDevices)
            {
                NativeUsbDevice nativeUsbDevice = new NativeUsbDevice();
                nativeUsbDevice.DeviceId = device.USBDeviceID;
                nativeUsbDevice.SerialPortName = device.ComName;
                nativeUsbDevice.Vid = device.VendorID;
                nativeUsbDevice.Pid = device.ProductID;
                result.Add(nativeUsbDevice);
            }
            return result.ToArray();
        }
    }
}
