namespace Zalbevan.Example
{
    using System;
    using System.IO;

    /// <summary>
    /// Watches the file "watched.txt" in the plugin's data folder while the plugin is loaded and
    /// tells each change (added, changed, deleted) in the plugin's status; a press shows the path.
    /// </summary>
    public class WatchCommand : PluginDynamicCommand
    {
        private readonly FileSystemWatchdog _watchdog = new FileSystemWatchdog();

        public WatchCommand()
            : base("Watch", "Shows the watched file", "Example")
        {
        }

        private String FilePath => Path.Combine(this.Plugin.GetPluginDataDirectory(), "watched.txt");

        protected override Boolean OnLoad()
        {
            IoHelpers.EnsureDirectoryExists(this.Plugin.GetPluginDataDirectory());
            this._watchdog.FileChanged += (s, e) => this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, $"Watched file {e.EventType}: {e.FilePath}");
            this._watchdog.AddFile(this.FilePath);
            this._watchdog.StartWatching();
            this.IsEnabled = true;
            return true;
        }

        protected override Boolean OnUnload()
        {
            this._watchdog.Dispose();
            return true;
        }

        protected override void RunCommand(String actionParameter)
            => this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, $"Watching {this.FilePath} ({(File.Exists(this.FilePath) ? "exists" : "missing")})");
    }
}
