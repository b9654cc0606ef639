namespace Zalbevan
{
    using System;

    /// <summary>
    /// Keyboard injection: sends keys, with their modifiers, to the application that has the focus.
    /// </summary>
    public interface INativeKeyboard
    {
        void SendKeyboardShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKey, Int32 keyboardLayoutId, KeyboardShortcutSettings keyboardShortcutSettings);

        void SendKeyboardShortcut(Char character, ModifierKey modifierKey, Int32 keyboardLayoutId, KeyboardShortcutSettings keyboardShortcutSettings);

        /// <summary>
        /// Sends the first count keys of the array, one after the other.
        /// </summary>
        void SendKeyboardShortcuts(KeyboardKey[] keyboardKeys, Int32 count, Int32 keyboardLayoutId, KeyboardShortcutSettings keyboardShortcutSettings);
    }
}
