namespace Zalbevan.Tests
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Xunit;

    /// <summary>
    /// A plugin run in a host, one test per feature: the example plugin's built dll loaded through
    /// PluginLoader and driven through the calls a host makes.
    /// </summary>
    public class PluginRunTests
    {
        // The loader creates the application and the plugin and sets both up, but loads
        // no action; the native API is the one it finds by type name.
        [Fact]
        public void LoaderCreatesPluginAndApplicationWithTheHostsNativeApi()
        {
            var nativeApi = ExamplePluginRun.LoadNativeApi();
            Assert.IsType<NativeApi>(nativeApi);

            var plugin = PluginLoader.Load(ExamplePluginRun.DllPath, nativeApi);

            Assert.NotNull(plugin);
            Assert.Equal("ExampleApplication", plugin.ClientApplication.GetType().Name);
            Assert.Same(nativeApi, plugin.NativeApi);
            // Only what its PluginConfiguration.xml declares: the dynamic actions come with TryLoad.
            Assert.Equal(new[] { "Wave" }, plugin.GetActions().Select(a => a.Name));
            plugin.Dispose();
        }

        // A plugin is named after its type without "Plugin", and its own Load runs in
        // TryLoad after its dynamic actions are in.
        [Fact]
        public void PluginIsNamedAfterItsTypeAndItsLoadRuns()
        {
            using (var run = new ExamplePluginRun())
            {
                Assert.Equal("Example", run.Plugin.Name);
                Assert.Equal(run.Plugin.Assembly.GetName().Version.ToString(), run.Plugin.Info.Version);
                Assert.True(run.Plugin.HasAction("Say"));
                Assert.True(run.Plugin.HasAction(ExamplePluginRun.Counter));
            }
        }

        // A static action runs in the plugin class once no dynamic action or page takes it,
        // and is named by its parameter.
        [Fact]
        public void StaticActionRunsInThePluginClass()
        {
            using (var run = new ExamplePluginRun())
            {
                run.Plugin.EnqueueCommand(new ActionString("Example", "Say", "hello"), null);

                run.WaitFor("status Normal Hello");
                Assert.Equal("Hello", run.DisplayName("Say", "hello"));
            }
        }

        // Dynamic actions are named after their types; a command counts per parameter and
        // redraws, an adjustment turns and its reset companion sets it back.
        [Fact]
        public void DynamicCommandAndAdjustmentRunAndNotify()
        {
            using (var run = new ExamplePluginRun())
            {
                var plugin = run.Plugin;
                plugin.TryGetActionImageProxy(new ActionString("Example", ExamplePluginRun.Counter, "a"), PluginImageSize.Width90, out var before);

                Assert.True(plugin.DynamicCommands.TryRunCommand(ExamplePluginRun.Counter, "a"));
                run.WaitFor($"image {ExamplePluginRun.Counter} a");
                Assert.True(plugin.DynamicCommands.TryRunCommand(ExamplePluginRun.Counter, "a"));
                run.WaitFor($"image {ExamplePluginRun.Counter} a");

                Assert.Equal("Count 2", run.DisplayName(ExamplePluginRun.Counter, "a"));
                Assert.Equal("Count 0", run.DisplayName(ExamplePluginRun.Counter, "b"));
                Assert.True(plugin.TryGetActionImageProxy(new ActionString("Example", ExamplePluginRun.Counter, "a"), PluginImageSize.Width90, out var after));
                Assert.NotEqual(before.ToArray(), after.ToArray());

                Assert.True(plugin.DynamicAdjustments.TryApplyAdjustment(ExamplePluginRun.Level, null, 3));
                run.WaitFor($"value {ExamplePluginRun.Level} 3");
                Assert.True(plugin.DynamicAdjustments.TryApplyAdjustment(ExamplePluginRun.Level, null, -1));
                run.WaitFor($"value {ExamplePluginRun.Level} 2");
                Assert.True(plugin.DynamicAdjustments.TryRunCommand("Reset#" + ExamplePluginRun.Level, null));
                run.WaitFor($"value {ExamplePluginRun.Level} 0");
            }
        }

        // A multistate command steps through its states, a two-state command toggles and
        // turns on; names follow the state, or the state the action string names.
        [Fact]
        public void MultistateAndTwoStateCommandsChangeState()
        {
            using (var run = new ExamplePluginRun())
            {
                var plugin = run.Plugin;
                plugin.EnqueueCommand(new ActionString("Example", ExamplePluginRun.Color, null), null);
                run.WaitFor($"state {ExamplePluginRun.Color}  1");
                Assert.Equal("Green", run.DisplayName(ExamplePluginRun.Color, null));
                Assert.Equal("Blue", run.DisplayName(ExamplePluginRun.Color, null, "Blue"));

                plugin.EnqueueCommand(new ActionString("Example", ExamplePluginRun.Mute, "2"), null);
                run.WaitFor($"state {ExamplePluginRun.Mute} 1 1");
                plugin.EnqueueCommand(new ActionString("Example", ExamplePluginRun.Mute, "1"), null);
                plugin.EnqueueCommand(new ActionString("Example", ExamplePluginRun.Mute, "2"), null);
                run.WaitFor($"state {ExamplePluginRun.Mute} 1 0");
                Assert.Equal("Mute toggle", run.DisplayName(ExamplePluginRun.Mute, "2"));
            }
        }

        // A toggle shows the image given for the off state while off, and the other while on.
        [Fact]
        public void ToggleShowsTheImageGivenForTheStateItIsIn()
        {
            using (var off = new BitmapBuilder(20, 20))
            using (var on = new BitmapBuilder(20, 20))
            {
                off.Clear(BitmapColor.Black);
                on.Clear(BitmapColor.White);
                var toggle = new ImageToggle(off.ToImage(), on.ToImage());

                Assert.Equal(off.ToArray(), toggle.Image(0).ToArray());
                Assert.Equal(on.ToArray(), toggle.Image(1).ToArray());
            }
        }

        private sealed class ImageToggle : PluginTwoStateDynamicCommand
        {
            public ImageToggle(BitmapImage offImage, BitmapImage onImage)
                : base("Light", null, "Test") => this.AddToggleCommand("Light toggle", offImage, onImage);

            public BitmapImage Image(Int32 stateIndex) => this.GetCommandImage("2", stateIndex, PluginImageSize.Width90);
        }

        // The host finds a dynamic folder, initializes it through its private Init (a
        // folder with no group of its own gets the plugin's localized default group), and the
        // folder's buttons and encoder change what it shows and tell the host.
        [Fact]
        public void DynamicFolderOpensAndTakesInput()
        {
            using (var run = new ExamplePluginRun())
            {
                var folderType = run.Plugin.Assembly.GetType(ExamplePluginRun.Numbers);
                var folder = (PluginDynamicFolder)Activator.CreateInstance(folderType);
                typeof(PluginDynamicFolder).GetProperty(nameof(PluginDynamicFolder.GroupName)).SetValue(folder, null);
                var calls = new System.Collections.Concurrent.ConcurrentQueue<String>();
                typeof(PluginDynamicFolder).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(folder, new Object[]
                {
                    run.Plugin,
                    new Action<String, String, DeviceControlType>((p, f, c) => calls.Enqueue($"names {f} {c}")),
                    new Action<String, String, String>((p, a, ap) => calls.Enqueue($"image {a} {ap}")),
                    new Action<String, String, String>((p, a, ap) => calls.Enqueue($"value {a} {ap}")),
                    new Action<String, String, Int32>((a, ap, d) => calls.Enqueue($"generic {a}")),
                });

                Assert.Equal(run.Plugin.Localization.GetString("pluginaction.dynamicfolder.defaultgroupname"), folder.GroupName);
                Assert.True(folder.Load() && folder.Activate());
                var buttons = folder.GetButtonPressActionNames(DeviceType.Zalbevan1).ToArray();
                Assert.Equal(PluginDynamicFolder.NavigateUpActionName, buttons[0]);
                Assert.Equal("DynamicFolderCommand#" + ExamplePluginRun.Numbers, new ActionString(buttons[2]).ActionName);

                folder.RunCommand("2");
                folder.ApplyAdjustment("step", 2);

                Assert.Equal("6 (picked)", folder.GetCommandDisplayName("2", PluginImageSize.Width90));
                Assert.Equal("3", folder.GetAdjustmentValue("step"));

                // "Done" closes the folder: the host gets a generic action request.
                folder.RunCommand("done");
                Assert.Equal(new[]
                {
                    $"image DynamicFolderCommand#{ExamplePluginRun.Numbers} 2",
                    $"value DynamicFolderAdjustment#{ExamplePluginRun.Numbers} step",
                    $"names DynamicFolder#{ExamplePluginRun.Numbers} Button",
                    $"generic {DynamicFolder.Close}",
                }, calls);
            }
        }

        // A command folder is offered as the parameter of the one "Command Folder" action;
        // the button opens the folder, whose buttons are its command's parameters, and a command
        // runs and is named by the folder.
        [Fact]
        public void CommandFolderRunsItsCommands()
        {
            using (var run = new ExamplePluginRun())
            {
                var folder = Assert.IsAssignableFrom<PluginCommandFolder>(Assert.Single(run.Plugin.GetActionParameters(Constants.CommandFolderName)));
                Assert.Equal("Tools", folder.DisplayName);
                Assert.Same(folder, run.Plugin.GetActionParameter(Constants.CommandFolderName, ExamplePluginRun.Tools));
                Assert.Equal(new[] { "hammer", "saw" }, run.Plugin.GetActionParameters(folder.CommandName).Select(p => p.Value));

                run.Plugin.EnqueueCommand(new ActionString("Example", folder.CommandName, "hammer"), null);

                run.WaitFor("status Normal Tool 'hammer' ran");
                Assert.Equal("Tool hammer", run.DisplayName(folder.CommandName, "hammer"));
            }
        }

        // A button page's commands and an encoder page's dials are picked by parameter;
        // the pages run, name, draw and value them, and report a parameter they don't have.
        [Fact]
        public void ButtonAndEncoderPagesTakeInput()
        {
            using (var run = new ExamplePluginRun())
            {
                var plugin = run.Plugin;
                const String lights = PluginDynamicPageBase.CommandNamePrefix + "Zalbevan.Example.LightsPage";
                const String mixer = PluginDynamicEncoderPage.AdjustmentNamePrefix + "Zalbevan.Example.MixerPage";
                Assert.Equal(new[] { "kitchen", "hall" }, plugin.GetActionParameters(lights).Select(p => p.Value));
                Assert.True(plugin.HasAction(mixer));

                plugin.EnqueueCommand(new ActionString("Example", lights, "hall"), null);
                run.WaitFor($"image {lights} hall");
                Assert.Equal("hall on", run.DisplayName(lights, "hall"));
                Assert.True(plugin.TryGetActionImageProxy(new ActionString("Example", lights, "hall"), PluginImageSize.Width60, out var image));
                Assert.Equal(60, image.Width);
                plugin.EnqueueCommand(new ActionString("Example", lights, "attic"), null);
                run.WaitFor("status Warning No light 'attic'");

                plugin.EnqueueAdjustment(new ActionString("Example", mixer, "music"), null, 5);
                plugin.EnqueueAdjustment(new ActionString("Example", mixer, "music"), null, -2);
                plugin.EnqueueAdjustment(new ActionString("Example", mixer, "bass"), null, 1);
                run.WaitFor("status Warning No channel 'bass'");
                Assert.True(plugin.TryGetAdjustmentValueProxy(mixer, "music", out var value));
                Assert.Equal("3", value.GetValueString());
            }
        }

        // A new plugin is "Pending"; the status its Load sets reaches the host at once.
        [Fact]
        public void StatusMessageReachesTheHost()
        {
            var plugin = PluginLoader.Load(ExamplePluginRun.DllPath, ExamplePluginRun.LoadNativeApi());
            Assert.Equal("Pending", plugin.PluginStatus.Message);
            PluginStatusMessage reported = null;
            plugin.PluginStatusChanged += (s, e) => reported = e.PluginStatus;

            plugin.TryLoad();

            Assert.Equal(PluginStatus.Normal, reported.Status);
            Assert.Equal("Example plugin is ready", reported.Message);
            Assert.Same(reported, plugin.PluginStatus);
            plugin.TryUnload();
            plugin.Dispose();
        }

        // A plugin asks the host to run a generic action, and generic actions' parameters
        // are offered for names the plugin doesn't have. The request, like the plugin's
        // other change notices, comes on the thread pool (status changes come at once).
        [Fact]
        public void GenericActionsAreAskedForAndOffered()
        {
            using (var run = new ExamplePluginRun())
            {
                var requestThread = new TaskCompletionSource<Int32>();
                run.Plugin.ExecuteGenericActionRequest += (s, e) => requestThread.TrySetResult(Environment.CurrentManagedThreadId);

                run.Plugin.ExecuteGenericAction(CommonStrings.AdjustVolumeToggleMuteCommand, "x", 2);

                run.WaitFor($"generic {CommonStrings.AdjustVolumeToggleMuteCommand} x 2");
                Assert.True(requestThread.Task.Wait(TimeSpan.FromSeconds(30)));
                Assert.NotEqual(Environment.CurrentManagedThreadId, requestThread.Task.Result);
                Assert.Equal(GenericActions.GetActionParameters(CommonStrings.AdjustVolumeToggleMuteCommand).Select(p => p.Name),
                    run.Plugin.GetActionParameters(CommonStrings.AdjustVolumeToggleMuteCommand).Select(p => p.Name));
            }
        }

        // TryUnload takes the dynamic actions out again; what the plugin's own Load added
        // stays until the plugin goes.
        [Fact]
        public void TryUnloadRemovesTheDynamicActions()
        {
            var run = new ExamplePluginRun();
            Assert.True(run.Plugin.CanLoad());

            run.Plugin.TryUnload();

            Assert.False(run.Plugin.HasAction(ExamplePluginRun.Counter));
            Assert.False(run.Plugin.HasAction(ExamplePluginRun.Level));
            Assert.True(run.Plugin.HasAction("Say"));

            // Loaded again, the pages and the command folder register their actions anew.
            Assert.True(run.Plugin.TryLoad());
            Assert.True(run.Plugin.HasAction(Constants.CommandFolderName));
            Assert.True(run.Plugin.HasAction(ExamplePluginRun.Counter));
            run.Plugin.Dispose();
        }

        // Press, release and touch go to the action that takes them; a press it doesn't
        // take is queued as a command.
        [Fact]
        public void ButtonAndTouchEventsReachTheirAction()
        {
            using (var run = new ExamplePluginRun())
            {
                var plugin = run.Plugin;
                Assert.True(plugin.TryProcessButtonEvent(ExamplePluginRun.Hold, (String)null, new DeviceButtonEvent2(DeviceButtonEventType.Press)));
                Assert.Equal("Held", run.DisplayName(ExamplePluginRun.Hold, null));
                Assert.True(plugin.TryProcessButtonEvent(ExamplePluginRun.Hold, (String)null, new DeviceButtonEvent2(DeviceButtonEventType.Release)));
                Assert.Equal("Released", run.DisplayName(ExamplePluginRun.Hold, null));
                Assert.True(plugin.TryProcessTouchEvent(ExamplePluginRun.Hold, (String)null, new DeviceTouchEvent(DeviceTouchEventType.Move, 5, -2)));
                Assert.Equal("Move 5,-2", run.DisplayName(ExamplePluginRun.Hold, null));

                Assert.False(plugin.TryProcessButtonEvent(ExamplePluginRun.Counter, "b", new DeviceButtonEvent2(DeviceButtonEventType.Press)));
                Assert.False(plugin.TryProcessTouchEvent(ExamplePluginRun.Counter, "b", new DeviceTouchEvent(DeviceTouchEventType.Tap)));
                plugin.EnqueueCommand(new ActionString("Example", ExamplePluginRun.Counter, "b"), null);
                run.WaitFor($"image {ExamplePluginRun.Counter} b");
            }
        }

        // Encoder ticks queued in a burst all reach the adjustment.
        [Fact]
        public void EncoderTicksReachTheAdjustment()
        {
            using (var run = new ExamplePluginRun())
            {
                var adjustment = new ActionString("Example", ExamplePluginRun.Level, null);
                Assert.False(run.Plugin.TryProcessEncoderEvent(ExamplePluginRun.Level, (String)null, new DeviceEncoderEvent(1)));
                foreach (var ticks in new[] { 1, 1, 1, 1, 1, -2 })
                {
                    run.Plugin.EnqueueAdjustment(adjustment, null, ticks);
                }

                run.WaitFor($"value {ExamplePluginRun.Level} 3");
            }
        }

        // The host's lists (button devices get the command-folder and plugin-information
        // entries), parameters, images and values.
        [Fact]
        public void HostGetsListsParametersImagesAndValues()
        {
            using (var run = new ExamplePluginRun())
            {
                var plugin = run.Plugin;
                var mode = plugin.Modes.Single();
                var commands = plugin.GetPluginActions(mode, true, DeviceType.MicLogi).Select(a => a.Name).ToArray();
                Assert.Contains(Constants.CommandFolderName, commands);
                Assert.Contains(Constants.PluginActionName, commands);
                Assert.Contains(ExamplePluginRun.Counter, commands);
                Assert.Contains(ExamplePluginRun.Level, plugin.GetPluginActions(mode, false, DeviceType.MicLogi).Select(a => a.Name));
                Assert.Equal(new[] { "a", "b" }, plugin.GetActionParameters(ExamplePluginRun.Counter).Select(p => p.Name));

                Assert.True(plugin.TryGetActionImageProxy(new ActionString("Example", ExamplePluginRun.Counter, "a"), PluginImageSize.Width60, out var image));
                Assert.Equal((60, 60), (image.Width, image.Height));
                Assert.Equal("0", run.Value(ExamplePluginRun.Level));
            }
        }
    }
}
