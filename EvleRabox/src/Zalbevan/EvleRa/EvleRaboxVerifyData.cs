/*
 * Groups two metadata objects and a YAML string into one object, whose get-only properties are set
 * once by the constructor.
 */
namespace Zalbevan.EvleRa
{
    using System;
    public class EvleRaboxVerifyData
    {
        public PluginLibraryPackageMetadata PluginLibraryPackageMetadata { get; }
        public ZalbevanPluginMetadata ZalbevanPluginMetadata { get; }
        public String MetadataYamlString { get; }
        /// <summary>
        /// Stores each argument as given, with no check that the YAML string agrees with the two
        /// metadata objects.
        /// </summary>
        public EvleRaboxVerifyData(PluginLibraryPackageMetadata pluginLibraryPackageMetadata, ZalbevanPluginMetadata zalbevanPluginMetadata, String metadataYamlString)
        {
            this.PluginLibraryPackageMetadata = pluginLibraryPackageMetadata;
            this.ZalbevanPluginMetadata = zalbevanPluginMetadata;
            this.MetadataYamlString = metadataYamlString;
        }

    }
}
