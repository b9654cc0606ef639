namespace Zalbevan
{
    /// <summary>
    /// Kind of physical control a layout item or action is bound to.
    /// </summary>
    public enum DeviceControlType
    {
        Button,
        Encoder,
        Dial,
        Command,
        Adjustment,
        KeypadOrButton,
    }
}
