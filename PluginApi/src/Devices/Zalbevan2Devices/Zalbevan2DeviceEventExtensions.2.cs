/*
 * Reports whether a control event has any modifier set, treating a null event as not pressed.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    public static class Zalbevan2DeviceEventExtensions
    {
        public static Boolean IsFnPressed(this DeviceControlEvent deviceControlEvent)
        {
            // The null-conditional access makes the comparison false for a null event; otherwise
            // any ModifierIds value above zero counts.
            return deviceControlEvent?.ModifierIds > 0;
        }
    }
}
