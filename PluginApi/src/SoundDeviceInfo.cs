/*
 * An immutable pair holding a sound device's display name and its identifier.
 */
namespace Zalbevan
{
    public class SoundDeviceInfo
    {
        private readonly string displayName;
        private readonly string deviceIdentifier;

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
        }

        public string DeviceIdentifier
        {
            get
            {
                return this.deviceIdentifier;
            }
        }

        /// <summary>
        /// The deviceName parameter becomes DisplayName. Both values are stored unchecked,
        /// including null.
        /// </summary>
        public SoundDeviceInfo(string deviceName, string deviceIdentifier)
        {
            this.displayName = deviceName;
            this.deviceIdentifier = deviceIdentifier;
        }
    }
}
