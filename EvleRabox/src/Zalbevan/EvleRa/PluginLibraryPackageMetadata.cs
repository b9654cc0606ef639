namespace Zalbevan.EvleRa
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The metadata of a plugin package: the shared package fields plus the plugin assembly, the folder that
    /// holds it on each platform, its capabilities and the devices it supports.
    /// </summary>
    public class PluginLibraryPackageMetadata : LibraryPackageMetadata
    {
        public String PluginFileName { get; set; }

        public String PluginFolderWin { get; set; }

        public String PluginFolderMac { get; set; }

        public List<String> PluginCapabilities { get; set; }

        public List<String> SupportedDevices { get; set; }

        public List<String> UnsupportedDevices { get; set; }

        /// <summary>
        /// The devices named in SupportedDevices less those named in UnsupportedDevices; names that don't
        /// parse are skipped. <see cref="DeviceType.Undefined"/> when that leaves no device, e.g. when
        /// SupportedDevices names none.
        /// </summary>
        public DeviceType GetSupportedDevices()
        {
            var devices = PluginLibraryPackageMetadata.CombineDevices(this.SupportedDevices) & ~PluginLibraryPackageMetadata.CombineDevices(this.UnsupportedDevices);
            return devices == DeviceType.None ? DeviceType.Undefined : devices;
        }

        private static DeviceType CombineDevices(List<String> deviceNames)
        {
            var devices = DeviceType.None;
            foreach (var deviceName in deviceNames ?? new List<String>())
            {
                if (DeviceTypeExtensions.TryParseDeviceType(deviceName, out var device))
                {
                    devices |= device;
                }
            }
            return devices;
        }
    }
}
