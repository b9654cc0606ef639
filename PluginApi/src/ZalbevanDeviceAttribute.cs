/*
 * Defines an attribute for fields that ties each field to one DeviceType. IsDeviceControl reads it
 * from DeviceControlCode fields through reflection.
 */
namespace Zalbevan
{
    using System;

    [AttributeUsage(AttributeTargets.Field)]
    public class ZalbevanDeviceAttribute : Attribute
    {
        private readonly DeviceType _deviceType;

        public DeviceType DeviceType => this._deviceType;

        public ZalbevanDeviceAttribute(DeviceType deviceType)
        {
            this._deviceType = deviceType;
        }
    }
}
