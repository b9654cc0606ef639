// Part of the stand-in for the host software (see Program.cs): what it keeps beside each loaded plugin.
namespace Zalbevan.Host
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// One loaded plugin with what the host keeps beside it: its dynamic
    /// folders (found, initialized and loaded the way PluginDynamicFolder expects its host to) and
    /// the folder the device shows now.
    /// </summary>
    public class LoadedPlugin
    {
        /// <summary>
        /// The device this host stands in for: one with buttons, encoders and a display.
        /// </summary>
        public const DeviceType Device = DeviceType.Zalbevan1;

        public Plugin Plugin { get; }

        public List<PluginDynamicFolder> Folders { get; } = new List<PluginDynamicFolder>();

        public PluginDynamicFolder OpenFolder { get; private set; }

        public LoadedPlugin(Plugin plugin)
        {
            this.Plugin = plugin;
        }

        public void LoadDynamicFolders(Action<String, String, DeviceControlType> buttonActionNamesChanged, Action<String, String, String> commandImageChanged,
            Action<String, String, String> adjustmentValueChanged, Action<String, String, Int32> executeGenericAction)
        {
            var init = typeof(PluginDynamicFolder).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var type in this.Plugin.Assembly.EnumerateConcreteClasses(typeof(PluginDynamicFolder).FullName))
            {
                var folder = (PluginDynamicFolder)Activator.CreateInstance(type);
                init.Invoke(folder, new Object[] { this.Plugin, buttonActionNamesChanged, commandImageChanged, adjustmentValueChanged, executeGenericAction });
                if (folder.Load())
                {
                    this.Folders.Add(folder);
                }
            }
        }

        public void UnloadDynamicFolders()
        {
            this.CloseFolder();
            foreach (var folder in this.Folders)
            {
                folder.Unload();
            }

            this.Folders.Clear();
        }

        public PluginDynamicFolder FindFolder(String name)
            => this.Folders.FirstOrDefault(f => f.Name.EqualsNoCase(name) || f.CommandName.EqualsNoCase(name) || f.GetType().Name.EqualsNoCase(name) || f.DisplayName.EqualsNoCase(name))
               ?? throw new ArgumentException($"No dynamic folder '{name}' in plugin '{this.Plugin.Name}'");

        public void Open(PluginDynamicFolder folder)
        {
            this.CloseFolder();
            if (folder.Activate())
            {
                this.OpenFolder = folder;
            }
        }

        public void CloseFolder()
        {
            if (this.OpenFolder != null)
            {
                this.OpenFolder.Deactivate();
                this.OpenFolder = null;
            }
        }

        /// <summary>
        /// The action names the open folder puts on the device's buttons and encoders now.
        /// </summary>
        public String[] GetFolderButtons() => this.OpenFolder?.GetButtonPressActionNames(Device)?.ToArray() ?? Array.Empty<String>();

        public String[] GetFolderEncoders() => this.OpenFolder?.GetEncoderRotateActionNames(Device)?.ToArray() ?? Array.Empty<String>();

        /// <summary>
        /// Finds the plugin's action for a typed name: the exact name, else the one action whose
        /// name ends with "." + the typed name or whose display name it is; else the typed name
        /// itself, so the plugin answers for names it doesn't have.
        /// </summary>
        public String ResolveActionName(String typedName)
        {
            if (PluginAction.IsResetAction(typedName))
            {
                return PluginAction.GetResetActionName(this.ResolveActionName(typedName.Substring(PluginAction.ResetActionPrefix.Length)));
            }

            var actions = this.Plugin.GetActions();
            if (actions.Any(a => a.Name.EqualsNoCase(typedName)))
            {
                return typedName;
            }

            var matches = actions.Where(a => !PluginAction.IsResetAction(a.Name)).Where(a => a.Name.EndsWith("." + typedName, StringComparison.OrdinalIgnoreCase) || (a.DisplayName?.EqualsNoCase(typedName) ?? false)).ToArray();
            return matches.Length == 1 ? matches[0].Name : typedName;
        }
    }
}
