namespace Zalbevan
{
    /// <summary>
    /// Mouse button for INativeMethods.MouseClick.
    /// </summary>
    public enum MouseButton
    {
        Left,
        Right,
    }
}
