// Part of the stand-in for the host software (see Program.cs): the device's buttons, encoders, touch screen and folders.
namespace Zalbevan.Host
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// The commands that stand in for the device: buttons, encoders and the touch screen route
    /// their input to a plugin's actions, and the screen asks the plugin for names, images and
    /// values; dynamic folders open on the device and take its input while open.
    /// </summary>
    public static class DeviceCommands
    {
        private static LoadedPlugin folderPlugin;

        private static (Plugin Plugin, PluginCommandFolder Folder) commandFolder;

        public static void Register(HostCommands commands, PluginHost host)
        {
            commands.Add("actions", "actions <plugin>", a => ListActions(host.GetPlugin(HostCommands.Arg(a, 0))));
            commands.Add("press", "press <plugin> <action> [parameter]", a => Button(host, a, DeviceButtonEventType.Press));
            commands.Add("release", "release <plugin> <action> [parameter]", a => Button(host, a, DeviceButtonEventType.Release));
            commands.Add("turn", "turn <plugin> <action> <ticks> [parameter]", a => Turn(host, a));
            commands.Add("touch", "touch <plugin> <action> <Tap|TapRelease|DoubleTap|LongPress|Move> [dx] [dy] [parameter]", a => Touch(host, a));
            commands.Add("name", "name <plugin> <action> [parameter] [size]", a => Name(host, a));
            commands.Add("image", "image <plugin> <action> [parameter] [size] [file.png|.bmp|.rgb565|.rgb888]", a => Image(host, a));
            commands.Add("value", "value <plugin> <action> [parameter]", a => Value(host, a));
            commands.Add("folder", "folder <plugin> <folder>              (opens a dynamic folder on the device)", a => OpenFolder(host, a));
            commands.Add("fpress", "fpress <button index>                 (presses a button of the open folder or command folder)", a => FolderPress(a));
            commands.Add("fturn", "fturn <encoder index> <ticks>         (turns an encoder of the open folder)", a => FolderTurn(a));
            commands.Add("fclose", "fclose", _ => CloseFolder());
        }

        private static void ListActions(LoadedPlugin loadedPlugin)
        {
            foreach (var action in loadedPlugin.Plugin.GetActions().OrderBy(a => a.Name))
            {
                var parameters = loadedPlugin.Plugin.GetActionParameters(action.Name);
                var parameterText = parameters?.Length > 0 ? " parameters: " + String.Join(", ", parameters.Select(p => p.Name)) : "";
                Console.WriteLine($"{(action.IsCommand ? "command   " : "adjustment")} {action.Name} \"{action.DisplayName}\"{parameterText}");
            }
        }

        private static (LoadedPlugin LoadedPlugin, String ActionName) Resolve(PluginHost host, String[] args)
        {
            var loadedPlugin = host.GetPlugin(HostCommands.Arg(args, 0));
            var actionName = loadedPlugin.ResolveActionName(HostCommands.Arg(args, 1));
            if (!loadedPlugin.Plugin.TryGetAction(actionName, out _))
            {
                // Still routed, so the plugin's own answer to an unknown name shows.
                Console.WriteLine($"Plugin '{loadedPlugin.Plugin.Name}' lists no action '{actionName}'");
            }

            return (loadedPlugin, actionName);
        }

        private static void Button(PluginHost host, String[] args, DeviceButtonEventType eventType)
        {
            var (loadedPlugin, actionName) = Resolve(host, args);
            var parameter = HostCommands.OptionalArg(args, 2);
            var plugin = loadedPlugin.Plugin;

            // The command-folder button opens the folder its parameter names, as the device does.
            if (eventType == DeviceButtonEventType.Press && actionName.EqualsNoCase(Constants.CommandFolderName) && plugin.CommandFolders.TryGetPage(parameter, out var folder))
            {
                CloseFolder();
                commandFolder = (plugin, folder);
                PrintCommandFolder();
                return;
            }

            // The button event goes to the action first; a press it doesn't handle runs the command.
            if (plugin.TryProcessButtonEvent(actionName, parameter, new DeviceButtonEvent2(eventType)))
            {
                Console.WriteLine($"{eventType} handled by {actionName}");
            }
            else if (eventType == DeviceButtonEventType.Press)
            {
                plugin.EnqueueCommand(new ActionString(plugin.Name, actionName, parameter), null);
                Console.WriteLine($"Command {actionName} queued");
            }
            else
            {
                Console.WriteLine($"{eventType} not handled by {actionName}");
            }
        }

        private static void Turn(PluginHost host, String[] args)
        {
            var (loadedPlugin, actionName) = Resolve(host, args);
            var ticks = Int32.Parse(HostCommands.Arg(args, 2));
            var parameter = HostCommands.OptionalArg(args, 3);
            var plugin = loadedPlugin.Plugin;

            if (plugin.TryProcessEncoderEvent(actionName, parameter, new DeviceEncoderEvent(ticks)))
            {
                Console.WriteLine($"Encoder event handled by {actionName}");
                return;
            }

            plugin.EnqueueAdjustment(new ActionString(plugin.Name, actionName, parameter), null, ticks);
            Console.WriteLine($"Adjustment {actionName} {ticks:+#;-#;0} queued");
        }

        private static void Touch(PluginHost host, String[] args)
        {
            var (loadedPlugin, actionName) = Resolve(host, args);
            var eventType = Enum.Parse<DeviceTouchEventType>(HostCommands.Arg(args, 2), true);
            var dx = Int32.Parse(HostCommands.OptionalArg(args, 3) ?? "0");
            var dy = Int32.Parse(HostCommands.OptionalArg(args, 4) ?? "0");
            var handled = loadedPlugin.Plugin.TryProcessTouchEvent(actionName, HostCommands.OptionalArg(args, 5), new DeviceTouchEvent(eventType, dx, dy));
            Console.WriteLine($"Touch {eventType} {(handled ? "handled" : "not handled")} by {actionName}");
        }

        private static PluginImageSize GetSize(String text) => text == null ? PluginImageSize.Width90 : (PluginImageSize)Int32.Parse(text.Replace("Width", ""));

        private static void Name(PluginHost host, String[] args)
        {
            var (loadedPlugin, actionName) = Resolve(host, args);
            var actionString = new ActionString(loadedPlugin.Plugin.Name, actionName, HostCommands.OptionalArg(args, 2));
            var size = GetSize(HostCommands.OptionalArg(args, 3));
            var plugin = loadedPlugin.Plugin;

            // An action-editor action is named with the values saved in its editor; the proxy answers for dynamic actions;
            // page and folder commands are named by GetActionDisplayName.
            Console.WriteLine(EditorCommands.TryGetDisplayName(plugin, actionName, out var displayName) || plugin.TryGetActionDisplayNameProxy(actionString, size, out displayName)
                              || (displayName = plugin.GetActionDisplayName(actionString, size)) != null
                ? $"Display name: {displayName}"
                : $"No display name for {actionName}");
        }

        private static void Image(PluginHost host, String[] args)
        {
            var (loadedPlugin, actionName) = Resolve(host, args);
            var parameter = HostCommands.OptionalArg(args, 2);
            var size = GetSize(HostCommands.OptionalArg(args, 3));
            var actionString = new ActionString(loadedPlugin.Plugin.Name, actionName, parameter);
            var plugin = loadedPlugin.Plugin;

            // An action-editor action is drawn with the values saved in its editor.
            if (!EditorCommands.TryGetImage(plugin, actionName, size, out var image) && (!plugin.TryGetActionImageProxy(actionString, size, out image) || image == null))
            {
                // An action without a drawn image may name an image of an image library.
                image = plugin.TryGetActionLibraryImageProxy(actionString, out var imageName, out var libraryName) ? PluginImages.Instance.GetImage(imageName, libraryName, size) : null;
            }

            if (image == null)
            {
                Console.WriteLine($"No image for {actionName}");
                return;
            }

            if (!image.VerifyBitmapImage())
            {
                Console.WriteLine($"The image of {actionName} failed verification");
                return;
            }

            // A vector image is drawn at the size asked for; the file's extension picks the format (.png, .bmp, .rgb565, .rgb888).
            var filePath = Path.GetFullPath(HostCommands.OptionalArg(args, 4) ?? $"{actionName.Split('.').Last()}-{size.GetSize()}.png");
            var format = Enum.TryParse<BitmapImageFormat>(Path.GetExtension(filePath).TrimStart('.'), true, out var extensionFormat) ? extensionFormat : BitmapImageFormat.Png;
            var bitmap = image.IsVectorImage ? image.VectorToBitmap(size) : image;
            File.WriteAllBytes(filePath, bitmap.ToArray(format));
            Console.WriteLine($"Image {bitmap.Width}x{bitmap.Height} written to {filePath} as {format}");
        }

        private static void Value(PluginHost host, String[] args)
        {
            var (loadedPlugin, actionName) = Resolve(host, args);
            Console.WriteLine(loadedPlugin.Plugin.TryGetAdjustmentValueProxy(actionName, HostCommands.OptionalArg(args, 2), out var value) && value != null
                ? $"Value: {value.GetValueString()}"
                : $"No value for {actionName}");
        }

        private static void OpenFolder(PluginHost host, String[] args)
        {
            var loadedPlugin = host.GetPlugin(HostCommands.Arg(args, 0));
            CloseFolder();
            loadedPlugin.Open(loadedPlugin.FindFolder(HostCommands.Arg(args, 1)));
            folderPlugin = loadedPlugin.OpenFolder != null ? loadedPlugin : null;
            PrintFolder();
        }

        private static void PrintFolder()
        {
            var folder = folderPlugin?.OpenFolder ?? throw new InvalidOperationException("No folder is open");
            Console.WriteLine($"Folder {folder.DisplayName}:");
            var buttons = folderPlugin.GetFolderButtons();
            for (var i = 0; i < buttons.Length; i++)
            {
                Console.WriteLine($"  button {i}: {DescribeFolderAction(folder, buttons[i], true)}");
            }

            var encoders = folderPlugin.GetFolderEncoders();
            for (var i = 0; i < encoders.Length; i++)
            {
                Console.WriteLine($"  encoder {i}: {DescribeFolderAction(folder, encoders[i], false)} = {folder.GetAdjustmentValue(new ActionString(encoders[i]).ActionParameter)}");
            }
        }

        private static String DescribeFolderAction(PluginDynamicFolder folder, String action, Boolean isCommand)
        {
            var actionString = new ActionString(action);
            if (!actionString.ActionName.EqualsNoCase(folder.CommandName) && !actionString.ActionName.EqualsNoCase(folder.AdjustmentName))
            {
                return actionString.ActionName;
            }

            return isCommand
                ? folder.GetCommandDisplayName(actionString.ActionParameter, PluginImageSize.Width90)
                : folder.GetAdjustmentDisplayName(actionString.ActionParameter, PluginImageSize.Width90);
        }

        /// <summary>
        /// The buttons of the open command folder: one for each parameter the plugin gives the folder's command.
        /// </summary>
        private static ActionString[] GetCommandFolderButtons()
            => commandFolder.Plugin.GetActionParameters(commandFolder.Folder.CommandName, LoadedPlugin.Device).Select(p => new ActionString(commandFolder.Plugin.Name, commandFolder.Folder.CommandName, p.Value)).ToArray();

        private static void PrintCommandFolder()
        {
            Console.WriteLine($"Command folder {commandFolder.Folder.DisplayName}:");
            var buttons = GetCommandFolderButtons();
            for (var i = 0; i < buttons.Length; i++)
            {
                Console.WriteLine($"  button {i}: {commandFolder.Plugin.GetActionDisplayName(buttons[i], PluginImageSize.Width90)}");
            }
        }

        private static void FolderPress(String[] args)
        {
            if (commandFolder.Folder != null)
            {
                var button = GetCommandFolderButtons()[Int32.Parse(HostCommands.Arg(args, 0))];
                commandFolder.Plugin.EnqueueCommand(button, null);
                Console.WriteLine($"Command {button.ActionParameter} of folder {commandFolder.Folder.DisplayName} queued");
                return;
            }

            var folder = folderPlugin?.OpenFolder ?? throw new InvalidOperationException("No folder is open");
            var actionString = new ActionString(folderPlugin.GetFolderButtons()[Int32.Parse(HostCommands.Arg(args, 0))]);
            if (actionString.ActionName.EqualsNoCase(folder.CommandName))
            {
                if (!folder.ProcessButtonEvent2(actionString.ActionParameter, new DeviceButtonEvent2(DeviceButtonEventType.Press)))
                {
                    folder.RunCommand(actionString.ActionParameter);
                }
            }
            else if (actionString.ToString().EqualsNoCase(PluginDynamicFolder.NavigateUpActionName) || actionString.ActionName.EqualsNoCase(DynamicFolder.Close))
            {
                CloseFolder();
                return;
            }
            else
            {
                Console.WriteLine($"Generic action {actionString.ActionName}");
            }

            if (folderPlugin?.OpenFolder != null)
            {
                PrintFolder();
            }
        }

        private static void FolderTurn(String[] args)
        {
            var folder = folderPlugin?.OpenFolder ?? throw new InvalidOperationException("No folder is open");
            var actionString = new ActionString(folderPlugin.GetFolderEncoders()[Int32.Parse(HostCommands.Arg(args, 0))]);
            var ticks = Int32.Parse(HostCommands.Arg(args, 1));
            if (!folder.ProcessEncoderEvent(actionString.ActionParameter, new DeviceEncoderEvent(ticks)))
            {
                folder.ApplyAdjustment(actionString.ActionParameter, ticks);
            }

            PrintFolder();
        }

        private static void CloseFolder()
        {
            if (commandFolder.Folder != null)
            {
                Console.WriteLine($"Command folder {commandFolder.Folder.DisplayName} closed");
                commandFolder = default;
            }

            // The plugin may have closed the folder already, through a generic action.
            if (folderPlugin?.OpenFolder != null)
            {
                Console.WriteLine($"Folder {folderPlugin.OpenFolder.DisplayName} closed");
                folderPlugin.CloseFolder();
            }

            folderPlugin = null;
        }
    }
}
