namespace Zalbevan
{
    using System;

    /// <summary>
    /// Modifier part of a device control id (the Fn layer, a custom mode); component values are added
    /// together when a control name lists several.
    /// </summary>
    [Flags]
    public enum DeviceControlModifier
    {
        None = 0,
        /// <summary>What an unknown modifier name parses to.</summary>
        Null = None,
        Function = 1,
        CustomMode = 2,
    }
}
