namespace Zalbevan
{
    using System;

    /// <summary>
    /// Keyboard modifier mask sent with a key; flags, combined with |= and tested with HasFlag.
    /// </summary>
    [Flags]
    public enum ModifierKey
    {
        None = 0,
        LeftShift = 0x0001,
        LeftControl = 0x0002,
        LeftAlt = 0x0004,
        LeftMeta = 0x0008,
        RightShift = 0x0010,
        RightControl = 0x0020,
        RightAlt = 0x0040,
        RightMeta = 0x0080,
        CapsLock = 0x0100,
    }
}
