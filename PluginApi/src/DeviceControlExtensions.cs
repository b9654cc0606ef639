/*
 * Turns configuration text into device control codes, modifiers and DeviceControl instances, and
 * answers questions about codes and modifier flags. Comma-separated names are split with SplitCsv:
 * the first item is taken as the control code, and the remaining items are combined into
 * modifiers. Whether a code belongs to a device comes from the ZalbevanDeviceAttribute on its
 * DeviceControlCode field, read through reflection.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class DeviceControlExtensions
    {
        /// <summary>
        /// Separates the control code from its modifiers in one control ("Code,Function,CustomMode").
        /// </summary>
        public const Char InformationSeparator = ',';

        public static DeviceControl GetDeviceControl(this String controlName, DeviceControlType controlType)
        {
            var components = controlName.SplitCsv(InformationSeparator);
            if (components.Length > 0)
            {
                // Modifier values after the first item are added together as integers. So
                // "Code,Function,CustomMode" yields Function plus CustomMode, which is the layout
                // ToPluginConfigurationXmlString writes.
                var functionDeviceControlModifiers =
                    (from c in components.Skip(1) select c.GetDeviceControlModifier())
                    .Cast<Int32>()
                    .Sum(x => x);

                // A single item means no modifiers. Input that splits into zero items skips this
                // block and returns null.
                var deviceControlModifier = components.Length == 1 ? DeviceControlModifier.None : (DeviceControlModifier)functionDeviceControlModifiers;

                return new DeviceControl(components[0].GetDeviceControlCode(), deviceControlModifier, controlType);
            }

            return null;
        }

        public static DeviceControlCode GetDeviceControlCode(this String controlName)
        {
            if (controlName == null)
            {
                return default(DeviceControlCode);
            }

            return controlName.GetEnumValue(default(DeviceControlCode));
        }

        public static DeviceControlCode[] GetDeviceControlCodes(this String controlNames)
        {
            return (from n in controlNames.SplitCsv(InformationSeparator) select n.GetDeviceControlCode()).ToArray();
        }

        public static Boolean IsCustomModeControl(this DeviceControlCode controlCode)
        {
            // This relies on the numeric values of CustomMode1 through CustomMode5 bracketing
            // every custom-mode code. IsColorWheel uses the same range approach with its own
            // bounds.
            return controlCode >= DeviceControlCode.CustomMode1 && controlCode <= DeviceControlCode.CustomMode5;
        }

        public static Boolean IsDeviceControl(this DeviceControlCode controlCode, DeviceType deviceType)
        {
            // A value with no named field, such as a bare number, gives an empty member array, so
            // the chain below ends with no attribute.
            var member = typeof(DeviceControlCode).GetMember(controlCode.ToString());
            var deviceTypeAttribute = member?.FirstOrDefault()?.GetCustomAttribute<ZalbevanDeviceAttribute>();
            // Without the attribute, this is default(DeviceType). A code tagged with any type
            // other than Unknown belongs only to that device type; otherwise it counts as present
            // on every device.
            var zalbevanDeviceType = (deviceTypeAttribute?.DeviceType).GetValueOrDefault();

            if (zalbevanDeviceType != DeviceType.Unknown)
            {
                return deviceType == zalbevanDeviceType;
            }

            return true;
        }

        public static Boolean IsCrop(this DeviceControlCode deviceControlCode)
        {
            return deviceControlCode == DeviceControlCode.Crop;
        }

        public static Boolean IsColorWheel(this DeviceControlCode deviceControlCode)
        {
            return deviceControlCode >= DeviceControlCode.EditColorWheelGain && deviceControlCode <= DeviceControlCode.EditColorWheelOffset;
        }

        public static Boolean HasFunctionFlag(this DeviceControlModifier controlModifier)
        {
            // True only when every bit of Function is set in the value.
            return (controlModifier & DeviceControlModifier.Function) == DeviceControlModifier.Function;
        }

        public static Boolean HasCustomModeFlag(this DeviceControlModifier controlModifier)
        {
            return (controlModifier & DeviceControlModifier.CustomMode) == DeviceControlModifier.CustomMode;
        }

        public static DeviceControlModifier GetDeviceControlModifier(this String controlModifierName)
        {
            if (controlModifierName == null)
            {
                return DeviceControlModifier.None;
            }

            return controlModifierName.GetEnumValue(DeviceControlModifier.None);
        }

        public static DeviceControlModifier GetDeviceControlModifiers(this String controlModifierNames)
        {
            // This sums modifiers the same way GetDeviceControl does, but with no leading code
            // item. An empty sequence sums to zero.
            var functionDeviceControlModifiers =
                    (from c in controlModifierNames.SplitCsv(InformationSeparator) select c.GetDeviceControlModifier())
                    .Cast<Int32>()
                    .Sum(x => x);

            return (DeviceControlModifier)functionDeviceControlModifiers;
        }
    }
}
