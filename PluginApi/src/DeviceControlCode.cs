namespace Zalbevan
{
    /// <summary>
    /// Identifier of a physical button or knob. A field tagged with ZalbevanDeviceAttribute belongs
    /// to that device only; the custom-mode and colour-wheel codes are consecutive ranges.
    /// </summary>
    public enum DeviceControlCode
    {
        /// <summary>An unknown control name; also the default value.</summary>
        Null = 0,
        Button1,
        Button2,
        Button3,
        Button4,
        Button5,
        Button6,
        Button7,
        Button8,
        Button9,
        Button10,
        Button11,
        Button12,
        Button13,
        Button14,
        Button15,
        Button16,
        Encoder1,
        Encoder2,
        Encoder3,
        Encoder4,
        Encoder5,
        Encoder6,
        Wheel,
        [ZalbevanDevice(DeviceType.ZalbevanCt)]
        Crop,
        CustomMode1,
        CustomMode2,
        CustomMode3,
        CustomMode4,
        CustomMode5,
        CustomModeControl1,
        CustomModeControl2,
        CustomModeControl3,
        CustomModeControl4,
        CustomModeControl5,
        CustomModeControl6,
        CustomModeControl7,
        CustomModeControl8,
        CustomModeControl9,
        CustomModeControl10,
        CustomModeControl11,
        CustomModeControl12,
        CustomModeControl13,
        CustomModeControl14,
        CustomModeControl15,
        CustomModeControl16,
        [ZalbevanDevice(DeviceType.ZalbevanCt)]
        EditColorWheelGain,
        [ZalbevanDevice(DeviceType.ZalbevanCt)]
        EditColorWheelGamma,
        [ZalbevanDevice(DeviceType.ZalbevanCt)]
        EditColorWheelLift,
        [ZalbevanDevice(DeviceType.ZalbevanCt)]
        EditColorWheelOffset,
    }
}
