namespace Zalbevan
{
    /// <summary>
    /// A key combination that an action is bound to (the input key), and optionally the key that is
    /// sent in its place (the output key, null when the action sends none).
    /// </summary>
    public class KeyboardShortcut
    {
        public KeyboardKey InputKey { get; }

        public KeyboardKey OutputKey { get; }

        public KeyboardShortcut(KeyboardKey inputKey, KeyboardKey outputKey)
        {
            this.InputKey = inputKey;
            this.OutputKey = outputKey;
        }
    }
}
