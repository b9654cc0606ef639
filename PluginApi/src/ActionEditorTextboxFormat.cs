namespace Zalbevan
{
    /// <summary>
    /// Input format preset of an action-editor textbox; Any is the only one handled.
    /// </summary>
    public enum ActionEditorTextboxFormat
    {
        Any = 0,
    }
}
