namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;

    using Xunit;

    using Zalbevan.EvleRa;
    using Zalbevan.Host;

    /// <summary>
    /// EvleRa install and uninstall against the host's service, started in this process on a new plugins
    /// folder.
    /// </summary>
    [Collection("HostService")]
    public class EvleRaInstallTests : IDisposable
    {
        private readonly PluginHost _host;

        private readonly HostService _service;

        public EvleRaInstallTests()
        {
            var folder = TestPaths.NewTemporaryDirectory();
            this._host = new PluginHost(Path.Combine(folder, "plugins"), Path.Combine(folder, "settings.json"));
            this._service = new HostService(this._host);
            Assert.True(this._service.Start(), "The service could not start: another host or test holds the pipe; rerun.");
        }

        public void Dispose()
        {
            this._service.Dispose();
            this._host.UnloadAll();
        }

        [Fact]
        public void InstallPutsThePackageIntoTheHostsPluginsFolder()
        {
            var tool = new EvleRabox();

            Assert.True(tool.Install(EvleRaTests.MakeExamplePackage()), tool.GetLastErrorMessage());

            Assert.True(File.Exists(Path.Combine(this._host.PluginsDirectory, "Example", "metadata", "PluginMetadata.yaml")));
            Assert.Contains(this._host.Plugins, loadedPlugin => loadedPlugin.Plugin.Name == "Example");
        }

        [Fact]
        public void InstallFailsWithTheServicesErrorCode()
        {
            var tool = new EvleRabox();

            Assert.False(tool.Install(EvleRaTests.MakeExamplePackage(yaml => Regex.Replace(yaml, "^type: .*$", "type: font", RegexOptions.Multiline))));

            Assert.EndsWith("error code: 1", tool.GetLastErrorMessage());
        }

        [Fact]
        public void UninstallRemovesThePluginAndThenFindsItNotInstalled()
        {
            Assert.Equal(0, this._host.Install(EvleRaTests.MakeExamplePackage(), out _));
            var tool = new EvleRabox();

            Assert.True(tool.Uninstall("Example", typeof(Application).Assembly.Location), tool.GetLastErrorMessage());
            Assert.False(this._host.IsInstalled("Example"));

            // The host would answer a second removal with an error code; the tool asks first and stops there.
            Assert.True(tool.Uninstall("Example", typeof(Application).Assembly.Location), tool.GetLastErrorMessage());
        }
    }
}
