namespace Zalbevan.EvleRa
{
    using System;

    /// <summary>
    /// The metadata of a library package: the YAML file metadata/<see cref="MetadataFileName"/> inside the
    /// package ZIP, with the fields every package type shares.
    /// </summary>
    public class LibraryPackageMetadata
    {
        /// <summary>
        /// A package name starts with a letter and goes on with letters, digits or underscores, so it can
        /// also name the plugin class and its assembly.
        /// </summary>
        public const String LibraryPackageNameRegexPattern = "^[A-Za-z][A-Za-z0-9_]*$";

        public const String MetadataDirectoryName = "metadata";

        public const String MetadataFileName = "PluginMetadata.yaml";

        public String Type { get; set; }

        public String Name { get; set; }

        public String DisplayName { get; set; }

        public String Version { get; set; }

        public String Description { get; set; }

        public String Author { get; set; }

        public String Copyright { get; set; }

        public String License { get; set; }

        public String LicenseUrl { get; set; }

        public String HomePageUrl { get; set; }

        public String SupportPageUrl { get; set; }

        public String MoreContentUrl { get; set; }

        public String MinimumZalbevanVersion { get; set; }

        /// <summary>
        /// The icon paths are relative to the package root.
        /// </summary>
        public String Icon16x16 { get; set; }

        public String Icon32x32 { get; set; }

        public String Icon48x48 { get; set; }

        public String Icon256x256 { get; set; }

        /// <summary>
        /// A null or empty name does not match.
        /// </summary>
        public static Boolean VerifyName(String name) => name.IsMatch(LibraryPackageMetadata.LibraryPackageNameRegexPattern);

        public Boolean VerifyName() => LibraryPackageMetadata.VerifyName(this.Name);

        /// <summary>
        /// The type is matched ignoring case; a missing or unknown type gives <see cref="LibraryPackageType.unknown"/>.
        /// </summary>
        public LibraryPackageType GetPackageType() => this.Type.GetEnumValue(LibraryPackageType.unknown);

        /// <summary>
        /// Reads the metadata YAML out of the package ZIP without extracting the rest. False when the package
        /// has no metadata file, or it is not valid YAML or empty.
        /// </summary>
        public static Boolean TryReadFromPackage<T>(String packageFilePath, out T metadata)
            where T : LibraryPackageMetadata
        {
            var metadataText = ZipHelpers.ExtractTextFile(packageFilePath, LibraryPackageMetadata.MetadataDirectoryName + "/" + LibraryPackageMetadata.MetadataFileName);
            return YamlHelpers.TryDeserialize(metadataText, out metadata) && metadata != null;
        }
    }
}
