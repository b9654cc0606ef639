/*
 * Represents one physical console control as a code, a set of modifier flags and a control type,
 * with value equality over all three fields. DisplayName builds a label for people to read, and
 * ToPluginConfigurationXmlString writes the comma-separated form that GetDeviceControl in
 * DeviceControlExtensions parses back. Equals, both operators and GetHashCode all rest on the same
 * three-field comparison, so instances can serve as dictionary keys.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("Code '{Code}' Modifiers '{Modifiers}' Type '{ControlType}'")]
    public class DeviceControl : IEquatable<DeviceControl>
    {
        public DeviceControlCode Code { get; set; }

        public DeviceControlModifier Modifiers { get; set; }

        public DeviceControlType ControlType { get; set; }

        public DeviceControl()
        {
        }

        public DeviceControl(DeviceControlCode code, DeviceControlModifier modifiers, DeviceControlType controlType)
        {
            this.Code = code;
            this.Modifiers = modifiers;
            this.ControlType = controlType;
        }

        public override String ToString()
        {
            return $"Code '{this.Code}' Modifiers '{this.Modifiers}' Type '{this.ControlType}'";
        }

        public String DisplayName
        {
            get
            {
                // The prefix and suffix come only from the Function and CustomMode flags, and
                // other modifier bits never appear. With both flags set and a code display name D,
                // the result is "Fn-D-cm".
                var displayName = "";
                if (this.Modifiers.HasFunctionFlag())
                {
                    displayName += "Fn-";
                }

                displayName += this.Code.GetDisplayName();

                if (this.Modifiers.HasCustomModeFlag())
                {
                    displayName += "-cm";
                }

                return displayName;
            }
        }

        public Boolean Equals(DeviceControl that)
        {
            if (that == null ||
                this.Code != that.Code ||
                this.Modifiers != that.Modifiers ||
                this.ControlType != that.ControlType)
            {
                return false;
            }

            return true;
        }

        public static Boolean operator ==(DeviceControl deviceControl1, DeviceControl deviceControl2)
        {
            // This covers two references to the same instance and also two nulls, which therefore
            // compare equal.
            if (ReferenceEquals(deviceControl1, deviceControl2))
            {
                return true;
            }

            if ((deviceControl1 is null) || (deviceControl2 is null))
            {
                return false;
            }

            return deviceControl1.Equals(deviceControl2);
        }

        public static Boolean operator !=(DeviceControl deviceControl1, DeviceControl deviceControl2)
        {
            return !(deviceControl1 == deviceControl2);
        }

        public override Int32 GetHashCode()
        {
            // The code is shifted into bits 16 and up, the modifiers into bits 8 and up, and the
            // type fills the low bits. Equal instances always get equal hashes, because these are
            // the same three values that Equals compares.
            return ((Int32)this.Code << 16) | ((Int32)this.Modifiers << 8) | (Int32)this.ControlType;
        }

        public override Boolean Equals(Object other)
        {
            // An argument that is not a DeviceControl becomes null here. The operator then returns
            // false, since this is never null.
            var that = other as DeviceControl;
            return this == that;
        }

        public String ToPluginConfigurationXmlString()
        {
            // With both the Function and CustomMode flags set, this yields
            // "<Code>,Function,CustomMode". Modifier bits other than these two are not written.
            var xmlString = this.Code.ToString();

            if (this.Modifiers.HasFunctionFlag())
            {
                xmlString = $"{xmlString}{$",{DeviceControlModifier.Function}"}";
            }

            if (this.Modifiers.HasCustomModeFlag())
            {
                xmlString = $"{xmlString}{$",{DeviceControlModifier.CustomMode}"}";
            }

            return xmlString;
        }
    }
}
