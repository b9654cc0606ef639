// Stand-in for the keyboard injection of the Windows native layer, which is not rebuilt here: every key,
// with its modifiers and keyboard layout, goes to InputSender, which records it instead of sending it.
namespace Zalbevan.NewInputSender
{
    using System;

    /// <summary>
    /// The one keyboard of the native API (GetInstance).
    /// </summary>
    public class NativeKeyboard : INativeKeyboard
    {
        private static readonly Lazy<NativeKeyboard> _instance = new Lazy<NativeKeyboard>(() => new NativeKeyboard());

        public static INativeKeyboard GetInstance() => _instance.Value;

        private NativeKeyboard()
        {
        }

        public void SendKeyboardShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKey, Int32 keyboardLayoutId, KeyboardShortcutSettings keyboardShortcutSettings)
            => InputSender.Send(this, $"Keyboard shortcut: key {virtualKeyCode}, modifiers {modifierKey}, layout {NativeKeyboard.GetLayoutText(keyboardLayoutId)}");

        public void SendKeyboardShortcut(Char character, ModifierKey modifierKey, Int32 keyboardLayoutId, KeyboardShortcutSettings keyboardShortcutSettings)
            => InputSender.Send(this, $"Keyboard character: '{character}' (U+{(Int32)character:X4}), modifiers {modifierKey}, layout {NativeKeyboard.GetLayoutText(keyboardLayoutId)}");

        public void SendKeyboardShortcuts(KeyboardKey[] keyboardKeys, Int32 count, Int32 keyboardLayoutId, KeyboardShortcutSettings keyboardShortcutSettings)
        {
            for (var i = 0; i < count; i++)
            {
                this.SendKeyboardShortcut(keyboardKeys[i].VirtualKeyCode, keyboardKeys[i].ModifierKey, keyboardLayoutId, keyboardShortcutSettings);
            }
        }

        /// <summary>
        /// KeyboardApi passes -1 when the caller names no layout: the current one is used then.
        /// </summary>
        private static String GetLayoutText(Int32 keyboardLayoutId) => keyboardLayoutId == -1 ? "current" : $"0x{keyboardLayoutId:X4}";
    }
}
