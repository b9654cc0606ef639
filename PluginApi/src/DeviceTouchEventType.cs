namespace Zalbevan
{
    /// <summary>
    /// Gesture kind of a DeviceTouchEvent.
    /// </summary>
    public enum DeviceTouchEventType
    {
        None = 0,
        Start,
        Move,
        Tap,
        TapRelease,
        DoubleTap,
        LongPress,
        End,
    }
}
