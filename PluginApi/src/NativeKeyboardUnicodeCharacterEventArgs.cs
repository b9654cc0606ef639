/*
 * Immutable event data holding a single char. That is one UTF-16 code unit, so a character outside
 * the basic plane cannot fit in one instance.
 */
namespace Zalbevan
{
    using System;

    public class NativeKeyboardUnicodeCharacterEventArgs : EventArgs
    {
        private readonly char unicodeChar;

        public char UnicodeChar
        {
            get
            {
                return this.unicodeChar;
            }
        }

        public NativeKeyboardUnicodeCharacterEventArgs(char unicodeChar)
        {
            this.unicodeChar = unicodeChar;
        }
    }
}
