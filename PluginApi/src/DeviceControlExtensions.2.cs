/*
 * Converts control and modifier names from strings into the enum values used by DeviceControl, and
 * sorts control codes into groups. A string is split with SplitCsv: the first component becomes
 * the code, and the remaining components are modifier names whose numeric values are summed into
 * one flag value. A null name yields DeviceControlCode.Undefined or the default modifier.
 * IsDeviceControl reads the ZalbevanDevice attribute from the enum field by reflection.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Reflection;

    public static class DeviceControlExtensions
    {
        /// <summary>
        /// Returns null only when the split yields no components. Modifiers are combined by adding
        /// their values, so a modifier name that appears twice is counted twice.
        /// </summary>
        public static DeviceControl GetDeviceControl(this String controlName, DeviceControlType controlType)
        {
            var components = controlName.SplitCsv();

            if (components.Length > 0)
            {
                return new DeviceControl(
                    GetDeviceControlCode(components[0]),
                    components.Length == 1
                        ? default
                        : (DeviceControlModifier)components.Skip(1).Select(GetDeviceControlModifier).Cast<Int32>().Sum(),
                    controlType);
            }
            return null;
        }

        public static DeviceControlCode GetDeviceControlCode(this String controlName) =>
            controlName?.GetEnumValue(DeviceControlCode.Undefined) ?? DeviceControlCode.Undefined;

        /// <summary>
        /// Gives one code per component, in input order, including Undefined entries for null
        /// components.
        /// </summary>
        public static DeviceControlCode[] GetDeviceControlCodes(this String controlNames)
        {
            var components = controlNames.SplitCsv();

            return components.Select(GetDeviceControlCode).ToArray();
        }

        /// <summary>
        /// Both checks are inclusive ranges in enum value order, so they depend on the custom-mode
        /// members being declared contiguously.
        /// </summary>
        public static Boolean IsCustomModeControl(this DeviceControlCode controlCode) => (controlCode >= DeviceControlCode.CustomModeControl1 && controlCode <= DeviceControlCode.CustomModeControl16) || (controlCode >= DeviceControlCode.CustomMode1 && controlCode <= DeviceControlCode.CustomMode2);

        /// <summary>
        /// A code without an ZalbevanDevice attribute counts as valid for every device type. Only a
        /// tagged code of a different type returns false.
        /// </summary>
        public static Boolean IsDeviceControl(this DeviceControlCode controlCode, DeviceType deviceType)
        {
            // The member is looked up by the value's name. A value with no matching named member
            // finds no member, so attr ends up null and the method returns true.
            var attr = typeof(DeviceControlCode)
                .GetMember(controlCode.ToString())?
                .FirstOrDefault()?
                .GetCustomAttribute<ZalbevanDeviceAttribute>()?
                .DeviceType;

            if (attr is DeviceType deviceAttrValue)
            {
                if (deviceType != deviceAttrValue)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares across two enums by number, so this is true for whatever DeviceControlCode
        /// shares ButtonCode.Crop's numeric value.
        /// </summary>
        public static Boolean IsCrop(this DeviceControlCode deviceControlCode) => (int)deviceControlCode == (int)ButtonCode.Crop;

        /// <summary>
        /// True for numeric values in the inclusive KnobCode range from Color to Shadow.
        /// </summary>
        public static Boolean IsColorWheel(this DeviceControlCode deviceControlCode) =>
            !((int)deviceControlCode < (int)KnobCode.Color || (int)deviceControlCode > (int)KnobCode.Shadow);

        /// <summary>
        /// These tests mask out a single flag, so other bits set in the modifier do not affect the
        /// result.
        /// </summary>
        public static Boolean HasFunctionFlag(this DeviceControlModifier controlModifier) => (controlModifier & DeviceControlModifier.Function) == DeviceControlModifier.Function;

        public static Boolean HasCustomModeFlag(this DeviceControlModifier controlModifier) => (controlModifier & DeviceControlModifier.CustomMode) == DeviceControlModifier.CustomMode;

        public static DeviceControlModifier GetDeviceControlModifier(this String controlModifierName) =>
            controlModifierName?.GetEnumValue(default(DeviceControlModifier)) ?? default(DeviceControlModifier);

        /// <summary>
        /// With no components the sum is 0, giving the default modifier.
        /// </summary>
        public static DeviceControlModifier GetDeviceControlModifiers(this String controlModifierNames)
        {
            var components = controlModifierNames.SplitCsv();

            return (DeviceControlModifier)components.Select(GetDeviceControlModifier).Cast<Int32>().Sum();
        }
    }
}
