// Part of the stand-in for the host software (see Program.cs): the dial and its round display.
namespace Zalbevan.Host
{
    using System;
    using System.IO;
    using System.Linq;

    using Zalbevan.Devices.Zalbevan2Devices;

    /// <summary>
    /// The commands that stand in for the dial and its round display: a plugin's wheel page (or a
    /// typed template name) opens the wheel tool of that template name; the dial and the touch
    /// screen feed it; its frames are written to a PNG file; its execute requests run the plugin's
    /// commands and adjustments.
    /// </summary>
    public static class WheelCommands
    {
        private static readonly Object frameLock = new Object();

        private static WheelTool tool;

        private static String framePath;

        private static Int32 frameCount;

        private static DateTime framePrinted;

        private static Boolean printNextFrame;

        public static void Register(HostCommands commands, PluginHost host)
        {
            commands.Add("wheel", "wheel <plugin> [wheel page|template name] [file.png] (lists the wheel pages, or opens one on the dial)", a => Open(host, a));
            commands.Add("wturn", "wturn <ticks> [fn]                    (turns the dial, Fn held with 'fn')", a => Input(t => t.ProcessEncoderEvent(new DeviceEncoderEvent(Int32.Parse(HostCommands.Arg(a, 0)), DeviceControlCode.Null,
                HostCommands.OptionalArg(a, 1).EqualsNoCase("fn") ? (Int32)DeviceControlModifier.Function : 0))));
            commands.Add("wtap", "wtap <x> <y>                          (taps the dial's display there)", a => Touch(DeviceTouchEventType.Tap, 0, 0, Int32.Parse(HostCommands.Arg(a, 0)), Int32.Parse(HostCommands.Arg(a, 1))));
            commands.Add("wpan", "wpan <dx> <dy>                        (moves a finger on the display)", a => Touch(DeviceTouchEventType.Move, Int32.Parse(HostCommands.Arg(a, 0)), Int32.Parse(HostCommands.Arg(a, 1)), 0, 0));
            commands.Add("wtouch", "wtouch <DoubleTap|LongPress|Start|End|...> [x] [y]", a => Touch(Enum.Parse<DeviceTouchEventType>(HostCommands.Arg(a, 0), true), 0, 0,
                Int32.Parse(HostCommands.OptionalArg(a, 1) ?? "0"), Int32.Parse(HostCommands.OptionalArg(a, 2) ?? "0")));
            commands.Add("wclose", "wclose                                (stops the wheel tool)", _ => Close());
        }

        private static void Open(PluginHost host, String[] args)
        {
            var plugin = host.GetPlugin(HostCommands.Arg(args, 0)).Plugin;
            var layout = plugin.Configuration2?.GetLayout(plugin.CurrentModeOrSubmode?.Name) ?? plugin.Configuration2?.PluginLayouts.FirstOrDefault();
            var pages = layout?.WheelPages.ToArray() ?? Array.Empty<PluginLayout2WheelPage>();
            var name = HostCommands.OptionalArg(args, 1);
            if (name == null)
            {
                Console.WriteLine($"{pages.Length} wheel pages");
                foreach (var wheelPage in pages)
                {
                    Console.WriteLine($"  {wheelPage.Name} \"{wheelPage.DisplayName}\": template {wheelPage.TemplateName}, {wheelPage.Parameters.Count} parameters");
                }

                return;
            }

            // A wheel page names its tool by template name; a name that is no page is taken as a
            // template name, and the tool starts with its default parameters.
            var page = pages.FirstOrDefault(p => p.Name.EqualsNoCase(name) || p.DisplayName.EqualsNoCase(name));
            var templateName = page?.TemplateName ?? name;
            var tools = new[] { typeof(WheelTool).Assembly, plugin.Assembly }.Distinct().SelectMany(a => a.EnumerateConcreteClasses(typeof(WheelTool).FullName)).ToArray();
            var type = tools.FirstOrDefault(t => t.Name.EqualsNoCase(templateName));
            if (type == null)
            {
                Console.WriteLine($"No wheel tool has the template name '{templateName}'; the tools are: {String.Join(", ", tools.Select(t => t.Name).OrderBy(n => n))}");
                return;
            }

            Close();
            var newTool = (WheelTool)Activator.CreateInstance(type);
            newTool.SetActions(
                actionString => FindPlugin(host, new ActionString(actionString))?.GetAction(new ActionString(actionString).ActionName),
                (actionString, size) => FindPlugin(host, new ActionString(actionString)) is Plugin p && p.TryGetActionImageProxy(new ActionString(actionString), size, out var image) ? image : null,
                (actionString, size) => FindPlugin(host, new ActionString(actionString)) is Plugin p && p.TryGetActionDisplayNameProxy(new ActionString(actionString), size, out var text) ? text : null);
            newTool.DrawRequest += (s, e) => WriteFrame(s, e.Image);
            newTool.ExecuteRequest += (s, e) => Execute(host, e);
            newTool.VibrateRequest += (s, e) => Console.WriteLine($"[wheel] vibrate: waveform {e.WaveformIndex}");

            framePath = Path.GetFullPath(HostCommands.OptionalArg(args, 2) ?? $"{templateName}.png");
            frameCount = 0;
            tool = newTool;
            newTool.Init(host.NativeApi, plugin, page, page?.Parameters);
            newTool.Start();
            Console.WriteLine($"Wheel tool {newTool.TemplateName} \"{newTool.TemplateDisplayName}\" started{(page != null ? $" for wheel page {page.Name}" : "")}; frames go to {framePath}");

            // The display shows the tool's image at once; later frames come from its draw requests.
            printNextFrame = true;
            using (var image = newTool.GetImage())
            {
                WriteFrame(newTool, image);
            }
        }

        private static Plugin FindPlugin(PluginHost host, ActionString actionString)
            => host.Plugins.FirstOrDefault(p => p.Plugin.Name.EqualsNoCase(actionString.PluginName))?.Plugin;

        private static void Touch(DeviceTouchEventType eventType, Int32 dx, Int32 dy, Int32 x, Int32 y)
            => Input(t => t.ProcessTouchEvent(new DeviceTouchEvent(eventType, dx, dy, DeviceControlCode.Null, 0, x, y)));

        private static void Input(Action<WheelTool> process)
        {
            var current = tool ?? throw new InvalidOperationException("No wheel tool is open (wheel <plugin> <wheel page>)");
            printNextFrame = true;
            process(current);
        }

        /// <summary>
        /// Each frame replaces the file; a line is printed for the first frame after an input, and
        /// else at most once a second, as the clock and the star field draw on their own.
        /// </summary>
        private static void WriteFrame(Object sender, BitmapImage image)
        {
            lock (frameLock)
            {
                if (image == null || sender != tool)
                {
                    return;
                }

                frameCount++;
                File.WriteAllBytes(framePath, image.ToArray(BitmapImageFormat.Png));
                if (printNextFrame || DateTime.UtcNow - framePrinted >= TimeSpan.FromSeconds(1))
                {
                    Console.WriteLine($"[wheel] frame {frameCount} ({image.Width}x{image.Height}) written to {framePath}");
                    framePrinted = DateTime.UtcNow;
                    printNextFrame = false;
                }
            }
        }

        /// <summary>
        /// A command (or an adjustment's reset) is queued as a command; anything else as an
        /// adjustment by the request's diff. Actions of a plugin that isn't loaded (the generic
        /// plugin's) are only printed.
        /// </summary>
        private static void Execute(PluginHost host, WheelToolExecuteRequestEventArgs e)
        {
            var actionString = new ActionString(e.ActionName);
            var plugin = FindPlugin(host, actionString);
            if (plugin == null)
            {
                Console.WriteLine($"[wheel] action {actionString.PluginName} {actionString.ActionName} {actionString.ActionParameter} {e.ValueDiff}: no such plugin loaded");
            }
            else if (actionString.IsResetAction() || (plugin.GetAction(actionString.ActionName)?.IsCommand ?? e.ValueDiff == 0))
            {
                plugin.EnqueueCommand(actionString, null);
                Console.WriteLine($"[wheel] command {actionString.ActionName} {actionString.ActionParameter} queued");
            }
            else
            {
                plugin.EnqueueAdjustment(actionString, null, e.ValueDiff);
                Console.WriteLine($"[wheel] adjustment {actionString.ActionName} {actionString.ActionParameter} {e.ValueDiff:+#;-#;0} queued");
            }
        }

        private static void Close()
        {
            var current = tool;
            if (current != null)
            {
                tool = null;
                current.Stop();
                (current as IDisposable)?.Dispose();
                Console.WriteLine($"Wheel tool {current.TemplateName} stopped");
            }
        }
    }
}
