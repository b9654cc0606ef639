namespace Zalbevan
{
    /// <summary>
    /// Kind of a DeviceButtonEvent2; handlers report false for None.
    /// </summary>
    public enum DeviceButtonEventType
    {
        None = 0,
        Press,
        Release,
    }
}
