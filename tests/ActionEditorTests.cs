namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Xunit;

    /// <summary>
    /// Action-editor actions: the example's command and adjustment driven through the plugin's
    /// host-facing calls, then the rules they rest on.
    /// </summary>
    public class ActionEditorTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        internal static ActionEditorActionParameters Parameters(params (String Name, String Value)[] values)
            => new ActionEditorActionParameters(values.ToDictionary(v => v.Name, v => v.Value));

        [Fact]
        public void CommandRunsWithTheEnteredValues()
        {
            using (var example = new ExampleHost())
            {
                var plugin = example.Plugin;
                const String name = "Zalbevan.Example.StatusMessageCommand";
                Assert.True(plugin.TryGetActionEditorAction(name, out var action));
                Assert.Equal(new[] { "message", "status" }, action.GetControls().Select(c => c.Name));

                // The editor: an empty required message is not valid, an entered one is; the list
                // box offers the statuses.
                ActionEditorControlState[] States(String message) => new[]
                {
                    new ActionEditorControlState { Name = "message", Value = message },
                    new ActionEditorControlState { Name = "status", Value = "" },
                };
                var started = Assert.Single(action.ControlsStateRequested(States("")));
                Assert.Equal(("message", "validity", "false", "A message is required"), (started.ControlName, started.MessageName, started.MessageValue, started.Hint));
                Assert.Equal("true", Assert.Single(action.ControlValueChanged(States("Disk full"), "message")).MessageValue);
                var items = action.ListboxItemsRequested(States("Disk full"), "status");
                Assert.Equal(new[] { "Normal", "Warning", "Error" }, items.Items.Select(i => i.Name));
                Assert.Equal("Normal", items.SelectedItemName);
                Assert.True(action.ActionEditorFinished(false));

                // The run: the command sets the plugin status from the values.
                using var changed = new ManualResetEventSlim();
                plugin.PluginStatusChanged += (s, e) => changed.Set();
                plugin.EnqueueCommand(new ActionString(plugin.Name, name, null), Parameters(("message", "Disk full"), ("status", "Warning")));
                Assert.True(changed.Wait(Timeout));
                Assert.Equal((PluginStatus.Warning, "Disk full"), (plugin.PluginStatus.Status, plugin.PluginStatus.Message));

                // The device names and draws the action with the saved values.
                Assert.True(plugin.ActionEditorCommands.TryGetCommandDisplayName(name, Parameters(("message", "Disk full")), out var displayName));
                Assert.Equal("Disk full", displayName);
                Assert.True(plugin.ActionEditorCommands.TryGetCommandImage(name, Parameters(("message", "Disk full")), PluginImageSize.Width60, out var image));
                Assert.Equal(60, image.Width);
            }
        }

        [Fact]
        public void AdjustmentRunsWithTheEnteredValuesAndResets()
        {
            using (var example = new ExampleHost())
            {
                var plugin = example.Plugin;
                const String name = "Zalbevan.Example.StepAdjustment";
                var values = new List<String>();
                using var changed = new SemaphoreSlim(0);
                plugin.AdjustmentValueChanged += (s, e) =>
                {
                    values.Add($"{e.ActionName}={e.AdjustmentValue?.GetValueString()}");
                    changed.Release();
                };

                plugin.EnqueueAdjustment(new ActionString(plugin.Name, name, null), Parameters(("step", "5")), 3);
                Assert.True(changed.Wait(Timeout));
                plugin.EnqueueCommand(new ActionString(plugin.Name, PluginAction.GetResetActionName(name), null), Parameters(("step", "5")));
                Assert.True(changed.Wait(Timeout));

                Assert.Equal(new[] { $"{name}=15", $"{name}=0" }, values);
            }
        }

        [Fact]
        public void ParameterSetsCompareByNameAndValueNotOrderOrCase()
        {
            var a = Parameters(("message", "x"), ("status", "Warning"));

            Assert.True(a.IsSameAs(Parameters(("STATUS", "Warning"), ("Message", "x"))));
            Assert.Equal(a.GetHashCode64(), Parameters(("STATUS", "Warning"), ("Message", "x")).GetHashCode64());
            Assert.False(a.IsSameAs(Parameters(("message", "Warning"), ("status", "x"))));
            Assert.False(Parameters(("ab", "c")).IsSameAs(Parameters(("a", "bc"))));
            Assert.False(Parameters(("a", null)).IsSameAs(Parameters(("a", ""))));
            Assert.False(a.IsSameAs(Parameters(("message", "x"))));
            Assert.True(((ActionEditorActionParameters)null).IsSameAs(null));
            Assert.False(Parameters().IsSameAs(null));
        }

        [Fact]
        public void NumberSelectorRejectsBoundsThatDoNotHoldTogether()
        {
            Assert.Throws<ArgumentException>(() => new ActionEditorSlider("s", "S").SetValues(10, 10, 10, 1));
            Assert.Throws<ArgumentException>(() => new ActionEditorSlider("s", "S").SetValues(0, 10, 11, 1));
            Assert.Throws<ArgumentException>(() => new ActionEditorSlider("s", "S").SetValues(0, 10, 5, 0));
            Assert.Throws<ArgumentException>(() => new ActionEditorSlider("s", "S").SetValues(0, 10, 5, 10));

            var selector = new ActionEditorNumericUpDown("s", "S").SetValues(-10, 5, -10, 9.5);
            Assert.Equal((-10.0, 5.0, -10.0, 9.5), (selector.MinimumValue, selector.MaximumValue, selector.DefaultValue, selector.Step));
        }

        [Fact]
        public void KeyboardKeyValuesReadBackAsWritten()
        {
            var key = new ActionEditorKeyboardKeyParameter(new KeyboardKey(VirtualKeyCode.A, ModifierKey.LeftControl | ModifierKey.LeftShift), 1033, "Ctrl+Shift+A", null);
            var keyText = key.ToString();
            Assert.True(ActionEditorKeyboardKeyParameter.TryParse(keyText, out var keyRead));
            Assert.Equal(key, keyRead);
            Assert.Equal(key.GetHashCode(), keyRead.GetHashCode());
            Assert.Equal(("Ctrl+Shift+A", (String)null), (keyRead.DisplayName, keyRead.NativeData));
            Assert.NotEqual(key, ActionEditorKeyboardKeyParameter.Parse(keyText.Replace("LeftShift+", "")));

            var character = new ActionEditorKeyboardKeyParameter('é');
            Assert.Equal("00E9", character.ToString());
            Assert.Equal(character, ActionEditorKeyboardKeyParameter.Parse("00E9"));
            Assert.NotEqual<ActionEditorKeyboardKeyParameter>(character, key);

            // Empty text is the empty value of the control's kind; malformed text is no value.
            Assert.True(ActionEditorKeyboardKeyParameter.TryParse("", ActionEditorKeyboardKeyBehavior.KeyboardChar, out var empty) && empty.IsKeyboardChar() && empty.ToString() == "");
            Assert.True(ActionEditorKeyboardKeyParameter.TryParse(null, ActionEditorKeyboardKeyBehavior.KeyboardKey, out empty) && empty.IsKeyboardKey() && empty.ToString() == "");
            Assert.Null(ActionEditorKeyboardKeyParameter.Parse("zz"));
            Assert.Null(ActionEditorKeyboardKeyParameter.Parse(CombinedString.Combine("A", "1033")));
            Assert.Null(ActionEditorKeyboardKeyParameter.Parse(CombinedString.Combine("A", "layout", "", "")));
        }

        [Fact]
        public void CollectionsReachTheHandlersByNameWithTheirFallbacks()
        {
            var commands = new ActionEditorCommandCollection();
            var command = new OldStyleCommand();
            commands.AddAction(command);
            var states = new StatesCommand();
            commands.AddAction(states);
            var adjustments = new ActionEditorAdjustmentCollection();
            adjustments.AddAction(new NoResetAdjustment());
            var parameters = Parameters(("a", "1"));

            // A press the new handler leaves goes to the old one, with the same event.
            Assert.True(commands.TryProcessButtonEvent(command.Name, parameters, new DeviceButtonEvent2(DeviceButtonEventType.Press)));
            Assert.Same(parameters, command.Pressed);
            Assert.False(commands.TryProcessButtonEvent(command.Name, parameters, new DeviceButtonEvent2(DeviceButtonEventType.Release)));

            // A handler that throws or answers null counts as not handled; unknown names too.
            Assert.False(commands.TryRunCommand(command.Name, parameters));
            Assert.False(commands.TryGetCommandDisplayName(command.Name, parameters, out _));
            Assert.False(commands.TryRunCommand("Unknown", parameters));

            // A state name picks the handler that takes one.
            Assert.True(commands.TryGetCommandDisplayName(states.Name, parameters, out var displayName));
            Assert.Equal("Off state", displayName);
            Assert.True(commands.TryGetCommandDisplayName(states.Name, parameters, "on", out displayName));
            Assert.Equal("On state", displayName);
            Assert.False(commands.TryGetCommandDisplayName(states.Name, parameters, "other", out _));

            // A reset name runs the adjustment's reset only when it has one.
            Assert.False(adjustments.TryRunCommand(PluginAction.GetResetActionName(typeof(NoResetAdjustment).FullName), parameters));
            Assert.True(adjustments.TryApplyAdjustment(typeof(NoResetAdjustment).FullName, parameters, 1));
        }

        private class OldStyleCommand : ActionEditorCommand
        {
            public ActionEditorActionParameters Pressed { get; private set; }

            protected override String GetCommandDisplayName(ActionEditorActionParameters actionParameters) => null;

            protected override Boolean RunCommand(ActionEditorActionParameters actionParameters) => throw new InvalidOperationException();

#pragma warning disable CS0672, CS0618
            protected override Boolean ProcessButtonEvent(ActionEditorActionParameters actionParameters, DeviceButtonEvent buttonEvent)
            {
                this.Pressed = actionParameters;
                return buttonEvent.IsPressed;
            }
#pragma warning restore CS0672, CS0618
        }

        private class StatesCommand : MultistateActionEditorCommand
        {
            public StatesCommand()
            {
                this.AddState("off", "Off state", null);
                this.AddState("on", "On state", null);
            }
        }

        private class NoResetAdjustment : ActionEditorAdjustment
        {
            public NoResetAdjustment()
                : base(false)
            {
            }

            protected override Boolean ApplyAdjustment(ActionEditorActionParameters actionParameters, Int32 diff) => true;

            protected override Boolean RunCommand(ActionEditorActionParameters actionParameters) => true;
        }
    }
}
