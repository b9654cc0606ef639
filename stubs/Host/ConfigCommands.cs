// Part of the stand-in for the host software (see Program.cs): its layout editor, settings panel, callback URLs, language and icons.
namespace Zalbevan.Host
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// The host's part for a plugin's configuration: its modes and per-device layouts (shown and
    /// edited as the layout editor would), its settings and preferences (as the settings panel
    /// would), the service's callback URLs, the user interface language, profile action trees and
    /// the icons of its package.
    /// </summary>
    public static class ConfigCommands
    {
        public static void Register(HostCommands commands, PluginHost host)
        {
            commands.Add("modes", "modes <plugin>                        (its modes and their layout items; * is the current one)", a => ListModes(GetPlugin(host, a)));
            commands.Add("layout", "layout <plugin> [mode]                (the device layout of a mode, the current one by default)", a => PrintLayout(GetPlugin(host, a), HostCommands.OptionalArg(a, 1)));
            commands.Add("layoutset", "layoutset <plugin> <page> <slot> <action> [parameter]   (puts an action on a touch page of the current mode and saves)", a => SetLayoutItem(host, a));
            commands.Add("setting", "setting set|get|delete <plugin> <name> [value] | setting list <plugin>", a => Setting(host, a));
            commands.Add("preferences", "preferences <plugin>", a => ListPreferences(GetPlugin(host, a)));
            commands.Add("url", "url <zalbevanservice:/plugin/_callback/...>   (the service passes a callback URL to its plugin)", a => UrlCallback(host, HostCommands.Arg(a, 0)));
            commands.Add("language", "language <code>                       (the user interface language, e.g. de-DE)", a => SetLanguage(host, HostCommands.Arg(a, 0)));
            commands.Add("profile", "profile <plugin> [action]             (its profile actions, or the tree of one)", a => Profile(host, a));
            commands.Add("icon", "icon <plugin> <action> [parameter] [file.png]   (the action's icon from the plugin package)", a => Icon(host, a));
        }

        private static Plugin GetPlugin(PluginHost host, String[] args) => host.GetPlugin(HostCommands.Arg(args, 0)).Plugin;

        private static void ListModes(Plugin plugin)
        {
            foreach (var mode in plugin.Modes)
            {
                Console.WriteLine($"{(mode.IsSameAs(plugin.CurrentMode) ? "*" : " ")} mode {mode.Name}");
                PrintLayoutItems(mode, "    ");
                foreach (var subMode in mode.GetSubModes())
                {
                    Console.WriteLine($"{(subMode.IsSameAs(plugin.CurrentSubMode) ? "*" : " ")}   submode {subMode.Name}");
                    PrintLayoutItems(subMode, "      ");
                }
            }
        }

        private static void PrintLayoutItems(PluginMode mode, String indent)
        {
            foreach (var (kind, controlType) in new[] { ("button", DeviceControlType.Button), ("dial", DeviceControlType.Dial) })
            {
                foreach (var item in mode.GetLayoutItems(controlType))
                {
                    var controls = String.Join(",", item.DefaultControls.Select(c => c.Code));
                    Console.WriteLine($"{indent}{kind} {item.ActionName}{(controls.Length > 0 ? " on " + controls : "")}");
                }
            }
        }

        private static PluginLayout2 GetLayout(Plugin plugin, String modeName)
        {
            var configuration = plugin.Configuration2 ?? throw new InvalidOperationException($"Plugin '{plugin.Name}' has no PluginConfiguration2.xml");
            modeName ??= plugin.CurrentModeOrSubmode?.Name;
            return configuration.PluginLayouts.FirstOrDefault(l => l.PluginModeName.EqualsNoCase(modeName))
                   ?? throw new ArgumentException($"Plugin '{plugin.Name}' has no layout for mode '{modeName}'");
        }

        private static void PrintLayout(Plugin plugin, String modeName)
        {
            var layout = GetLayout(plugin, modeName);
            Console.WriteLine($"Layout of mode {layout.PluginModeName}:");
            foreach (var workspace in layout.Workspaces)
            {
                Console.WriteLine($"  workspace {workspace.DisplayName}: touch pages {String.Join(", ", workspace.TouchPages.Select(n => layout.TouchPages.GetItem(n)?.DisplayName ?? n))};"
                                  + $" encoder pages {String.Join(", ", workspace.EncoderPages.Select(n => layout.EncoderPages.GetItem(n)?.DisplayName ?? n))};"
                                  + $" wheel pages {String.Join(", ", workspace.WheelPages.Select(n => layout.WheelPages.GetItem(n)?.TemplateName ?? n))}");
            }

            foreach (var page in layout.TouchPages)
            {
                PrintPageItems($"  touch page {page.DisplayName}", page.Commands);
            }

            foreach (var page in layout.EncoderPages)
            {
                PrintPageItems($"  encoder page {page.DisplayName}, commands", page.Commands);
                PrintPageItems($"  encoder page {page.DisplayName}, adjustments", page.Adjustments);
            }
        }

        private static void PrintPageItems(String title, PluginLayout2PageItems items)
        {
            Console.WriteLine(title + ":");
            for (var i = 0; i < items.Count; i++)
            {
                if (!String.IsNullOrEmpty(items[i]?.ActionName))
                {
                    Console.WriteLine($"    {i}: {items[i].ActionName}{(items[i].ActionParameter != null ? " " + items[i].ActionParameter : "")}");
                }
            }
        }

        /// <summary>
        /// The layout editor's edit: one slot of a touch page (found by name or display name) gets
        /// an action, the configuration is saved locally and the plugin hears of the change.
        /// </summary>
        private static void SetLayoutItem(PluginHost host, String[] args)
        {
            var loadedPlugin = host.GetPlugin(HostCommands.Arg(args, 0));
            var layout = GetLayout(loadedPlugin.Plugin, null);
            var pageName = HostCommands.Arg(args, 1);
            var page = layout.TouchPages.FirstOrDefault(p => p.IsSame(pageName) || p.DisplayName.EqualsNoCase(pageName))
                       ?? throw new ArgumentException($"No touch page '{pageName}' in the layout of mode '{layout.PluginModeName}'");
            var actionName = loadedPlugin.ResolveActionName(HostCommands.Arg(args, 3));
            if (!page.Commands.UpdateItem(Int32.Parse(HostCommands.Arg(args, 2)), actionName, HostCommands.OptionalArg(args, 4)))
            {
                throw new ArgumentException($"Touch page '{page.DisplayName}' has slots 0 to {page.Commands.Count - 1}");
            }

            Console.WriteLine(layout.PluginConfiguration.SaveLocal() ? $"Touch page {page.DisplayName} slot {args[2]}: {actionName}; layout saved" : "Layout could not be saved");
            layout.PluginConfiguration.SendModifiedEvent();
        }

        private static void Setting(PluginHost host, String[] args)
        {
            var plugin = host.GetPlugin(HostCommands.Arg(args, 1)).Plugin;
            switch (HostCommands.Arg(args, 0).ToLowerInvariant())
            {
                case "set":
                    plugin.SetPluginSetting(HostCommands.Arg(args, 2), HostCommands.Arg(args, 3));
                    Console.WriteLine($"Setting {args[2]} set");
                    break;
                case "get":
                    Console.WriteLine(plugin.TryGetPluginSetting(HostCommands.Arg(args, 2), out var value) ? $"{args[2]} = {value}" : $"No setting {args[2]}");
                    break;
                case "delete":
                    plugin.DeletePluginSetting(HostCommands.Arg(args, 2));
                    Console.WriteLine($"Setting {args[2]} deleted");
                    break;
                case "list":
                    var names = plugin.ListPluginSettings();
                    Console.WriteLine($"{names.Length} settings{(names.Length > 0 ? ": " + String.Join(", ", names) : "")}");
                    break;
                default:
                    throw new ArgumentException("set, get, delete or list");
            }
        }

        /// <summary>
        /// What the settings panel shows of each preference; for an account, the links that sign
        /// in and out (the sign-in page ends on them).
        /// </summary>
        private static void ListPreferences(Plugin plugin)
        {
            foreach (var preference in plugin.PluginPreferences)
            {
                Console.WriteLine($"{preference.Name} ({preference.Type}) \"{preference.DisplayName}\": {(preference.IsValid ? $"'{preference.Value}'" : "not set")}");
                if (preference is PluginPreferenceAccount account)
                {
                    Console.WriteLine($"  {account.LoginUrlTitle}: {account.LoginUrl}");
                    if (account.HasLogout)
                    {
                        Console.WriteLine($"  {account.LogoutUrlTitle}: {account.LogoutUrl}");
                    }
                }
            }
        }

        /// <summary>
        /// The service is the target of "zalbevanservice:" URLs; the first path segment names the
        /// plugin, whose service events raise the callback.
        /// </summary>
        private static void UrlCallback(PluginHost host, String url)
        {
            var uri = new Uri(url);
            if (!uri.Scheme.EqualsNoCase("zalbevanservice"))
            {
                throw new ArgumentException("Not a zalbevanservice: URL");
            }

            var plugin = host.GetPlugin(uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "").Plugin;
            typeof(PluginServiceEvents).GetMethod("InvokeUrlCallbackReceivedEvent", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(plugin.ServiceEvents, new Object[] { new UrlCallbackReceivedEventArgs(url, uri.PathAndQuery) });
            Console.WriteLine($"Callback passed to plugin '{plugin.Name}'");
        }

        /// <summary>
        /// Plugins loaded later take the language from the thread culture; the loaded ones reload
        /// their strings, and the fonts fall back for the language's characters.
        /// </summary>
        private static void SetLanguage(PluginHost host, String code)
        {
            var culture = CultureInfo.GetCultureInfo(code);
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentUICulture = culture;
            BitmapFonts.SetLanguage(culture.Name);
            foreach (var loadedPlugin in host.Plugins)
            {
                loadedPlugin.Plugin.Localization?.Load(culture);
                Console.WriteLine($"{loadedPlugin.Plugin.Name}: {loadedPlugin.Plugin.Localization?.Count ?? 0} localized strings for '{culture.Name}'");
            }
        }

        private static void Profile(PluginHost host, String[] args)
        {
            var loadedPlugin = host.GetPlugin(HostCommands.Arg(args, 0));
            var plugin = loadedPlugin.Plugin;
            if (args.Length < 2)
            {
                Console.WriteLine($"Profile actions: {String.Join(", ", plugin.EnumerateActionNames(true).OrderBy(n => n))}");
                return;
            }

            var actionName = loadedPlugin.ResolveActionName(args[1]);
            if (!plugin.TryGetProfileActionData(actionName, out var data))
            {
                Console.WriteLine($"No profile action data for {actionName}");
                return;
            }

            Console.WriteLine($"{data.ItemType} \"{data.DisplayName}\"");
            if (data is PluginProfileActionTree tree)
            {
                Console.WriteLine($"  levels: {String.Join(" > ", tree.Levels.Select(l => l.DisplayName))}");
                PrintNode(tree.Root, "  ");
            }
        }

        private static void PrintNode(PluginProfileActionTreeNode node, String indent)
        {
            foreach (var item in node.Items)
            {
                if (item is PluginProfileActionTreeNode child)
                {
                    Console.WriteLine($"{indent}{child.DisplayName}");
                    PrintNode(child, indent + "  ");
                }
                else if (item is PluginProfileActionTreeItem treeItem)
                {
                    Console.WriteLine($"{indent}{treeItem.DisplayName} (parameter {treeItem.ActionParameter})");
                }
            }
        }

        private static void Icon(PluginHost host, String[] args)
        {
            var loadedPlugin = host.GetPlugin(HostCommands.Arg(args, 0));
            var actionString = new ActionString(loadedPlugin.Plugin.Name, loadedPlugin.ResolveActionName(HostCommands.Arg(args, 1)), HostCommands.OptionalArg(args, 2));
            if (!loadedPlugin.Plugin.PluginPackage.TryGetActionIcon(actionString, out var icon))
            {
                Console.WriteLine($"No icon for {actionString.ActionName} in the package");
                return;
            }

            var filePath = Path.GetFullPath(HostCommands.OptionalArg(args, 3) ?? $"{actionString.ActionName.Split('.').Last()}-icon.png");
            File.WriteAllBytes(filePath, icon.ToArray(BitmapImageFormat.Png));
            Console.WriteLine($"Icon {icon.Width}x{icon.Height} written to {filePath}");
        }
    }
}
