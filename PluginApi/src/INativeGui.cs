namespace Zalbevan
{
    /// <summary>
    /// Handle to the host's user interface that native code needs; passed through, never called here.
    /// </summary>
    public interface INativeGui
    {
    }
}
