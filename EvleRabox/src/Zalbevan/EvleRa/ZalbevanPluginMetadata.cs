/*
 * Builds a plugin's descriptive record from a PluginLibraryPackageMetadata, copying its text
 * fields once in the constructor so they stay read-only afterwards. The two capability flags come
 * from ContainsNoCase checks on the package's capability list. Icons, platform flags and supported
 * devices have setters and are left for callers to fill.
 */
namespace Zalbevan.EvleRa
{
    using System;
    using System.IO.Compression;

    using YamlDotNet.Serialization;

    public class ZalbevanPluginMetadata
    {
        public String Name { get; }
        public String DisplayName { get; }
        public String Version { get; }
        public String Description { get; }
        public String Author { get; }
        public String Copyright { get; }
        public String License { get; }
        public String LicenseUrl { get; }
        public String HomePageUrl { get; }
        public String SupportPageUrl { get; }
        public String MoreContentUrl { get; }
        /// <summary>
        /// The constructor never assigns the icon arrays, so each stays null until a caller sets
        /// it.
        /// </summary>
        public Byte[] Icon16x16 { get; set; }
        public Byte[] Icon32x32 { get; set; }
        public Byte[] Icon48x48 { get; set; }
        public Byte[] Icon256x256 { get; set; }
        public String MinimumZalbevanVersion { get; }
        public Boolean IsApplicationPlugin { get; }
        public Boolean IsUniversalPlugin  { get; }
        /// <summary>
        /// After construction both platform flags are false and SupportedDevices is zero until
        /// assigned.
        /// </summary>
        public Boolean IsWindowsSupported { get; set; }
        public Boolean IsMacSupported { get; set; }
        public UInt32 SupportedDevices { get; set; }

        // ---------------------------------------------------------------------------------------------

        public ZalbevanPluginMetadata(PluginLibraryPackageMetadata metadata)
        {
            // A null metadata argument throws NullReferenceException here, before any property is
            // set.
            this.Name = metadata.Name;
            this.DisplayName = metadata.DisplayName;
            this.Version = metadata.Version;
            this.Description = metadata.Description;
            this.Author = metadata.Author;
            this.Copyright = metadata.Copyright;
            this.License = metadata.License;
            this.LicenseUrl = metadata.LicenseUrl;
            this.HomePageUrl = metadata.HomePageUrl;
            this.SupportPageUrl = metadata.SupportPageUrl;
            // The two checks are independent, so both flags can be true at once.
            this.IsApplicationPlugin = metadata.PluginCapabilities.ContainsNoCase("Application");
            this.IsUniversalPlugin  = metadata.PluginCapabilities.ContainsNoCase("Universal");
            this.MoreContentUrl = metadata.MoreContentUrl;
            this.MinimumZalbevanVersion = metadata.MinimumZalbevanVersion;
        }
    }
}
