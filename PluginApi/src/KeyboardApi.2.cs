namespace Zalbevan
{
    using System;
    using System.IO;

    /// <summary>
    /// Provides generic keyboard capabilities for plugins using keyboard shortcuts.
    /// </summary>
    public sealed class KeyboardApi : IDisposable
    {
        private readonly INativeKeyboard _nativeKeyboard;
        private readonly KeyboardShortcutSettings _keyboardShortcutSettings;

        internal KeyboardApi(INativeKeyboard nativeKeyboard, KeyboardShortcutSettings keyboardShortcutSettings)
        {
            this._nativeKeyboard = nativeKeyboard;
            // A null argument falls back to default settings, so the overloads without settings
            // never pass null downstream.
            this._keyboardShortcutSettings = keyboardShortcutSettings ?? new KeyboardShortcutSettings();
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }

        /// <summary>
        /// Sends a keyboard shortcut.
        /// </summary>
        /// <param name="c"><see cref="Char"/> represents a character having a UTF-16 encoding.</param>
        /// <param name="modifierKeys">Pressed <see cref="ModifierKey"/>.</param>
        /// <param name="keyboardLayoutId">Virtual keyboard layout ID or -1 to use current thread layout.</param>
        public void SendShortcut(Char c, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1)
        {
            this.SendShortcut(c, modifierKeys, keyboardLayoutId, this._keyboardShortcutSettings);
        }

        /// <summary>
        /// Sends a keyboard shortcut.
        /// </summary>
        /// <param name="c"><see cref="Char"/> represents a character having a UTF-16 encoding.</param>
        /// <param name="modifierKeys">Pressed <see cref="ModifierKey"/>.</param>
        /// <param name="keyboardLayoutId">Virtual keyboard layout ID or -1 to use current thread layout.</param>
        /// <param name="keyboardShortcutSettings"><see cref="KeyboardShortcutSettings"/> to be used instead of plugin's settings.</param>
        public void SendShortcut(Char c, ModifierKey modifierKeys, Int32 keyboardLayoutId, KeyboardShortcutSettings keyboardShortcutSettings)
        {
            this._nativeKeyboard.SendKeyboardShortcut(c, modifierKeys, keyboardLayoutId, keyboardShortcutSettings);
        }

        /// <summary>
        /// Sends a keyboard shortcut.
        /// </summary>
        /// <param name="virtualKeyCode">Single <see cref="VirtualKeyCode"/> in the shortcut.</param>
        /// <param name="modifierKeys">Pressed <see cref="ModifierKey"/>.</param>
        /// <param name="keyboardLayoutId">Virtual keyboard layout ID or -1 to use current thread layout.</param>
        public void SendShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKeys, Int32 keyboardLayoutId = -1)
        {
            this.SendShortcut(virtualKeyCode, modifierKeys, keyboardLayoutId, this._keyboardShortcutSettings);
        }

        /// <summary>
        /// Sends a keyboard shortcut.
        /// </summary>
        /// <param name="virtualKeyCode">Single <see cref="VirtualKeyCode"/> in the shortcut.</param>
        /// <param name="modifierKeys">Pressed <see cref="ModifierKey"/>.</param>
        /// <param name="keyboardLayoutId">Virtual keyboard layout ID or -1 to use current thread layout.</param>
        /// <param name="keyboardShortcutSettings"><see cref="KeyboardShortcutSettings"/> to be used instead of plugin's settings.</param>
        public void SendShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKeys, Int32 keyboardLayoutId, KeyboardShortcutSettings keyboardShortcutSettings)
        {
            this._nativeKeyboard.SendKeyboardShortcut(virtualKeyCode, modifierKeys, keyboardLayoutId, keyboardShortcutSettings);
        }

        /// <summary>
        /// Sends key strokes to the app.
        /// </summary>
        /// <param name="keyboardKeys">An array representing keyboard shortcut with key code and press state for the key.</param>
        /// <param name="count">Number of keys to read from array.</param>
        /// <param name="keyboardLayoutId">Virtual keyboard layout ID or -1 to use current thread layout.</param>
        public void SendShortcut(KeyboardKey[] keyboardKeys, Int32 count, Int32 keyboardLayoutId = -1)
        {
            this.SendShortcut(keyboardKeys, count, keyboardLayoutId, this._keyboardShortcutSettings);
        }

        /// <summary>
        /// Sends key strokes to the app.
        /// </summary>
        /// <param name="keyboardKeys">An array representing keyboard shortcut with key code and press state for the key.</param>
        /// <param name="count">Number of keys to read from array.</param>
        /// <param name="keyboardLayoutId">Virtual keyboard layout ID or -1 to use current thread layout.</param>
        /// <param name="keyboardShortcutSettings"><see cref="KeyboardShortcutSettings"/> to be used instead of plugin's settings.</param>
        public void SendShortcut(KeyboardKey[] keyboardKeys, Int32 count, Int32 keyboardLayoutId, KeyboardShortcutSettings keyboardShortcutSettings)
        {
            // The count is passed through unchecked against the array length.
            this._nativeKeyboard.SendKeyboardShortcuts(keyboardKeys, count, keyboardLayoutId, keyboardShortcutSettings);
        }

        /// <summary>
        /// Sends key strokes to the application.
        /// </summary>
        /// <param name="input">Multiple format textual string to be checked and dispatched.</param>
        /// <param name="keyboardLayoutId">Virtual keyboard layout ID or -1 to use current thread layout.</param>
        public void SendShortcut(String input, Int32 keyboardLayoutId = -1)
        {
            // Modifiers accumulate until the next key or character is sent, then reset to None.
            var keyboardShortcutModifiers = ModifierKey.None;
            // This starts at -1 so the first character has index 0 in warnings.
            var charactersRead = -1;
            var capture = false;
            var inputString = "";
            // A null input makes StringReader throw ArgumentNullException.
            using var inputReader = new StringReader(input);
            while (true)
            {
                var i = inputReader.Read();
                // At end of input, an unclosed name is dropped without a warning, and so are
                // pending modifiers.
                if (i < 0)
                {
                    break;
                }

                charactersRead += 1;
                // An opening delimiter while a name is already open stops parsing. Characters sent
                // earlier in the string stay sent.
                if (global::p.vb(302) == i)
                {
                    if (capture)
                    {
                        Tracer.Warning(global::o.ux(12510) + charactersRead);
                        return;
                    }

                    capture = true;
                    inputString = "";
                    continue;
                }

                // A closing delimiter without an opening one stops parsing the same way.
                if (global::p.vb(303) == i)
                {
                    if (!capture)
                    {
                        Tracer.Warning(global::o.ux(12495) + charactersRead);
                        return;
                    }

                    capture = false;
                    // Symbol names are tried before modifier names, so a name in both enums is
                    // sent as a key.
                    if (inputString.TryGetEnumValue<KeyboardShortcutSymbol>(out var keyboardShortcutSymbol))
                    {
                        this._nativeKeyboard.SendKeyboardShortcut(
                            (VirtualKeyCode)keyboardShortcutSymbol,
                            keyboardShortcutModifiers,
                            keyboardLayoutId,
                            this._keyboardShortcutSettings);
                        keyboardShortcutModifiers = ModifierKey.None;
                        continue;
                    }

                    var keyboardShortcutModifier = inputString.GetEnumValue(KeyboardShortcutModifier.None);
                    if (keyboardShortcutModifier == KeyboardShortcutModifier.None)
                    {
                        // These two names send the delimiter characters themselves, with any
                        // pending modifiers applied.
                        if (inputString.EqualsNoCase(global::o.ux(12536)))
                        {
                            SendCharacter((Char)global::p.vb(302));
                            continue;
                        }

                        if (inputString.EqualsNoCase(global::o.ux(15888)))
                        {
                            SendCharacter((Char)global::p.vb(303));
                            continue;
                        }

                        // An unknown name stops the whole input; nothing after it is sent.
                        Tracer.Warning(global::o.ux(15903) + inputString + global::o.ux(15881));
                        return;
                    }

                    // The cast relies on KeyboardShortcutModifier and ModifierKey sharing numeric
                    // values. Several modifier names combine with OR, e.g. two tokens before 'a'
                    // send 'a' with both modifiers.
                    keyboardShortcutModifiers |= (ModifierKey)keyboardShortcutModifier;
                    continue;
                }

                // Characters between delimiters only build the name and are never sent on their
                // own.
                if (capture)
                {
                    inputString += (Char)i;
                    continue;
                }

                SendCharacter((Char)i);
            }

            void SendCharacter(Char c)
            {
                // Every character passes through ToLower before sending; any modifier must come
                // from a preceding name.
                c = c.ToLower();
                this._nativeKeyboard.SendKeyboardShortcut(c, keyboardShortcutModifiers, keyboardLayoutId, this._keyboardShortcutSettings);
                // This resets after every character, so a modifier applies to exactly one
                // following key.
                keyboardShortcutModifiers = ModifierKey.None;
            }
        }
    }
}
