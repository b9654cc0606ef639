namespace Zalbevan
{
    /// <summary>
    /// Why the operating system session ends.
    /// </summary>
    public enum SessionEndReason
    {
        Unknown = 0,
        Logoff,
        SystemShutdown,
    }
}
