/*
 * Carries one keyboard shortcut reported by the native layer to event handlers: the key, a layout
 * id, a display name and a raw platform data string. All fields are readonly and set once by the
 * constructor, so no handler can change what other subscribers see.
 */
namespace Zalbevan
{
    using System;

    public class NativeKeyboardShortcutEventArgs : EventArgs
    {
        private readonly KeyboardKey keyboardKey;
        private readonly string displayName;
        private readonly uint keyboardLayoutId;
        private readonly string nativeData;

        public KeyboardKey KeyboardKey
        {
            get
            {
                return this.keyboardKey;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
        }

        public uint KeyboardLayoutId
        {
            get
            {
                return this.keyboardLayoutId;
            }
        }

        public string NativeData
        {
            get
            {
                return this.nativeData;
            }
        }

        /// <summary>
        /// The parameter order differs from the field order: the layout id comes second and the
        /// display name last. Null strings are stored as given.
        /// </summary>
        public NativeKeyboardShortcutEventArgs(KeyboardKey keyboardKey, uint keyboardLayoutId, string nativeData, string displayName)
        {
            this.keyboardKey = keyboardKey;
            this.nativeData = nativeData;
            this.keyboardLayoutId = keyboardLayoutId;
            this.displayName = displayName;
        }
    }
}
