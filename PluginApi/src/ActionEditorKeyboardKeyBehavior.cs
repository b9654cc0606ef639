namespace Zalbevan
{
    /// <summary>
    /// Whether an action-editor key control captures a key or a character.
    /// </summary>
    public enum ActionEditorKeyboardKeyBehavior
    {
        KeyboardKey = 0,
        KeyboardChar,
    }
}
