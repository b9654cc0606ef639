/*
 * A mutable description of a USB device: an id string, a display name, vendor and product ids, and
 * a serial port name. Every property is a plain get/set with no checks, so any field may stay null
 * or zero until it is filled in.
 */
namespace Zalbevan
{
    public class NativeUsbDevice
    {
        private string deviceId;
        private string displayName;
        /// <summary>
        /// Vid and Pid are plain ints, and no setter limits them to the 16-bit range of USB ids.
        /// </summary>
        private int vid;
        private int pid;
        /// <summary>
        /// Stays null unless a port name is assigned.
        /// </summary>
        private string serialPortName;

        public string DeviceId
        {
            get
            {
                return this.deviceId;
            }

            set
            {
                this.deviceId = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }

            set
            {
                this.displayName = value;
            }
        }

        public int Vid
        {
            get
            {
                return this.vid;
            }

            set
            {
                this.vid = value;
            }
        }

        public int Pid
        {
            get
            {
                return this.pid;
            }

            set
            {
                this.pid = value;
            }
        }

        public string SerialPortName
        {
            get
            {
                return this.serialPortName;
            }

            set
            {
                this.serialPortName = value;
            }
        }
    }
}
