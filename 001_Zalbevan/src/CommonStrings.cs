/*
 * Holds shared names for plugin display, file names and assembly and process identification, and
 * builds display names for reset commands. The values are static readonly fields, so they are read
 * at run time rather than copied into calling assemblies as constants would be.
 */
namespace Zalbevan
{
    /// <summary>
    /// Common strings.
    /// </summary>
    public static class CommonStrings
    {
        /// <summary>Generic name when the plugin namespace does not contain ".Plugin.".</summary>
        public static readonly string GenericPluginName = "Plugin";

        /// <summary>Name of the default image library file name. Value: "CommonImages.bin".</summary>
        public static readonly string DefaultImageLibraryName = "CommonImages.bin";

        /// <summary>Display name prefix for reset commands for other commands. Value: "Reset: ".</summary>
        public static readonly string ResetPrefix = "Reset: ";

        /// <summary>Display name for a top display group without commands. Value: "(General)".</summary>
        public static readonly string EmptyGroupDisplayName = "(General)";

        /// <summary>Sub-group separator used when displaying sub groups. Value: ": ".</summary>
        public static readonly string SubgroupSeparator = ": ";

        /// <summary>Service process name. Value: "Zalbevan".</summary>
        public static readonly string ZalbevanProcessName = "Zalbevan";

        /// <summary>Service macOS bundle identifier. Value: "squid.Zalbevan".</summary>
        public static readonly string ZalbevanBundleIdentifier = "squid.Zalbevan";

        /// <summary>PluginApi AssemblyName. Value: "PluginApi".</summary>
        public static readonly string PluginApiAssemblyName = "PluginApi";

        /// <summary>ZalbevanService AssemblyName. Value: "ZalbevanService".</summary>
        public static readonly string ZalbevanServiceAssemblyName = "ZalbevanService";

        /// <summary>ZalbevanShared AssemblyName. Value: "ZalbevanShared".</summary>
        public static readonly string ZalbevanSharedAssemblyName = "ZalbevanShared";

        /// <summary>Profile file name. Value: "ZalbevanProfile.lpc".</summary>
        public static readonly string DefaultProfileFileName = "ZalbevanProfile.lpc";

        /// <summary>
        /// Adds the reset prefix if it is not already present.
        /// </summary>
        public static string MakeResetDisplayName(string displayName)
        {
            string lastPart;

            // Strips every leading copy of the prefix that StartsWithNoCase matches, so the result
            // carries it exactly once. Example: "Reset: Reset: Volume" loses both copies before
            // the prefix is added back once.
            while (displayName.StartsWithNoCase(ResetPrefix))
            {
                lastPart = displayName?.Substring(ResetPrefix.Length);
                displayName = lastPart;
            }
            // Example: "Volume" becomes "Reset: Volume", and "Reset: Volume" stays "Reset:
            // Volume".
            return ResetPrefix + displayName;
        }
    }
}
