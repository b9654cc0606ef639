namespace Zalbevan
{
    /// <summary>
    /// Kind of a DeviceButtonEvent2; handlers report false for every kind but Press and Release.
    /// </summary>
    public enum DeviceButtonEventType
    {
        None = 0,
        Press,
        Release,
        LongPress,
    }
}
