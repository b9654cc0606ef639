// Part of the stand-in for the host software (see Program.cs): its plugins, installed and loaded as the host software does.
namespace Zalbevan.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Zalbevan.EvleRa;

    /// <summary>
    /// The plugins the host has installed and loaded: installs packages into the plugins folder,
    /// loads each installed plugin the way the host software does and prints what the plugins tell
    /// their host.
    /// </summary>
    public class PluginHost
    {
        private readonly Dictionary<String, LoadedPlugin> _plugins = new Dictionary<String, LoadedPlugin>(StringComparer.OrdinalIgnoreCase);

        private readonly Object _lock = new Object();

        public String PluginsDirectory { get; }

        public HostPluginSettings Settings { get; }

        public INativeApi NativeApi { get; }

        /// <summary>
        /// Raised after each load of a plugin package: its metadata, the plugin (null when it did
        /// not load) and the time the load took.
        /// </summary>
        public event Action<PluginLibraryPackageMetadata, Plugin, TimeSpan> PluginLoadFinished;

        public PluginHost(String pluginsDirectory, String settingsFilePath)
        {
            this.PluginsDirectory = Path.GetFullPath(pluginsDirectory);
            IoHelpers.EnsureDirectoryExists(this.PluginsDirectory);
            this.Settings = new HostPluginSettings(settingsFilePath);

            // The native API is the one PluginLoader finds by type name among the loaded
            // assemblies (ZalbevanService's NativeApi).
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(NativeApi).TypeHandle);
            this.NativeApi = PluginLoader.LoadNativeApi();
            this.NativeApi.Start();
        }

        public IEnumerable<LoadedPlugin> Plugins
        {
            get
            {
                lock (this._lock)
                {
                    return this._plugins.Values.ToArray();
                }
            }
        }

        public LoadedPlugin GetPlugin(String pluginName)
        {
            lock (this._lock)
            {
                return this._plugins.TryGetValue(pluginName, out var loadedPlugin) ? loadedPlugin : throw new ArgumentException($"Plugin '{pluginName}' is not loaded");
            }
        }

        public Boolean IsInstalled(String pluginName) => Directory.Exists(this.GetPluginDirectory(pluginName));

        private String GetPluginDirectory(String pluginName) => Path.Combine(this.PluginsDirectory, pluginName);

        /// <summary>
        /// Installs a package: its metadata must read as a plugin package with a valid name; the
        /// package is extracted into the plugins folder, over an older copy, and loaded. Returns 0
        /// on success, else an error code.
        /// </summary>
        public Int32 Install(String packageFilePath, out String pluginName)
        {
            pluginName = null;
            if (!LibraryPackageMetadata.TryReadFromPackage<PluginLibraryPackageMetadata>(packageFilePath, out var metadata)
                || metadata.GetPackageType() != LibraryPackageType.plugin || !metadata.VerifyName())
            {
                Console.WriteLine($"Install: '{packageFilePath}' is not a plugin package");
                return InstallErrorCodes.NotAPackage;
            }

            pluginName = metadata.Name;
            this.UnloadPlugin(pluginName, false);

            var directory = this.GetPluginDirectory(pluginName);
            try
            {
                IoHelpers.DeleteDirectory(directory);
                if (!ZipHelpers.ExtractToDirectory(packageFilePath, directory))
                {
                    return InstallErrorCodes.ExtractionFailed;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Install: {ex.Message}");
                return InstallErrorCodes.ExtractionFailed;
            }

            Console.WriteLine($"Installed plugin '{pluginName}' into '{directory}'");
            return this.LoadPlugin(directory) ? InstallErrorCodes.None : InstallErrorCodes.LoadFailed;
        }

        /// <summary>
        /// Unloads the plugin and removes its folder. Returns 0 on success, else an error code.
        /// </summary>
        public Int32 Uninstall(String pluginName)
        {
            if (!this.IsInstalled(pluginName))
            {
                return InstallErrorCodes.NotInstalled;
            }

            this.UnloadPlugin(pluginName, false);
            try
            {
                Directory.Delete(this.GetPluginDirectory(pluginName), true);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Uninstall: {ex.Message}");
                return InstallErrorCodes.RemovalFailed;
            }

            Console.WriteLine($"Uninstalled plugin '{pluginName}'");
            return InstallErrorCodes.None;
        }

        public void LoadInstalledPlugins()
        {
            foreach (var directory in Directory.GetDirectories(this.PluginsDirectory))
            {
                var name = Path.GetFileName(directory);
                lock (this._lock)
                {
                    if (this._plugins.ContainsKey(name))
                    {
                        continue;
                    }
                }

                this.LoadPlugin(directory);
            }
        }

        /// <summary>
        /// Loads the plugin of an installed package folder: the dll its metadata names for this
        /// platform, through PluginLoader with the native API; then the package folder, TryLoad and
        /// its dynamic folders.
        /// </summary>
        public Boolean LoadPlugin(String packageDirectory)
        {
            var metadataFilePath = Path.Combine(packageDirectory, LibraryPackageMetadata.MetadataDirectoryName, LibraryPackageMetadata.MetadataFileName);
            if (!YamlHelpers.TryDeserialize<PluginLibraryPackageMetadata>(IoHelpers.ReadTextFile(metadataFilePath) ?? "", out var metadata) || metadata == null)
            {
                Console.WriteLine($"Load: no plugin metadata in '{packageDirectory}'");
                return false;
            }

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var folder = (Helpers.IsWindows() ? metadata.PluginFolderWin : metadata.PluginFolderMac) ?? "";
            var dllPath = Path.Combine(packageDirectory, folder.Replace('\\', '/').TrimStart('.', '/'), metadata.PluginFileName ?? "");
            var plugin = PluginLoader.Load(dllPath, this.NativeApi);
            if (plugin == null)
            {
                Console.WriteLine($"Load: cannot load '{dllPath}'");
                this.PluginLoadFinished?.Invoke(metadata, null, stopwatch.Elapsed);
                return false;
            }

            typeof(PluginPackage).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin.PluginPackage, new Object[] { packageDirectory });
            var loadedPlugin = new LoadedPlugin(plugin);
            this.Subscribe(loadedPlugin);

            if (!plugin.CanLoad() || !plugin.TryLoad())
            {
                Console.WriteLine($"Load: plugin '{plugin.Name}' did not load");
                plugin.Dispose();
                this.PluginLoadFinished?.Invoke(metadata, null, stopwatch.Elapsed);
                return false;
            }

            // The plugin's image library, if it has one, is installed into the shared images folder and read from there.
            if (PluginImages.InstallImageLibrary(plugin))
            {
                PluginImages.Instance.AddImageLibrary(Path.ChangeExtension(plugin.Name, "Images.ldi"));
            }

            // A folder's generic action requests go through the plugin's ExecuteGenericActionRequest event.
            loadedPlugin.LoadDynamicFolders(this.OnFolderButtonNamesChanged, this.OnFolderImageChanged, this.OnFolderValueChanged, plugin.ExecuteGenericAction);

            lock (this._lock)
            {
                this._plugins[plugin.Name] = loadedPlugin;
            }

            Console.WriteLine($"Loaded plugin '{plugin.Name}' ({plugin.GetActions().Length} actions, {loadedPlugin.Folders.Count} dynamic folders)");
            this.PluginLoadFinished?.Invoke(metadata, plugin, stopwatch.Elapsed);
            return true;
        }

        public void UnloadPlugin(String pluginName) => this.UnloadPlugin(pluginName, true);

        private void UnloadPlugin(String pluginName, Boolean mustBeLoaded)
        {
            LoadedPlugin loadedPlugin;
            lock (this._lock)
            {
                if (!this._plugins.Remove(pluginName, out loadedPlugin))
                {
                    if (mustBeLoaded)
                    {
                        throw new ArgumentException($"Plugin '{pluginName}' is not loaded");
                    }

                    return;
                }
            }

            loadedPlugin.UnloadDynamicFolders();
            loadedPlugin.Plugin.TryUnload();
            loadedPlugin.Plugin.Dispose();
            Console.WriteLine($"Unloaded plugin '{pluginName}'");
        }

        public void UnloadAll()
        {
            foreach (var loadedPlugin in this.Plugins)
            {
                this.UnloadPlugin(loadedPlugin.Plugin.Name, false);
            }

            this.NativeApi.Stop();
        }

        private void Subscribe(LoadedPlugin loadedPlugin)
        {
            var plugin = loadedPlugin.Plugin;
            plugin.ActionImageChanged += (s, e) => Console.WriteLine($"[event] image changed: {e.PluginName} {e.ActionName} {e.ActionParameter}");
            plugin.AdjustmentValueChanged += (s, e) =>
            {
                // Without a value in the event, the host asks the plugin for it, as the device does to redraw.
                var value = e.AdjustmentValue ?? (plugin.TryGetAdjustmentValueProxy(e.ActionName, e.ActionParameter, out var current) ? current : null);
                Console.WriteLine($"[event] value changed: {e.PluginName} {e.ActionName} {e.ActionParameter} = {value?.GetValueString()}");
            };
            plugin.ActionStateChanged += (s, e) => Console.WriteLine($"[event] state changed: {e.PluginName} {e.ActionName} {e.ActionParameter} state {e.ActionStateIndex}");
            plugin.PluginActionsChangedRequest += (s, e) => Console.WriteLine($"[event] actions changed: {plugin.Name}");
            plugin.DynamicPageActionsChanged += (s, e) => Console.WriteLine($"[event] page actions changed: {e.PluginName} {e.PageName}");
            plugin.PluginStatusChanged += (s, e) => Console.WriteLine($"[event] status: {plugin.Name} {e.PluginStatus?.Status} {e.PluginStatus?.Message}");
            plugin.ModeChanged += (s, e) => Console.WriteLine($"[event] mode changed: {plugin.Name} {plugin.CurrentModeOrSubmode?.Name}");
            plugin.ExecuteGenericActionRequest += (s, e) => this.OnGenericAction(loadedPlugin, e.ActionName, e.ActionParameter, e.Diff);
            plugin.PluginSettingRequest += (s, e) => this.Settings.Process(e);
        }

        private void OnFolderButtonNamesChanged(String pluginName, String folderName, DeviceControlType controlType)
            => Console.WriteLine($"[event] folder {controlType} actions changed: {pluginName} {folderName}");

        private void OnFolderImageChanged(String pluginName, String actionName, String actionParameter)
            => Console.WriteLine($"[event] image changed: {pluginName} {actionName} {actionParameter}");

        private void OnFolderValueChanged(String pluginName, String actionName, String actionParameter)
            => Console.WriteLine($"[event] value changed: {pluginName} {actionName} {actionParameter}");

        private void OnGenericAction(LoadedPlugin loadedPlugin, String actionName, String actionParameter, Int32 diff)
        {
            Console.WriteLine($"[event] generic action: {actionName} {actionParameter} {diff}");
            if ((actionName.EqualsNoCase(DynamicFolder.Close) || actionName.EqualsNoCase(DynamicFolder.NavigateUp)) && loadedPlugin.OpenFolder != null)
            {
                Console.WriteLine($"Folder {loadedPlugin.OpenFolder.DisplayName} closed");
                loadedPlugin.CloseFolder();
            }
        }
    }

    /// <summary>
    /// The error codes of the installation-finished event; 0 is success.
    /// </summary>
    public static class InstallErrorCodes
    {
        public const Int32 None = 0;
        public const Int32 NotAPackage = 1;
        public const Int32 ExtractionFailed = 2;
        public const Int32 LoadFailed = 3;
        public const Int32 NotInstalled = 4;
        public const Int32 RemovalFailed = 5;
    }
}
