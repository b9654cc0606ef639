namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using Xunit;

    /// <summary>
    /// The example plugin as a host runs it: its built dll loaded through PluginLoader with the
    /// native API PluginLoader finds, then TryLoad; what the plugin tells its host is collected as
    /// lines ("image ACTION PARAMETER", "value ACTION VALUE", "state ACTION PARAMETER INDEX",
    /// "status STATUS MESSAGE", "generic ACTION PARAMETER DIFF").
    /// </summary>
    public sealed class ExamplePluginRun : IDisposable
    {
        public const String Counter = "Zalbevan.Example.CounterCommand";
        public const String Level = "Zalbevan.Example.LevelAdjustment";
        public const String Color = "Zalbevan.Example.ColorCommand";
        public const String Mute = "Zalbevan.Example.MuteCommand";
        public const String Hold = "Zalbevan.Example.HoldCommand";
        public const String Tools = "Zalbevan.Example.ToolsFolder";
        public const String Numbers = "Zalbevan.Example.NumbersFolder";

        private readonly BlockingCollection<String> _events = new BlockingCollection<String>();

        public static String DllPath => Path.Combine(TestPaths.ExamplePackageDirectory, "win", "ExamplePlugin.dll");

        /// <summary>
        /// The native API the host uses: ZalbevanService's NativeApi, which PluginLoader finds once its
        /// assembly is loaded.
        /// </summary>
        public static INativeApi LoadNativeApi()
        {
            Assert.NotNull(typeof(NativeApi).Assembly);
            return PluginLoader.LoadNativeApi();
        }

        public Plugin Plugin { get; }

        public ExamplePluginRun()
        {
            this.Plugin = PluginLoader.Load(DllPath, LoadNativeApi());
            Assert.NotNull(this.Plugin);

            var plugin = this.Plugin;
            plugin.ActionImageChanged += (s, e) => this._events.Add($"image {e.ActionName} {e.ActionParameter}");
            plugin.AdjustmentValueChanged += (s, e) =>
                this._events.Add($"value {e.ActionName} {(e.AdjustmentValue ?? (plugin.TryGetAdjustmentValueProxy(e.ActionName, e.ActionParameter, out var value) ? value : null))?.GetValueString()}");
            plugin.ActionStateChanged += (s, e) => this._events.Add($"state {e.ActionName} {e.ActionParameter} {e.ActionStateIndex}");
            plugin.PluginStatusChanged += (s, e) => this._events.Add($"status {e.PluginStatus.Status} {e.PluginStatus.Message}");
            plugin.ExecuteGenericActionRequest += (s, e) => this._events.Add($"generic {e.ActionName} {e.ActionParameter} {e.Diff}");

            Assert.True(plugin.TryLoad());
        }

        /// <summary>
        /// Waits for the line, dropping the lines that come before it.
        /// </summary>
        public void WaitFor(String line)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            TimeSpan left;
            while ((left = deadline - DateTime.UtcNow) > TimeSpan.Zero && this._events.TryTake(out var next, left))
            {
                if (next == line)
                {
                    return;
                }
            }

            Assert.Fail($"The plugin did not report '{line}'");
        }

        public String DisplayName(String actionName, String actionParameter, String actionState = null)
            => this.Plugin.TryGetActionDisplayNameProxy(new ActionString(this.Plugin.Name, actionName, actionParameter, actionState), PluginImageSize.Width90, out var displayName)
                ? displayName
                : this.Plugin.GetActionDisplayName(new ActionString(this.Plugin.Name, actionName, actionParameter), PluginImageSize.Width90);

        public String Value(String actionName)
            => this.Plugin.TryGetAdjustmentValueProxy(actionName, null, out var value) ? value.GetValueString() : null;

        public void Dispose()
        {
            this.Plugin.TryUnload();
            this.Plugin.Dispose();
        }
    }
}
