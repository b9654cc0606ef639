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
        PanMove = Move,
        PanContinue = Move,
        Tap,
        TapPress = Tap,
        TapRelease,
        DoubleTap,
        DoubleTapRelease = DoubleTap,
        LongPress,
        End,
    }
}
