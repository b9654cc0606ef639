namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    using Xunit;

    using Zalbevan.NewInputSender;

    /// <summary>
    /// The native API as plugins reach it: the example's keyboard commands through KeyboardApi to
    /// the native keyboard, a client application following its process; then the rules of shortcut
    /// text, key names, modifier labels, device ids and device controls.
    /// </summary>
    [Collection("ForegroundWindow")]
    public class NativeApiTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The keyboard input sent on this thread while the action runs.
        /// </summary>
        private static List<String> SentInput(Action action)
        {
            var threadId = Environment.CurrentManagedThreadId;
            var sent = new List<String>();
            EventHandler<String> onInputSent = (s, input) =>
            {
                if (Environment.CurrentManagedThreadId == threadId)
                {
                    sent.Add(input);
                }
            };
            InputSender.InputSent += onInputSent;
            try
            {
                action();
            }
            finally
            {
                InputSender.InputSent -= onInputSent;
            }
            return sent;
        }

        [Fact]
        public void ShortcutAndTextCommandsReachTheNativeKeyboard()
        {
            using var example = new ExampleHost();
            var plugin = example.Plugin;
            var sent = new BlockingCollection<String>();
            EventHandler<String> onInputSent = (s, input) => sent.Add(input);
            InputSender.InputSent += onInputSent;
            try
            {
                // The host's native API is ZalbevanService's, found by PluginLoader.
                Assert.IsType<NativeApi>(example.Host.NativeApi);

                plugin.EnqueueCommand(new ActionString("Example", "Zalbevan.Example.ShortcutCommand", "{Ctrl}{Shift}A"), null);
                Assert.True(sent.TryTake(out var shortcut, Timeout));
                Assert.Equal("Keyboard character: 'a' (U+0061), modifiers LeftShift, LeftControl, layout current", shortcut);

                plugin.EnqueueCommand(new ActionString("Example", "Zalbevan.Example.TypeTextCommand", "Hi!"), null);
                var typed = new List<String>();
                for (var i = 0; i < 3; i++)
                {
                    Assert.True(sent.TryTake(out var input, Timeout));
                    typed.Add(input);
                }
                Assert.Equal(new[] { "'H'", "'i'", "'!'" }, typed.ConvertAll(t => t.Split(' ')[2]));
            }
            finally
            {
                InputSender.InputSent -= onInputSent;
            }
        }

        /// <summary>
        /// An application whose process has a name no other process has.
        /// </summary>
        private class TestApplication : ClientApplication
        {
            public String ProcessName { get; } = ProcessWatcherTests.NewProcessName();

            protected override String[] GetProcessNames() => new[] { this.ProcessName };
        }

        /// <summary>
        /// Starts a copy of sleep under the given name (a process with that name for 60 seconds).
        /// </summary>
        internal static Process StartNamedProcess(String processName)
        {
            var filePath = Path.Combine(TestPaths.NewTemporaryDirectory(), processName);
            File.Copy("/bin/sleep", filePath);
            File.SetUnixFileMode(filePath, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            return Process.Start(filePath, "60");
        }

        internal static void Kill(Process process)
        {
            process.Kill();
            process.WaitForExit();
        }

        [Fact]
        public void ClientApplicationFollowsItsProcess()
        {
            using var nativeApi = new NativeApi(null);
            nativeApi.Start();
            using var application = new TestApplication();
            var changes = new BlockingCollection<ClientApplicationChangedEventArgs>();
            application.ClientApplicationChanged += (s, e) => changes.Add(e);
            // PluginLoader hands the plugin and the native API to the application this way.
            typeof(ClientApplication).GetMethod("InternalLoad", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(application, new Object[] { null, nativeApi });
            Assert.False(application.IsRunning());

            using var process = StartNamedProcess(application.ProcessName);
            Assert.True(changes.TryTake(out var started, Timeout));
            Assert.Equal((true, false, process.Id), (started.ApplicationRunning, started.ApplicationActive, started.ProcessId));
            Assert.True(application.IsRunning());

            ForegroundWindow.Activate(process.Id);
            Assert.True(changes.TryTake(out var activated, Timeout));
            Assert.Equal((true, true), (activated.ApplicationRunning, activated.ApplicationActive));
            Assert.True(application.IsActive());

            Kill(process);
            Assert.True(changes.TryTake(out var exited, Timeout));
            Assert.Equal((false, false, process.Id), (exited.ApplicationRunning, exited.ApplicationActive, exited.ProcessId));
            Assert.False(application.IsRunning());
        }

        [Fact]
        public void ShortcutTextIsParsedUntilItsFirstFault()
        {
            using (var example = new ExampleHost())
            {
                String[] Send(String text) => SentInput(() => example.Plugin.KeyboardApi.SendShortcut(text)).ToArray();

                // Modifiers add up and apply to the next key only; letters go lowercase; braced
                // key names are keys.
                Assert.Equal(new[]
                {
                    "Keyboard character: 'a' (U+0061), modifiers LeftShift, LeftControl, layout current",
                    "Keyboard character: 'b' (U+0062), modifiers None, layout current",
                    "Keyboard shortcut: key Return, modifiers LeftAlt, layout current",
                }, Send("{Ctrl}{Shift}AB{Alt}{Enter}"));

                // Leader and Closer type the braces themselves, with the pending modifiers.
                Assert.Equal(new[] { "'{'", "'}'" }, Array.ConvertAll(Send("{Leader}{Ctrl}{Closer}"), s => s.Split(' ')[2]));
                Assert.Contains("modifiers LeftControl", Send("{Ctrl}{Closer}")[0]);

                // An unknown name, a stray '}' or a nested '{' stops the text; what was sent stays
                // sent. An unclosed brace at the end is dropped.
                Assert.Empty(Send("{Ctrl}{Bogus}a"));
                Assert.Single(Send("a}b"));
                Assert.Single(Send("a{Ct{rl}b"));
                Assert.Single(Send("a{Ctrl"));
            }
        }

        [Fact]
        public void KeyNamesParseAndFormat()
        {
            Assert.Equal(VirtualKeyCode.Space, "SPACE".GetVirtualKeyCode());
            Assert.Equal(VirtualKeyCode.Digit7, "7".GetVirtualKeyCode());
            Assert.Equal(VirtualKeyCode.Q, "q".GetVirtualKeyCode());
            Assert.Equal(VirtualKeyCode.F5, "F5".GetVirtualKeyCode());
            Assert.False("Bogus".TryParseVirtualKeyCode(out var none));
            Assert.Equal(VirtualKeyCode.None, none);

            // A key with modifiers writes the "+"-joined form that parses back to it.
            Assert.True("LeftControl+LeftShift+A".TryParseKeyboardKey(out var key));
            Assert.Equal((VirtualKeyCode.A, ModifierKey.LeftControl | ModifierKey.LeftShift), (key.VirtualKeyCode, key.ModifierKey));
            Assert.Equal("LeftShift+LeftControl+A", key.ToString());
            Assert.Equal((key.VirtualKeyCode, key.ModifierKey), (key.ToString().GetKeyboardKey().VirtualKeyCode, key.ToString().GetKeyboardKey().ModifierKey));
            Assert.Null("Bogus+A".GetKeyboardKey());
            Assert.Null("LeftControl+Bogus".GetKeyboardKey());
            Assert.Null("".GetKeyboardKey());

            // A character that needs Shift carries it, on top of the caller's modifiers.
            var question = '?'.GetKeyboardKey(ModifierKey.LeftControl);
            Assert.Equal((VirtualKeyCode.Slash, ModifierKey.LeftControl | ModifierKey.LeftShift), (question.VirtualKeyCode, question.ModifierKey));
            Assert.Equal(ModifierKey.None, 'A'.GetKeyboardKey().ModifierKey);
        }

        [Fact]
        public void ModifierFlagsAndLabels()
        {
            // The shortcut words are the modifier flags they name.
            Assert.Equal(ModifierKey.LeftControl, (ModifierKey)KeyboardShortcutModifier.Ctrl);
            Assert.Equal((ModifierKey)KeyboardShortcutModifier.Control, (ModifierKey)KeyboardShortcutModifier.Ctrl);
            Assert.Equal(ModifierKey.LeftMeta, (ModifierKey)KeyboardShortcutModifier.Cmd);
            Assert.Equal(ModifierKey.RightControl, (ModifierKey)KeyboardShortcutModifier.RCtrl);
            Assert.Equal(ModifierKey.LeftAlt | ModifierKey.LeftShift, "LeftAlt,LeftShift".GetModifierKey());
            Assert.Equal(ModifierKey.None, "Bogus".GetModifierKey());

            // Labels come in a fixed order, whatever order the flags were set in, and differ by
            // system.
            var all = ModifierKey.LeftShift | ModifierKey.LeftAlt | ModifierKey.LeftControl | ModifierKey.LeftMeta;
            Assert.Equal("Win + Control + Alt + Shift", all.GetString(true));
            Assert.Equal("Control + Alt + Shift", all.GetString(false));
            Assert.Equal("Ctrl", ModifierKey.RightControl.GetString(true));
            Assert.Equal("Meta + Alt", (ModifierKey.LeftMeta | ModifierKey.LeftAlt).GetString(false));
            Assert.Equal("Meta,Control,Alt,Shift", all.GetNormalizedString(true));
            Assert.Equal("Control,Alt", (ModifierKey.LeftMeta | ModifierKey.LeftAlt).GetNormalizedString(false));
            Assert.Equal("Control", ModifierKey.RightControl.GetNormalizedString(true));
            Assert.Equal("Win + Ctrl + Alt + Shift", all.GetDisplayName(true));
            Assert.Equal("⌘ + ⌥ + Shift", (ModifierKey.LeftControl | ModifierKey.LeftAlt | ModifierKey.LeftShift).GetDisplayName(false));
            Assert.Equal("", ModifierKey.None.GetDisplayName(true));

            // Side-specific modifier keys all map to the left flag; CapsLock only when asked.
            Assert.True(VirtualKeyCode.RightControl.TryConvertVirtualKeyCodeToModifierKey(out var control));
            Assert.Equal(ModifierKey.LeftControl, control);
            Assert.False(VirtualKeyCode.CapsLock.TryConvertVirtualKeyCodeToModifierKey(out _));
            Assert.True(VirtualKeyCode.CapsLock.TryConvertVirtualKeyCodeToModifierKey(true, out var capsLock));
            Assert.Equal(ModifierKey.CapsLock, capsLock);
        }

        [Fact]
        public void DeviceIdsAreClassified()
        {
            // The product counts only with the vendor.
            Assert.True(@"USB\VID_2EC2&PID_0006\6&1".IsZalbevan1Device());
            Assert.True(DeviceHelpers.IsZalbevan1Device(0x2EC2, 0x0005));
            Assert.True(@"USB\VID_2EC2&PID_0005".IsZalbevanDevice());
            Assert.False(@"USB\VID_2EC2&PID_0007".IsZalbevan1Device());
            Assert.False(@"USB\VID_1234&PID_0005".IsZalbevan1Device());
            Assert.False(@"USB\VID_1234&PID_0005".IsZalbevanDevice());
            Assert.False(DeviceHelpers.IsZalbevan1Device(0x1234, 0x0005));
            Assert.False(DeviceHelpers.IsZalbevan1Device(0x2EC2, 0x0007));
            Assert.True(@"usb\vid_04d8&pid_ed50".IsAtmelDevice());
            Assert.False(@"USB\VID_04D8&PID_0001".IsAtmelDevice());

            // The devices with a display are one mask.
            var withDisplay = DeviceHelpers.GetDevicesWithDisplay();
            Assert.Equal(DeviceType.Zalbevan1S, withDisplay & DeviceType.Zalbevan1S);
            Assert.Equal(DeviceType.None, withDisplay & DeviceType.DialPad);
        }

        [Fact]
        public void OverlayPaintsANoticeWhoseSecondaryTextDoesNotFit()
        {
            var overlay = new NativeOverlay();
            File.Delete(overlay.ImageFilePath);

            overlay.Show("hello", null, "\u2030\u2030\u2030");

            Assert.True(File.Exists(overlay.ImageFilePath));
        }

        [Fact]
        public void DeviceControlTextRoundTrips()
        {
            // A control as the configuration writes it reads back as the same control.
            var control = "Button3,Function,CustomMode".GetDeviceControl(DeviceControlType.Button);
            Assert.Equal(new DeviceControl(DeviceControlCode.Button3, DeviceControlModifier.Function | DeviceControlModifier.CustomMode, DeviceControlType.Button), control);
            Assert.Equal("Fn-Button3-cm", control.DisplayName);
            foreach (var text in new[] { "Encoder2", "Wheel,Function", "CustomMode3,CustomMode" })
            {
                Assert.Equal(text, text.GetDeviceControl(DeviceControlType.Encoder).ToPluginConfigurationXmlString());
            }

            // Modifier order does not matter; unknown names read as nothing.
            Assert.Equal("Wheel,Function,CustomMode", "Wheel,CustomMode,Function".GetDeviceControl(DeviceControlType.Encoder).ToPluginConfigurationXmlString());
            Assert.Equal(DeviceControlCode.Null, "Bogus,Function".GetDeviceControl(DeviceControlType.Button).Code);
            Assert.Equal(DeviceControlModifier.Function, "Function,Bogus".GetDeviceControlModifiers());

            // Equal controls are one dictionary key; the type is part of the control.
            var controls = new Dictionary<DeviceControl, String> { ["Wheel,Function".GetDeviceControl(DeviceControlType.Encoder)] = "wheel" };
            Assert.True(controls.ContainsKey(new DeviceControl(DeviceControlCode.Wheel, DeviceControlModifier.Function, DeviceControlType.Encoder)));
            Assert.False(controls.ContainsKey(new DeviceControl(DeviceControlCode.Wheel, DeviceControlModifier.Function, DeviceControlType.Button)));

            // A code tagged for one device belongs to that device only; an untagged one to all.
            Assert.True(DeviceControlCode.Crop.IsDeviceControl(DeviceType.ZalbevanCt));
            Assert.False(DeviceControlCode.Crop.IsDeviceControl(DeviceType.Zalbevan1));
            Assert.True(DeviceControlCode.Button1.IsDeviceControl(DeviceType.Zalbevan1));

            Assert.True(DeviceControlCode.CustomMode5.IsCustomModeControl());
            Assert.False(DeviceControlCode.CustomModeControl1.IsCustomModeControl());
            Assert.True(DeviceControlCode.EditColorWheelOffset.IsColorWheel());
            Assert.False(DeviceControlCode.Crop.IsColorWheel());
        }
    }
}
