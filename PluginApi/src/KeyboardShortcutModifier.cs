namespace Zalbevan
{
    /// <summary>
    /// Modifier words allowed between braces in shortcut text ("{Ctrl}{Shift}A"); each value is the
    /// ModifierKey it stands for, so it is cast straight to ModifierKey.
    /// </summary>
    public enum KeyboardShortcutModifier
    {
        None = ModifierKey.None,
        Shift = ModifierKey.LeftShift,
        Ctrl = ModifierKey.LeftControl,
        Control = ModifierKey.LeftControl,
        Alt = ModifierKey.LeftAlt,
        Option = ModifierKey.LeftAlt,
        Win = ModifierKey.LeftMeta,
        Cmd = ModifierKey.LeftMeta,
        Command = ModifierKey.LeftMeta,
        Meta = ModifierKey.LeftMeta,
        RShift = ModifierKey.RightShift,
        RCtrl = ModifierKey.RightControl,
        RAlt = ModifierKey.RightAlt,
    }
}
