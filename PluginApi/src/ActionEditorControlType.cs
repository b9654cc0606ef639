namespace Zalbevan
{
    /// <summary>
    /// Tag of each action-editor control class.
    /// </summary>
    public enum ActionEditorControlType
    {
        None = 0,
        Button,
        Checkbox,
        DirectorySelector,
        FileSelector,
        Hidden,
        Hyperlink,
        KeyboardKey,
        Label,
        Listbox,
        NumericUpDown,
        Separator,
        Slider,
        TextArea,
        Textbox,
    }
}
