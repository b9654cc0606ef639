/*
 * Treats any positive ModifierIds value on a control event as Fn being held, and returns false for
 * a null event.
 */
using System;

namespace Zalbevan.Devices.Zalbevan2Devices
{
    public static class Zalbevan2DeviceEventExtensions
    {
        public static Boolean IsFnPressed(this DeviceControlEvent deviceControlEvent)
        {
            if (deviceControlEvent == null)
            {
                return false;
            }

            return deviceControlEvent.ModifierIds > 0;
        }
    }
}
