/*
 * Checks rules the plugin runtime relies on. Covered here: PluginLoader returning null, how
 * reset-action names are built and matched, mode and device filters on actions, OS and device
 * filters on parameters, how PluginAdjustmentQueue merges ticks, and the answers a plugin gives
 * for names it does not have. Tests that need a live plugin load the built example through
 * ExamplePluginRun, which records status events as lines that WaitFor can match.
 */
namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// The rules a plugin run rests on: loading failures, reset naming, mode, device and OS
    /// filters, the merging of encoder ticks and names a plugin doesn't have.
    /// </summary>
    public class PluginRuleTests
    {
        [Fact]
        public void LoaderGivesNullWithoutAPlugin()
        {
            // The native API is loaded the same way a host loads it, so that the null results
            // below come from the plugin lookup itself and not from a missing API.
            var nativeApi = ExamplePluginRun.LoadNativeApi();

            Assert.Null(PluginLoader.Load(Path.Combine(TestPaths.NewTemporaryDirectory(), "Missing.dll"), nativeApi));
            // An assembly without a plugin, here the one that defines Plugin itself, also gives
            // null rather than throwing.
            Assert.Null(PluginLoader.Load(typeof(Plugin).Assembly, nativeApi));
        }

        [Fact]
        public void ResetNamesAreMadeOnceAndMatchedIgnoringCase()
        {
            Assert.Equal("Reset#Level", PluginAction.GetResetActionName("Level"));
            // The prefix is added only once: a name that already carries it comes back unchanged.
            Assert.Equal("Reset#Level", PluginAction.GetResetActionName("Reset#Level"));
            Assert.Null(PluginAction.GetResetActionName(null));
            Assert.True(PluginAction.IsResetAction("RESET#Level"));
            // The prefix alone does not count as a reset name; a name must follow it.
            Assert.False(PluginAction.IsResetAction("Reset#"));

            var name = "reset#Level";
            Assert.True(PluginAction.TryRemoveResetPrefix(ref name));
            Assert.Equal("Level", name);
            // Once the prefix is gone, a second call reports false and leaves the name as it is.
            Assert.False(PluginAction.TryRemoveResetPrefix(ref name));
            Assert.Equal("Level", name);

            // An adjustment with reset gets a reset command; a command gets none.
            using (var run = new ExamplePluginRun())
            {
                // The lookup uses a lower-case prefix to show that it ignores case. The generated
                // reset entry is a command even though its base action is an adjustment.
                Assert.True(run.Plugin.GetAction("reset#" + ExamplePluginRun.Level).IsCommand);
                Assert.Equal("Reset: Level", run.DisplayName("Reset#" + ExamplePluginRun.Level, null));
                Assert.False(run.Plugin.HasAction("Reset#" + ExamplePluginRun.Counter));
            }
        }

        [Fact]
        public void ModeAndDeviceFiltersPickTheListedActions()
        {
            // The action supports two devices and one mode. The cases below show how each filter
            // treats its input.
            var play = new PluginAction(true, "Play", "Play", "", "", false, false, supportedDevices: DeviceType.Zalbevan1 | DeviceType.MicLogi)
                .SetSupportedModes(new[] { "Music" });

            Assert.True(play.IsModeSupported("music"));
            // Passing a null mode means no mode filter applies, so the check passes.
            Assert.True(play.IsModeSupported(null));
            Assert.False(play.IsModeSupported("Video"));
            Assert.True(play.IsDeviceSupported(DeviceType.All));
            // Passing DeviceType.All is accepted, but a mask that adds the DialPad to Zalbevan1 is
            // not.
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
            // Keeps each parameter whose OS flags include the current system. On Windows, for
            // example, this gives ["hello", "windows"]. The list stays in declaration order, which
            // the equality checks below depend on.
            var forThisOs = new[] { ("hello", ZalbevanOperatingSystem.All), ("windows", ZalbevanOperatingSystem.Windows), ("mac", ZalbevanOperatingSystem.Mac) }
                .Where(p => (p.Item2 & os) == os).Select(p => p.Item1).ToArray();

            using (var run = new ExamplePluginRun())
            {
                String[] Offered(DeviceType device) => run.Plugin.GetActionParameters("Say", device).Select(p => p.Name).ToArray();

                // The "keypad" parameter comes after the OS-filtered ones and is offered for All
                // and MXKeypad but not for Zalbevan1.
                Assert.Equal(forThisOs.Append("keypad"), Offered(DeviceType.All));
                Assert.Equal(forThisOs, Offered(DeviceType.Zalbevan1));
                Assert.Equal(forThisOs.Append("keypad"), Offered(DeviceType.MXKeypad));
            }

            var windowsOnly = new PluginActionParameter("p", "P", "g", "", ZalbevanOperatingSystem.Windows);
            Assert.True(windowsOnly.IsOsSupported(ZalbevanOperatingSystem.All));
            // Asking with All accepts a Windows-only parameter, but asking with Both rejects it.
            Assert.False(windowsOnly.IsOsSupported(ZalbevanOperatingSystem.Both));
        }

        [Fact]
        public void AdjustmentQueueMergesTicksPerActionAndParameters()
        {
            // The queue's worker does nothing here, so what is queued stays for TryDequeue.
            using (var queue = new PluginAdjustmentQueue("Test", () => { }, 5, 0))
            {
                var level = new ActionString("Test", "Level", null);
                var other = new ActionString("Test", "Other", null);
                queue.EnqueueOrUpdate(level, null, 3);
                queue.EnqueueOrUpdate(level, null, 2);
                queue.EnqueueOrUpdate(other, null, 1);
                queue.EnqueueOrUpdate(other, null, -1);
                queue.EnqueueOrUpdate(level, null, 0);
                queue.EnqueueOrUpdate(new ActionString("Test", "Level", "x"), null, 1);
                // Editor values merge when they are the same set, in any order and case.
                queue.EnqueueOrUpdate(level, ActionEditorTests.Parameters(("a", "1"), ("b", "2")), 2);
                queue.EnqueueOrUpdate(level, ActionEditorTests.Parameters(("B", "2"), ("A", "1")), 3);
                queue.EnqueueOrUpdate(level, ActionEditorTests.Parameters(("a", "2"), ("b", "1")), 1);
                // With five distinct entries the queue is full, so "Sixth" is dropped and never
                // dequeued.
                queue.EnqueueOrUpdate(new ActionString("Test", "Sixth", null), null, 1);
                // A full queue still merges a turn of an action it holds.
                queue.EnqueueOrUpdate(level, null, 1);

                Assert.Equal(5, queue.Count);
                var dequeued = new List<(String, String, Int32)>();
                while (queue.TryDequeue(out var actionString, out var parameters, out var diff))
                {
                    // Parameter values are joined in key order, so {a:1, b:2} reads "1,2" and
                    // {a:2, b:1} reads "2,1".
                    dequeued.Add((actionString.ToString(), parameters == null ? null : String.Join(",", parameters.Parameters.OrderBy(p => p.Key).Select(p => p.Value)), diff));
                }

                // Entries come out in the order each one was first queued. The same-set pair
                // merged to 2 + 3 = 5, while the swapped values stayed a separate entry with 1.
                Assert.Equal(new[] { (level.ToString(), (String)null, 6), (new ActionString("Test", "Level", "x").ToString(), null, 1), (level.ToString(), "1,2", 5), (level.ToString(), "2,1", 1) }, dequeued);
            }
        }

        [Fact]
        public void AdjustmentValueWithoutAFormatShowsZero()
        {
            // A value created without a format string is shown as plain "0".
            Assert.Equal("0", new PluginAdjustmentValue(0.0, 0.0, 100.0, 0.0).GetValueString());
        }

        [Fact]
        public void UnknownActionNamesGetThePluginsOwnAnswer()
        {
            using (var run = new ExamplePluginRun())
            {
                var plugin = run.Plugin;
                var gone = new ActionString("Example", "Gone", "x");

                plugin.EnqueueCommand(gone, null);
                // For an unknown name, the plugin sends a Warning status that names the action.
                // WaitFor fails the test if that status does not arrive within 30 seconds.
                run.WaitFor("status Warning No action 'Gone'");
                plugin.EnqueueAdjustment(new ActionString("Example", "GoneDial", null), null, 1);
                run.WaitFor("status Warning No action 'GoneDial'");

                // Each query on an unknown action answers false, null or empty rather than
                // throwing.
                Assert.False(plugin.TryGetActionDisplayNameProxy(gone, PluginImageSize.Width90, out _));
                Assert.Null(plugin.GetActionDisplayName(gone, PluginImageSize.Width90));
                Assert.False(plugin.TryGetActionImageProxy(gone, PluginImageSize.Width90, out _));
                Assert.False(plugin.TryGetAdjustmentValueProxy("Gone", null, out _));
                Assert.False(plugin.TryProcessButtonEvent("Gone", "x", new DeviceButtonEvent2(DeviceButtonEventType.Press)));
                Assert.Empty(plugin.GetActionParameters("Gone"));
                Assert.True(plugin.ShouldActionBeUnassigned(gone.ToString(), null));
                // A known action is flagged for unassignment when its parameter is unknown, but
                // not when the parameter exists.
                Assert.True(plugin.ShouldActionBeUnassigned(new ActionString("Example", "Say", "gone").ToString(), null));
                Assert.False(plugin.ShouldActionBeUnassigned(new ActionString("Example", "Say", "hello").ToString(), null));
                // A Mute action with the parameter "2" stays assigned.
                Assert.False(plugin.ShouldActionBeUnassigned(new ActionString("Example", ExamplePluginRun.Mute, "2").ToString(), null));
            }
        }
    }
}
