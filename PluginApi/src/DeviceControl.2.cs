/*
 * Represents one physical control as a value made of a code, modifier flags and a control type,
 * compared by all three fields. DisplayName and ToPluginConfigurationXmlString render only the
 * Function and CustomMode modifier flags, as "[fn]"/"[cm]" markers or as comma-separated names
 * after the code name.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("Code '{" + nameof(Code) + "}' Modifiers '{" + nameof(Modifiers) + "}' Type '{" + nameof(ControlType) + "}'")]
    public class DeviceControl : IEquatable<DeviceControl>
    {
        public DeviceControlCode Code { get; set; }

        public DeviceControlModifier Modifiers { get; set; }

        public DeviceControlType ControlType { get; set; }

        public DeviceControl()
        { }

        public DeviceControl(DeviceControlCode code, DeviceControlModifier modifiers, DeviceControlType controlType)
        {
            this.Code = code;
            this.Modifiers = modifiers;
            this.ControlType = controlType;
        }

        public override string ToString() => $"{this.Code} {this.Modifiers} On {this.ControlType}";

        /// <summary>
        /// The Function flag adds a "[fn]" prefix and the CustomMode flag adds a "[cm]" suffix
        /// around the code's display name; any other modifier bits are not shown.
        /// </summary>
        public string DisplayName
            => (this.Modifiers.HasFunctionFlag() ? "[fn]" : "") + this.Code.GetDisplayName() + (this.Modifiers.HasCustomModeFlag() ? "[cm]" : "");

        public bool Equals(DeviceControl that)
        {
            if (that != null)
            {
                return this.Code == that.Code
                    && this.Modifiers == that.Modifiers
                    && this.ControlType == that.ControlType;
            }

            return false;
        }

        /// <summary>
        /// Two nulls are equal, and a null on the left with a non-null right is unequal; otherwise
        /// the check goes to Equals, which returns false for a null right side.
        /// </summary>
        public static bool operator ==(DeviceControl deviceControl1, DeviceControl deviceControl2) =>
            deviceControl1 is null
                ? deviceControl2 is null
                : deviceControl1.Equals(deviceControl2);

        public static bool operator !=(DeviceControl deviceControl1, DeviceControl deviceControl2) =>
            deviceControl1 == deviceControl2 == false;

        /// <summary>
        /// Packs the fields into bit ranges: ControlType from bit 0, Modifiers from bit 7 and Code
        /// from bit 14. For example, Code 2, Modifiers 1 and Type 3 give 32768 + 128 + 3 = 32899.
        /// Values wider than 7 bits overlap the next range, which can only cause collisions, so
        /// equal objects still hash alike.
        /// </summary>
        public override int GetHashCode() => ((int)this.Code << 14) | ((int)this.Modifiers << 7) | (int)this.ControlType;

        /// <summary>
        /// A non-DeviceControl argument becomes null through the as-cast, and since this instance
        /// is not null, == then returns false.
        /// </summary>
        public override bool Equals(Object other) => this == (other as DeviceControl);

        /// <summary>
        /// Writes only the two named flags, in a fixed order, so a control with both flags gives
        /// "&lt;code&gt;,Function,CustomMode" and any other modifier bits are dropped.
        /// </summary>
        public string ToPluginConfigurationXmlString()
        {
            var codeString = $"{this.Code}";

            if (this.Modifiers.HasFunctionFlag())
            {
                codeString += $",{DeviceControlModifier.Function}";
            }
            if (this.Modifiers.HasCustomModeFlag())
            {
                codeString += $",{DeviceControlModifier.CustomMode}";
            }
            return codeString;
        }
    }
}
