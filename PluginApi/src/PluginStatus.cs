namespace Zalbevan
{
    /// <summary>
    /// Plugin health shown to the user; Normal is the default.
    /// </summary>
    public enum PluginStatus
    {
        Normal = 0,
        Warning,
        Error,
    }
}
