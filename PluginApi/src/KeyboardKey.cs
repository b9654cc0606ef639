namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One key plus the modifiers held with it. ToString writes the "+"-joined form that
    /// KeyboardExtensions.TryParseKeyboardKey reads back ("LeftControl+LeftShift+A").
    /// </summary>
    public class KeyboardKey
    {
        public VirtualKeyCode VirtualKeyCode { get; }

        public ModifierKey ModifierKey { get; }

        public KeyboardKey(VirtualKeyCode virtualKeyCode, ModifierKey modifierKey)
        {
            this.VirtualKeyCode = virtualKeyCode;
            this.ModifierKey = modifierKey;
        }

        /// <summary>
        /// A key without a virtual key code is empty, whatever its modifiers.
        /// </summary>
        public Boolean IsEmpty() => this.VirtualKeyCode.IsNone();

        /// <summary>
        /// The user-facing label, e.g. "Ctrl + Shift + A" on Windows.
        /// </summary>
        public String GetDisplayName()
        {
            var modifiers = this.ModifierKey.GetDisplayName();
            var key = this.VirtualKeyCode.ToString();
            if (key.StartsWith("Digit") && key.Length == 6)
            {
                key = key.Substring(5);
            }

            return modifiers.Length > 0 ? $"{modifiers} + {key}" : key;
        }

        public override String ToString()
        {
            var parts = new List<String>();
            foreach (ModifierKey flag in Enum.GetValues(typeof(ModifierKey)))
            {
                if (flag != ModifierKey.None && this.ModifierKey.HasFlag(flag))
                {
                    parts.Add(flag.ToString());
                }
            }

            parts.Add(this.VirtualKeyCode.ToString());
            return String.Join("+", parts);
        }

        /// <summary>
        /// Keys compare by value (ActionEditorKeyboardKeyParameter compares its keys with ==):
        /// the same virtual key with the same modifiers.
        /// </summary>
        public override Boolean Equals(Object obj) => obj is KeyboardKey that && this.VirtualKeyCode == that.VirtualKeyCode && this.ModifierKey == that.ModifierKey;

        public override Int32 GetHashCode() => HashCode.Combine(this.VirtualKeyCode, this.ModifierKey);

        public static Boolean operator ==(KeyboardKey a, KeyboardKey b) => a?.Equals(b) ?? b is null;

        public static Boolean operator !=(KeyboardKey a, KeyboardKey b) => !(a == b);
    }
}
