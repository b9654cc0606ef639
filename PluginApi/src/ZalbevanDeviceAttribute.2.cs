/*
 * Tags an enum field with a device type; IsDeviceControl reads this tag from DeviceControlCode
 * members to reject codes that belong to another device type.
 */
namespace Zalbevan
{
    using System;

    [AttributeUsage(AttributeTargets.Field)]
    public class ZalbevanDeviceAttribute : Attribute
    {
        private readonly DeviceType _deviceType;

        public DeviceType DeviceType => this._deviceType;

        public ZalbevanDeviceAttribute(DeviceType deviceType) => this._deviceType = deviceType;
    }
}
