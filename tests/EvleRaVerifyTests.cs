namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;

    using Xunit;

    using Zalbevan.EvleRa;

    /// <summary>
    /// The rules EvleRa verify checks a package against, each on the example's package broken in one way.
    /// </summary>
    public class EvleRaVerifyTests
    {
        private static String Edit(String yaml, String pattern, String replacement) => Regex.Replace(yaml, pattern, replacement.Replace("\\n", "\n"), RegexOptions.Multiline);

        private static String VerifyError(String packagePath)
        {
            var tool = new EvleRabox();
            Assert.False(tool.Verify(packagePath, out _), "verify accepted the package");
            return tool.GetLastErrorMessage();
        }

        [Theory]
        [InlineData("^type: .*$", "", "\"Type\", error: Missing required value")]
        [InlineData("^type: .*$", "type: font", "Unsupported package type font")]
        [InlineData("^name: .*$", "", "\"Name\", error: Missing required value")]
        [InlineData("^name: .*$", "name: my-plugin", "\"Name\", error: Unsupported name")]
        [InlineData("^displayName: .*$", "", "\"DisplayName\", error: Missing required value")]
        [InlineData("^version: .*$", "", "\"Version\", error: Missing required value")]
        [InlineData("^version: .*$", "version: one.two", "Version 'one.two' is not formatted correctly")]
        [InlineData("^pluginFileName: .*$", "", "\"PluginFileName\", error: Missing required value")]
        [InlineData("^pluginFileName: .*$", "pluginFileName: ExamplePlugin.exe", "extension, must be .dll")]
        [InlineData("^pluginFileName: .*$", "pluginFileName: Example.dll", "must end with 'Plugin'")]
        [InlineData("^pluginFileName: .*$", "pluginFileName: OtherPlugin.dll", "The plugin file `win/OtherPlugin.dll` was not found")]
        [InlineData("^pluginFolder.*$", "", "At least one of the supported platforms")]
        [InlineData("^icon256x256: .*$", "icon256x256: metadata/Missing.png", "Icon256x256 not found")]
        [InlineData("^version: .*$", "version: 1.0\\nminimumZalbevanVersion: 6.x", "Version '6.x' is not formatted correctly")]
        [InlineData("^  - All$", "  - Toaster", "A supported device 'Toaster' is not recognized")]
        [InlineData("^  - All$", "  - All\\nunsupportedDevices:\\n  - All", "Invalid 'Supported' devices")]
        [InlineData("^version: .*$", "version: 1.0\\nhomePageUrl: ftp://example.com", "\"HomePageUrl\", error: URL property has to start with http")]
        public void MetadataRules(String pattern, String replacement, String expectedError)
        {
            var packagePath = EvleRaTests.MakeExamplePackage(yaml => Edit(yaml, pattern, replacement));

            Assert.Contains(expectedError.Replace('/', Path.DirectorySeparatorChar), VerifyError(packagePath));
        }

        [Fact]
        public void PackageStructureRules()
        {
            var folder = TestPaths.NewTemporaryDirectory();
            Assert.Contains("Plugin package file not found", VerifyError(Path.Combine(folder, "None.lplug4")));

            var notAZip = Path.Combine(folder, "NotAZip.lplug4");
            File.WriteAllText(notAZip, "not a zip");
            Assert.Contains("Failed to extract the ZIP package contents", VerifyError(notAZip));

            Assert.Contains("PluginMetadata.yaml not found from the subdirectory metadata", VerifyError(EvleRaTests.MakeExamplePackage(null, "metadata/PluginMetadata.yaml")));
            Assert.Contains("deserialization failed", VerifyError(EvleRaTests.MakeExamplePackage(yaml => "type: [plugin")));
        }

        [Fact]
        public void BackslashPathsResolve()
        {
            var packagePath = EvleRaTests.MakeExamplePackage(yaml => Edit(Edit(yaml, "^pluginFolderWin: win$", "pluginFolderWin: .\\win"), "^icon256x256: metadata/", "icon256x256: metadata\\"));

            var tool = new EvleRabox();
            Assert.True(tool.Verify(packagePath, out var data), tool.GetLastErrorMessage());
            Assert.True(data.ZalbevanPluginMetadata.IsWindowsSupported);
        }
    }
}
