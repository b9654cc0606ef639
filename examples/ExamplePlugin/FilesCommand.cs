namespace Zalbevan.Example
{
    using System;
    using System.IO;

    /// <summary>
    /// File helpers at work in the plugin's data folder: "config" saves a configuration file and
    /// reads it back, "zip" zips a folder and extracts it, "missing" reads a configuration file and
    /// extracts a zip file that don't exist. The status tells the outcome.
    /// </summary>
    public class FilesCommand : PluginDynamicCommand
    {
        private Int32 _saves;

        public FilesCommand()
            : base("Files", "Configuration and zip files", "Example")
        {
            this.AddParameter("config", "Save and read back a configuration file", "Files");
            this.AddParameter("zip", "Zip a folder and extract it", "Files");
            this.AddParameter("missing", "Read files that don't exist", "Files");
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        private String DataDirectory => this.Plugin.GetPluginDataDirectory();

        protected override void RunCommand(String actionParameter)
        {
            IoHelpers.EnsureDirectoryExists(this.DataDirectory);
            switch (actionParameter)
            {
                case "config":
                    this.SaveAndReadConfiguration();
                    break;
                case "zip":
                    this.ZipAndExtract();
                    break;
                case "missing":
                    var configuration = new ConfigurationFile(Path.Combine(this.DataDirectory, "missing.ini"));
                    var zipped = ZipHelpers.ExtractToDirectory(Path.Combine(this.DataDirectory, "missing.zip"), Path.Combine(this.DataDirectory, "missing"));
                    this.Plugin.OnPluginStatusChanged(PluginStatus.Warning, $"Missing files: configuration loaded {configuration.Load()}, zip extracted {zipped}");
                    break;
                default:
                    this.Plugin.OnPluginStatusChanged(PluginStatus.Warning, $"Files: unknown parameter '{actionParameter}'");
                    break;
            }
        }

        private void SaveAndReadConfiguration()
        {
            var filePath = Path.Combine(this.DataDirectory, "example.ini");
            var configuration = new ConfigurationFile(filePath);
            configuration.SetString("Example", "Greeting", "hello world");
            configuration.SetInt32("Example", "Saves", ++this._saves);

            var readBack = new ConfigurationFile(filePath);
            this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, readBack.Load()
                ? $"Configuration read back from {filePath}: Greeting={readBack.GetString("Example", "Greeting", null)}, Saves={readBack.GetInt32("Example", "Saves", 0)}"
                : $"Configuration not read back from {filePath}");
        }

        private void ZipAndExtract()
        {
            using (var source = new TemporaryDirectory())
            using (var target = new TemporaryDirectory())
            {
                source.WriteAllText("a.txt", "first file");
                IoHelpers.WriteTextFile(Path.Combine(source.CreateDirectory("sub"), "b.txt"), "second file");
                var zipFilePath = Path.Combine(this.DataDirectory, "example.zip");
                IoHelpers.DeleteFile(zipFilePath);

                var zipped = ZipHelpers.ZipDirectory(zipFilePath, source.DirectoryPath, false);
                var extracted = ZipHelpers.ExtractToDirectory(zipFilePath, target.DirectoryPath);
                var same = IoHelpers.ReadTextFile(Path.Combine(target.DirectoryPath, "sub", "b.txt")) == "second file";
                this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, $"Zip {zipFilePath}: zipped {zipped}, entries {String.Join(",", ZipHelpers.GetFileNames(zipFilePath))}, extracted {extracted}, content same {same}");
            }
        }
    }
}
