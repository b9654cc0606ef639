namespace Zalbevan
{
    /// <summary>
    /// Change kind reported by the file-system watchdog.
    /// </summary>
    public enum FileSystemWatchdogEventType
    {
        None = 0,
        Added,
        Changed,
        Deleted,
    }
}
