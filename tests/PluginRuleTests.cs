namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// The rules a plugin run rests on: loading failures, reset naming, mode, device and OS
    /// filters, image sizes, the merging of encoder ticks and names a plugin doesn't have.
    /// </summary>
    public class PluginRuleTests
    {
        [Fact]
        public void LoaderGivesNullWithoutAPlugin()
        {
            var nativeApi = ExamplePluginRun.LoadNativeApi();

            Assert.Null(PluginLoader.Load(Path.Combine(TestPaths.NewTemporaryDirectory(), "Missing.dll"), nativeApi));
            Assert.Null(PluginLoader.Load(typeof(Plugin).Assembly, nativeApi));
        }

        [Fact]
        public void ResetNamesAreMadeOnceAndMatchedIgnoringCase()
        {
            Assert.Equal("Reset#Level", PluginAction.GetResetActionName("Level"));
            Assert.Equal("Reset#Level", PluginAction.GetResetActionName("Reset#Level"));
            Assert.Null(PluginAction.GetResetActionName(null));
            Assert.True(PluginAction.IsResetAction("RESET#Level"));
            Assert.False(PluginAction.IsResetAction("Reset#"));

            var name = "reset#Level";
            Assert.True(PluginAction.TryRemoveResetPrefix(ref name));
            Assert.Equal("Level", name);
            Assert.False(PluginAction.TryRemoveResetPrefix(ref name));
            Assert.Equal("Level", name);

            // An adjustment with reset gets a reset command; a command gets none.
            using (var run = new ExamplePluginRun())
            {
                Assert.True(run.Plugin.GetAction("reset#" + ExamplePluginRun.Level).IsCommand);
                Assert.Equal("Reset: Level", run.DisplayName("Reset#" + ExamplePluginRun.Level, null));
                Assert.False(run.Plugin.HasAction("Reset#" + ExamplePluginRun.Counter));
            }
        }

        [Fact]
        public void ModeAndDeviceFiltersPickTheListedActions()
        {
            var play = new PluginAction(true, "Play", "Play", "", "", false, false, supportedDevices: DeviceType.Zalbevan1 | DeviceType.MicLogi)
                .SetSupportedModes(new[] { "Music" });

            Assert.True(play.IsModeSupported("music"));
            Assert.True(play.IsModeSupported(null));
            Assert.False(play.IsModeSupported("Video"));
            Assert.True(play.IsDeviceSupported(DeviceType.All));
            Assert.False(play.IsDeviceSupported(DeviceType.Zalbevan1 | DeviceType.DialPad));

            using (var run = new ExamplePluginRun())
            {
                run.Plugin.AddAction(play, false);
                String[] Listed(String mode, DeviceType device) => run.Plugin.GetPluginActions(new PluginMode("Example", mode, mode), true, device).Select(a => a.Name).ToArray();

                Assert.Contains("Play", Listed("Music", DeviceType.Zalbevan1));
                Assert.DoesNotContain("Play", Listed("Video", DeviceType.Zalbevan1));
                Assert.DoesNotContain("Play", Listed("Music", DeviceType.DialPad));

                // Only devices from MicLogi on list the command-folder and plugin-information entries.
                Assert.DoesNotContain(Constants.PluginActionName, Listed("Music", DeviceType.Zalbevan1));
                Assert.Contains(Constants.PluginActionName, Listed("Music", DeviceType.MicLogi));
            }
        }

        [Fact]
        public void ParametersAreFilteredByOperatingSystemAndDevice()
        {
            var os = Helpers.GetOperatingSystem();
            var forThisOs = new[] { ("hello", ZalbevanOperatingSystem.All), ("windows", ZalbevanOperatingSystem.Windows), ("mac", ZalbevanOperatingSystem.Mac) }
                .Where(p => (p.Item2 & os) == os).Select(p => p.Item1).ToArray();

            using (var run = new ExamplePluginRun())
            {
                String[] Offered(DeviceType device) => run.Plugin.GetActionParameters("Say", device).Select(p => p.Name).ToArray();

                Assert.Equal(forThisOs.Append("keypad"), Offered(DeviceType.All));
                Assert.Equal(forThisOs, Offered(DeviceType.Zalbevan1));
                Assert.Equal(forThisOs.Append("keypad"), Offered(DeviceType.MXKeypad));
            }

            var windowsOnly = new PluginActionParameter("p", "P", "g", "", ZalbevanOperatingSystem.Windows);
            Assert.True(windowsOnly.IsOsSupported(ZalbevanOperatingSystem.All));
            Assert.False(windowsOnly.IsOsSupported(ZalbevanOperatingSystem.Both));
        }

        [Fact]
        public void ImageSizesMapToPixelsFoldersAndButtons()
        {
            Assert.Equal(new[] { 50, 60, 90 }, new[] { PluginImageSize.Width50, PluginImageSize.Width60, PluginImageSize.Width90 }.Select(s => s.GetSize()));
            Assert.Equal("50x50", PluginImageSize.Width50.GetFolderName());
            Assert.Equal("90x90", PluginImageSize.None.GetFolderName());
            Assert.Equal((52, 52), (PluginImageSize.Width50.GetButtonWidth(), PluginImageSize.Width50.GetButtonHeight()));
            Assert.Equal((60, 52), (PluginImageSize.Width60.GetButtonWidth(), PluginImageSize.Width60.GetButtonHeight()));
            Assert.Equal(PluginImageSize.Width60, "Width60".GetImageSize());
            Assert.Equal(PluginImageSize.None, "Large".GetImageSize());

            Assert.Equal(PluginImageSize.Width90, DeviceType.MuteBox.GetDefaultPluginImageSize());
            Assert.Equal(PluginImageSize.None, DeviceType.DialPad.GetDefaultPluginImageSize());
            Assert.Equal(PluginImageSize.Width50, DeviceType.Zalbevan1.GetDefaultPluginImageSize());
        }

        [Fact]
        public void AdjustmentQueueMergesTicksPerActionAndParameter()
        {
            // The queue's worker does nothing here, so what is queued stays for TryDequeue.
            using (var queue = new PluginAdjustmentQueue("Test", () => { }, 3, 0))
            {
                var level = new ActionString("Test", "Level", null);
                var other = new ActionString("Test", "Other", null);
                queue.EnqueueOrUpdate(level, null, 3);
                queue.EnqueueOrUpdate(level, null, 2);
                queue.EnqueueOrUpdate(other, null, 1);
                queue.EnqueueOrUpdate(other, null, -1);
                queue.EnqueueOrUpdate(level, null, 0);
                queue.EnqueueOrUpdate(new ActionString("Test", "Level", "x"), null, 1);
                queue.EnqueueOrUpdate(new ActionString("Test", "Fourth", null), null, 1);

                Assert.Equal(3, queue.Count);
                Assert.True(queue.TryDequeue(out var actionString, out var diff));
                Assert.Equal((level.ToString(), 5), (actionString.ToString(), diff));
                Assert.True(queue.TryDequeue(out actionString, out diff));
                Assert.Equal(("Level", "x", 1), (actionString.ActionName, actionString.ActionParameter, diff));
                Assert.False(queue.TryDequeue(out _, out _));
            }
        }

        [Fact]
        public void UnknownActionNamesGetThePluginsOwnAnswer()
        {
            using (var run = new ExamplePluginRun())
            {
                var plugin = run.Plugin;
                var gone = new ActionString("Example", "Gone", "x");

                plugin.EnqueueCommand(gone, null);
                run.WaitFor("status Warning No action 'Gone'");
                plugin.EnqueueAdjustment(new ActionString("Example", "GoneDial", null), null, 1);
                run.WaitFor("status Warning No action 'GoneDial'");

                Assert.False(plugin.TryGetActionDisplayNameProxy(gone, PluginImageSize.Width90, out _));
                Assert.Null(plugin.GetActionDisplayName(gone, PluginImageSize.Width90));
                Assert.False(plugin.TryGetActionImageProxy(gone, PluginImageSize.Width90, out _));
                Assert.False(plugin.TryGetAdjustmentValueProxy("Gone", null, out _));
                Assert.False(plugin.TryProcessButtonEvent("Gone", "x", new DeviceButtonEvent2(DeviceButtonEventType.Press)));
                Assert.Empty(plugin.GetActionParameters("Gone"));
                Assert.True(plugin.ShouldActionBeUnassigned(gone.ToString(), null));
                Assert.True(plugin.ShouldActionBeUnassigned(new ActionString("Example", "Say", "gone").ToString(), null));
                Assert.False(plugin.ShouldActionBeUnassigned(new ActionString("Example", "Say", "hello").ToString(), null));
            }
        }
    }
}
