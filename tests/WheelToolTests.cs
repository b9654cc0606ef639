namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Xunit;

    using Zalbevan.Devices.Zalbevan2Devices;
    using Zalbevan.Host;

    public class WheelToolTests
    {
        private static readonly String Level = ActionString.ToString("Test", "Level", null);

        private static readonly String Volume = ActionString.ToString("Test", "Volume", null);

        private static String Command(Int32 index) => ActionString.ToString("Test", "Command", $"{index}");

        /// <summary>
        /// The example's wheel page, opened by the host: a dial turn drives the page's adjustment
        /// and a tap on the top-left segment runs that slot's command in the plugin.
        /// </summary>
        [Fact]
        public void ExampleWheelPageTurnsAndTapsIntoThePluginsActions()
        {
            using (var example = new ExampleHost())
            {
                var plugin = example.Plugin;
                using var levelChanged = new ManualResetEventSlim();
                using var counterChanged = new ManualResetEventSlim();
                plugin.AdjustmentValueChanged += (s, e) => levelChanged.Set();
                plugin.ActionImageChanged += (s, e) => { if (e.ActionName.EndsWith("CounterCommand") && e.ActionParameter == "a") counterChanged.Set(); };

                var commands = example.Commands;
                WheelCommands.Register(commands, example.Host);
                var framePath = Path.Combine(example.Directory, "wheel.png");
                commands.Execute($"wheel Example ExampleWheel {framePath}");
                commands.Execute("wturn 3");
                commands.Execute("wtap 100 100");

                Assert.True(levelChanged.Wait(TimeSpan.FromSeconds(20)) && counterChanged.Wait(TimeSpan.FromSeconds(20)));
                Assert.True(plugin.TryGetAdjustmentValueProxy("Zalbevan.Example.LevelAdjustment", null, out var value));
                Assert.Equal("3", value.GetValueString());
                Assert.True(plugin.TryGetActionDisplayNameProxy(new ActionString("Example", "Zalbevan.Example.CounterCommand", "a"), PluginImageSize.Width90, out var counterName));
                Assert.Equal("Count 1", counterName);
                Assert.True(File.Exists(framePath));
                commands.Execute("wclose");
            }
        }

        [Fact]
        public void ClockDrawsFramesOfTheDisplaySize()
        {
            using var tool = new WheelToolAnalogClock();
            using var drawn = new ManualResetEventSlim();
            var size = (0, 0);
            tool.DrawRequest += (s, e) => { size = (e.Image.Width, e.Image.Height); drawn.Set(); };
            tool.Init(null, null, null, null);
            tool.Start();

            Assert.True(drawn.Wait(TimeSpan.FromSeconds(20)));
            tool.Stop();
            Assert.Equal((310, 310), size);
        }

        /// <summary>
        /// Every slot holds a command, so a tap runs the command of the slot its position hits.
        /// </summary>
        [Theory]
        [InlineData(typeof(WheelToolGeneric1x1), 600, 600, 0)]
        [InlineData(typeof(WheelToolGeneric2x1.WheelToolGeneric2x1Horizontal), 318, 600, 0)]
        [InlineData(typeof(WheelToolGeneric2x1.WheelToolGeneric2x1Horizontal), 319, 0, 1)]
        [InlineData(typeof(WheelToolGeneric2x1.WheelToolGeneric2x1Vertical), 600, 318, 0)]
        [InlineData(typeof(WheelToolGeneric2x1.WheelToolGeneric2x1Vertical), 0, 319, 1)]
        [InlineData(typeof(WheelToolGeneric2x2), 318, 318, 0)]
        [InlineData(typeof(WheelToolGeneric2x2), 319, 318, 1)]
        [InlineData(typeof(WheelToolGeneric2x2), 319, 319, 2)]
        [InlineData(typeof(WheelToolGeneric2x2), 318, 319, 3)]
        [InlineData(typeof(WheelToolGeneric2x2Cross), 319, 30, 0)]
        [InlineData(typeof(WheelToolGeneric2x2Cross), 600, 319, 1)]
        [InlineData(typeof(WheelToolGeneric2x2Cross), 419, 600, 2)]
        [InlineData(typeof(WheelToolGeneric2x2Cross), 519, 600, 1)]
        [InlineData(typeof(WheelToolGeneric2x2Cross), 30, 319, 3)]
        [InlineData(typeof(WheelToolGeneric3x1.WheelToolGeneric3x1Horizontal), 368, 0, 0)]
        [InlineData(typeof(WheelToolGeneric3x1.WheelToolGeneric3x1Horizontal), 369, 0, 1)]
        [InlineData(typeof(WheelToolGeneric3x1.WheelToolGeneric3x1Horizontal), 587, 0, 2)]
        [InlineData(typeof(WheelToolGeneric3x1.WheelToolGeneric3x1Vertical), 0, 586, 1)]
        public void TapRunsTheCommandOfTheHitSegment(Type toolType, Int32 x, Int32 y, Int32 slot)
        {
            var tool = (WheelToolGeneric)Activator.CreateInstance(toolType);
            var requests = Start(tool, Level, Enumerable.Range(0, tool.NumberOfActions).Select(Command).ToArray());

            tool.ProcessTouchEvent(new DeviceTouchEvent(DeviceTouchEventType.Tap, x: x, y: y));

            Assert.Equal(new[] { (Command(slot), 0) }, requests);
        }

        /// <summary>
        /// The cross draws each slot's icon on its own axis, top, right, bottom and left, inside the
        /// 310 × 310 frame.
        /// </summary>
        [Fact]
        public void CrossDrawsEachIconOnItsAxisInsideTheFrame()
        {
            var tool = new WheelToolGeneric2x2Cross();
            Start(tool, Level, Enumerable.Range(0, 4).Select(Command).ToArray());
            using var builder = new BitmapBuilder(60, 60);
            builder.Clear(BitmapColor.White);
            using var icon = builder.ToImage();
            tool.SetActions(actionString => new PluginAction(true, "Command", null, null, null, false, true), (actionString, size) => icon.Copy(), (actionString, size) => null);
            Byte[] pixels = null;
            tool.DrawRequest += (s, e) => pixels = e.Image.GetArgbBytes();

            tool.Pause();
            tool.Resume();

            foreach (var (x, y) in new[] { (155, 75), (235, 155), (155, 235), (75, 155) })
            {
                Assert.Equal(new Byte[] { 255, 255, 255, 255 }, ImagingTests.Pixel(pixels, 310, x, y));
            }
        }

        /// <summary>
        /// A plain turn passes its ticks to the adjustment as they are; a turn with Fn held moves
        /// the adjustment one adjustable slot on in the turn's direction, however many ticks,
        /// skipping commands and wrapping at the ends; it stays when no other slot is adjustable.
        /// </summary>
        [Fact]
        public void TurnAdjustsByTicksAndFnTurnStepsToTheNextAdjustableSlot()
        {
            var tool = new WheelToolGeneric2x2();
            var requests = Start(tool, Level, Level, Command(1), Volume, Command(3));
            var fn = (Int32)DeviceControlModifier.Function;

            tool.ProcessEncoderEvent(new DeviceEncoderEvent(-4));
            tool.ProcessEncoderEvent(new DeviceEncoderEvent(5, DeviceControlCode.Null, fn));
            tool.ProcessEncoderEvent(new DeviceEncoderEvent(2));
            tool.ProcessEncoderEvent(new DeviceEncoderEvent(1, DeviceControlCode.Null, fn));
            tool.ProcessEncoderEvent(new DeviceEncoderEvent(3));
            tool.ProcessEncoderEvent(new DeviceEncoderEvent(-1, DeviceControlCode.Null, fn));
            tool.ProcessEncoderEvent(new DeviceEncoderEvent(1));
            Assert.Equal(new[] { (Level, -4), (Volume, 2), (Level, 3), (Volume, 1) }, requests);

            var single = new WheelToolGeneric2x1.WheelToolGeneric2x1Horizontal();
            requests = Start(single, Level, Level, Command(1));
            single.ProcessEncoderEvent(new DeviceEncoderEvent(1, DeviceControlCode.Null, fn));
            single.ProcessEncoderEvent(new DeviceEncoderEvent(1));
            Assert.Equal(new[] { (Level, 1) }, requests);
        }

        /// <summary>
        /// On the axes tool a pan's horizontal distance drives slot 0 and its vertical distance,
        /// sign flipped, slot 1, each scaled by its ratio: times a ratio above 1, divided (truncated)
        /// by one below -1.
        /// </summary>
        [Fact]
        public void AxesPanStepsByTheRatioOfEachAxis()
        {
            var tool = new WheelToolGenericAxes();
            var requests = Start(tool, Level);
            tool.UpdateParameters(new Dictionary<String, String>
            {
                [WheelToolGeneric.ActionsParameterName] = Level + "\n" + Volume,
                [WheelToolGenericAxes.kActionsRatio] = "3\n-2",
            });

            tool.ProcessTouchEvent(new DeviceTouchEvent(DeviceTouchEventType.Move, 5, 5));

            Assert.Equal(new[] { (Level, 15), (Volume, -2) }, requests);
        }

        /// <summary>
        /// Double taps reset the adjustment of the tapped slot; a tap on an adjustment selects it for
        /// the dial; slots left empty, as the default parameters leave them, do nothing.
        /// </summary>
        [Fact]
        public void DoubleTapResetsAndEmptySlotsDoNothing()
        {
            var tool = new WheelToolGeneric2x2();
            var requests = Start(tool, Level, Command(0), Volume);

            tool.ProcessTouchEvent(new DeviceTouchEvent(DeviceTouchEventType.DoubleTap, x: 400, y: 100));
            tool.ProcessTouchEvent(new DeviceTouchEvent(DeviceTouchEventType.Tap, x: 400, y: 100));
            tool.ProcessEncoderEvent(new DeviceEncoderEvent(2));
            tool.ProcessTouchEvent(new DeviceTouchEvent(DeviceTouchEventType.Tap, x: 400, y: 400));
            Assert.Equal(new[] { (new ActionString(Volume).ToResetString(), 0), (Volume, 2) }, requests);

            var empty = new WheelToolGeneric2x1.WheelToolGeneric2x1Horizontal();
            requests = Start(empty, null);
            empty.ProcessTouchEvent(new DeviceTouchEvent(DeviceTouchEventType.Tap, x: 0, y: 0));
            empty.ProcessTouchEvent(new DeviceTouchEvent(DeviceTouchEventType.DoubleTap, x: 600, y: 0));
            empty.ProcessEncoderEvent(new DeviceEncoderEvent(1));
            Assert.Empty(requests);
        }

        /// <summary>
        /// Starts a generic tool on the given adjustment and slots (default parameters when the
        /// adjustment is null); "Level" and "Volume" are adjustments, "Command" is a command. Returns
        /// the execute requests it raises.
        /// </summary>
        private static List<(String, Int32)> Start(WheelToolGeneric tool, String adjustment, params String[] actions)
        {
            var requests = new List<(String, Int32)>();
            tool.SetActions(
                actionString => new ActionString(actionString).PluginName == "Test" ? new PluginAction(new ActionString(actionString).ActionName == "Command", new ActionString(actionString).ActionName, null, null, null, false, true) : null,
                (actionString, size) => null,
                (actionString, size) => null);
            tool.ExecuteRequest += (s, e) => requests.Add((e.ActionName, e.ValueDiff));
            tool.Init(null, null, null, adjustment == null ? null : new Dictionary<String, String>
            {
                [WheelToolGeneric.AdjustmentParameterName] = adjustment,
                [WheelToolGeneric.ActionsParameterName] = String.Join("\n", actions),
            });
            tool.Start();
            return requests;
        }
    }
}
