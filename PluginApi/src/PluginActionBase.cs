/*
 * Describes plugin actions and their parameters. PluginActionBase<T> holds the metadata they share
 * and exposes setters that return the derived type, so calls can be chained on a
 * PluginActionParameter or a subclass without casts. PluginActionParameter ties that metadata to
 * an owning PluginAction and chooses a display name from it. PluginActionParametersT<T> stores
 * parameters by Value without regard to case. PluginAdjustmentParameter adds an optional range,
 * default and format, and has a constructor that turns any parameter into one. PluginActionItem
 * pairs a name with a parameter and converts to and from one combined string through
 * CombinedString.
 */
#nullable enable

namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    public class PluginActionItem
    {
        public String Name { get; }
        public String Parameter { get; }

        public PluginActionItem(String name, String parameter)
        {
            this.Name = name;
            this.Parameter = parameter;
        }

        /// <summary>
        /// Name and Parameter come from String1 and String2 of the parsed CombinedString, so the
        /// split follows whatever rule CombinedString applies.
        /// </summary>
        public PluginActionItem(String nameAndParameter)
        {
            var combinedString = new CombinedString(nameAndParameter);

            this.Name = combinedString.String1;
            this.Parameter = combinedString.String2;
        }

        public override String ToString()
            => CombinedString.GetString(this.Name, this.Parameter);
    }


    /// <summary>
    /// The constraint T : PluginActionBase&lt;T&gt; lets every setter return the derived type, so a
    /// chain such as SetLocalize(false).SetHidden() keeps that type.
    /// </summary>
    public abstract class PluginActionBase<T>
        where T: PluginActionBase<T>
    {
        /// <summary>
        /// Null means the action is not restricted by mode; see IsModeSupported.
        /// </summary>
        private String[]? SupportedModesInternal { get; set; }

        public Boolean IsCommand { get; protected set; }

        public String Name { get; protected set; }

        public String DisplayName { get; set; }

        public String Description { get; set; }

        public String GroupName { get; set; }

        public String SuperGroupName { get; set; }

        public Boolean Localize { get; private set; }

        public ZalbevanOperatingSystem SupportedOs { get; private set; }

        public DeviceType SupportedDevices { get; private set; }

        public IEnumerable<String>? SupportedModes
            => this.SupportedModesInternal;

        public Boolean HasReset { get; private set; }

        public String? ResetDisplayName { get; set; }

        public String? ResetGroupName { get; set; }

        public Boolean IsHidden { get; private set; }

        public PluginActionBase(
            Boolean isCommand,
            String name,
            String displayName,
            String description,
            String groupName)
        {
            // Defaults come first: localized, every operating system and device, and empty group
            // names. The longer constructor overwrites SuperGroupName, SupportedOs and the mode
            // list after this one returns.
            this.Localize = true;
            this.SupportedOs = ZalbevanOperatingSystem.All;
            this.SupportedDevices = DeviceType.All;
            this.SuperGroupName = "";
            this.GroupName = "";

            this.IsCommand = isCommand;
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
            this.GroupName = groupName;
            // Reset labels get defaults only for non-command actions. ResetDisplayName is built
            // from the display name and ResetGroupName copies the group, while commands keep both
            // null until they are set. Both are computed from the values passed in here, so a
            // later change to DisplayName or GroupName does not update them.
            if (!isCommand && this.ResetDisplayName is null)
            {
                this.ResetDisplayName = CommonStrings.MakeResetDisplayName(this.DisplayName);
            }

            if (!isCommand && this.ResetGroupName is null)
            {
                this.ResetGroupName = this.GroupName;
            }
        }

        public PluginActionBase(
            Boolean isCommand,
            String name,
            String displayName,
            String description,
            String groupName,
            String superGroupName,
            ZalbevanOperatingSystem supportedOs = ZalbevanOperatingSystem.All,
            String[]? supportedModes = null)
            : this(isCommand, name, displayName, description, groupName)
        {
            this.SuperGroupName = superGroupName;
            this.SupportedOs = supportedOs;
            // The caller's array is stored by reference, so later edits to it change which modes
            // count as supported; SetSupportedModes instead stores a copy made by ToArray.
            this.SupportedModesInternal = supportedModes;
        }

        public Boolean HasName(String name)
            => this.Name.EqualsNoCase(name);

        /// <summary>
        /// All always passes. Otherwise every flag in the requested value must also be set in
        /// SupportedOs, so asking for two systems at once is true only when both are supported.
        /// </summary>
        public Boolean IsOsSupported(ZalbevanOperatingSystem supportedOs)
            => ZalbevanOperatingSystem.All == supportedOs || (this.SupportedOs & supportedOs) == supportedOs;

        /// <summary>
        /// Devices follow the same rule: DeviceType.All always passes, and a combined request needs
        /// every requested flag to be present in SupportedDevices.
        /// </summary>
        public Boolean IsDeviceSupported(DeviceType deviceType)
            => DeviceType.All == deviceType || (this.SupportedDevices & deviceType) == deviceType;

        /// <summary>
        /// True when no mode is asked for (null or empty) or when no mode list was set; otherwise
        /// the mode must be in the list, as checked by ContainsNoCase.
        /// </summary>
        public Boolean IsModeSupported(String? modeName)
            => String.IsNullOrEmpty(modeName) || this.SupportedModesInternal is null || this.SupportedModesInternal.ContainsNoCase(modeName);

        public T SetDescription(String description)
        {
            this.Description = description;
            return this as T;
        }

        public T SetLocalize(Boolean localize)
        {
            this.Localize = localize;
            return this as T;
        }

        public T SetSupportedOs(ZalbevanOperatingSystem supportedOs)
        {
            this.SupportedOs = supportedOs;
            return this as T;
        }

        public T SetSupportedDevices(DeviceType supportedDevices)
        {
            this.SupportedDevices = supportedDevices;
            return this as T;
        }

        public T SetSupportedModes(IEnumerable<String>? supportedModes)
        {
            // A null argument removes the restriction; otherwise the sequence is copied into a new
            // array, so the caller may change its own collection afterwards.
            this.SupportedModesInternal = supportedModes?.ToArray();
            return this as T;
        }

        public T SetHidden()
            => this.SetHidden(true);

        public T SetHidden(Boolean isHidden)
        {
            this.IsHidden = isHidden;
            return this as T;
        }

        /// <summary>
        /// Only records the flag; the reset labels are defaulted in the constructor whether or not
        /// HasReset is set.
        /// </summary>
        public T SetHasReset(Boolean hasReset)
        {
            this.HasReset = hasReset;
            return this as T;
        }
    }


    [DebuggerDisplay("Parameter '{Value}' DisplayName '{DisplayName}' GroupName '{GroupName}'")]
    public class PluginActionParameter
        : PluginActionBase<PluginActionParameter>
    {
        /// <summary>
        /// The action this parameter belongs to; only the constructors that take a PluginAction
        /// assign it.
        /// </summary>
        protected PluginAction PluginAction { get; }

        public override String ToString()
            => $"Parameter '{this.Value}' DisplayName '{this.DisplayName}' GroupName '{this.GroupName}'";

        // A synonym for Name

        public String Value
        {
            get => this.Name;
            // Setting Value renames the parameter, but a PluginActionParametersT collection keeps
            // it under the key it had when it was added.
            set => this.Name = value;
        }

        /// <summary>
        /// IsCommand is taken from the owning action, so a parameter of a command gets no default
        /// reset labels from the base constructor.
        /// </summary>
        public PluginActionParameter(
            PluginAction pluginAction,
            String value,
            String displayName,
            String description,
            String groupName)
            : base(pluginAction.IsCommand, value, displayName, description, groupName)
        {
            this.PluginAction = pluginAction;
        }

        public PluginActionParameter(
            PluginAction pluginAction,
            String value,
            String displayName,
            String description,
            String groupName,
            String superGroupName,
            Boolean localize,
            DeviceType supportedDevices,
            ZalbevanOperatingSystem supportedOs)
            : base(pluginAction.IsCommand, value, displayName, description, groupName, superGroupName, supportedOs)
        {
            this.PluginAction = pluginAction;
            this.SetLocalize(localize);
            this.SetSupportedDevices(supportedDevices);
        }

        public PluginActionParameter(Boolean isCommand, String value, String displayName, String description, String groupName)
            : base(isCommand, value, displayName, description, groupName)
        {
        }

        /// <summary>
        /// These shorter forms treat the parameter as a non-command, so its reset labels are
        /// defaulted, and they use an empty description.
        /// </summary>
        public PluginActionParameter(String value, String displayName, String groupName)
            : base(false, value, displayName, "", groupName)
        {
        }

        public PluginActionParameter(String value, String displayName, String groupName, String superGroupName)
            : base(false, value, displayName, "", groupName, superGroupName)
        {
        }

        public PluginActionParameter(String value, String displayName, String groupName, String superGroupName, ZalbevanOperatingSystem supportedOs)
            : base(false, value, displayName, "", groupName, superGroupName, supportedOs)
        {
        }

        public PluginActionParameter(
            String value, 
            String displayName, 
            String description, 
            String groupName, 
            String superGroupName,
            Boolean localize, 
            DeviceType supportedDevices, 
            ZalbevanOperatingSystem supportedOs)
            : base(false, value, displayName, description, groupName, superGroupName, supportedOs)
        {
            this.SetLocalize(localize);
            this.SetSupportedDevices(supportedDevices);
        }

        /// <summary>
        /// For a command that reports itself as a reset action, the name falls back in turn to this
        /// parameter's ResetDisplayName, then the action's GetResetDisplayName for this display
        /// name, then the action's own DisplayName. In every other case, including all
        /// non-commands, DisplayName is returned. The argument decides the case, not the
        /// PluginAction property.
        /// </summary>
        public String GetDisplayName(PluginAction pluginAction)
            => pluginAction.IsCommand switch
                {
                    true when pluginAction.IsResetAction() =>
                        this.ResetDisplayName ?? pluginAction.GetResetDisplayName(this.DisplayName) ?? pluginAction.DisplayName,
                    _ => this.DisplayName
                };
    }


    public class PluginActionParameters : PluginActionParametersT<PluginActionParameter>
    {
    }


    /// <summary>
    /// Keys are the parameters' Value, compared with OrdinalIgnoreCase, so "Volume" and "volume"
    /// name the same entry.
    /// </summary>
    public class PluginActionParametersT<T>
        where T: PluginActionParameter
    {
        private readonly Dictionary<String, T> _parameters = new Dictionary<String, T>(StringComparer.OrdinalIgnoreCase);

        public PluginActionParametersT()
        {
        }

        /// <summary>
        /// Returns null instead of throwing when the value is null, empty or unknown; the lookup
        /// ignores case as the dictionary does.
        /// </summary>
        public T? GetParameter(String value)
            => String.IsNullOrEmpty(value) == false && this.Exists(value) ? this._parameters[value] : null;

        public IEnumerable<T> GetParameters()
            => this._parameters.Values;

        public void Clear()
            => this._parameters.Clear();

        public Boolean Exists(String value)
            => this._parameters.ContainsKey(value);

        /// <summary>
        /// A parameter whose Value matches an existing key in any case replaces the stored one
        /// rather than throwing. The key is fixed at this point.
        /// </summary>
        public void Add(T parameter)
            => this._parameters[parameter.Value] = parameter;

        public Boolean Remove(String value)
            => this._parameters.Remove(value);
    }


    public class PluginAdjustmentParameter
        : PluginActionParameter
    {
        /// <summary>
        /// A composite format string with one placeholder; the default "{0}" shows the value alone.
        /// </summary>
        public String AdjustmentFormatString { get; set; } = "{0}";

        /// <summary>
        /// Null means no bound or default was given. They are filled only through
        /// SetAdjustmentParameters or the copying constructor.
        /// </summary>
        public Double? AdjustmentMinValue { get; set; }
        public Double? AdjustmentMaxValue { get; set; }
        public Double? AdjustmentDefaultValue { get; set; }

        public PluginAdjustmentParameter(
            PluginAction pluginAction,
            String value,
            String displayName,
            String description,
            String groupName)
            : base(pluginAction, value, displayName, description, groupName)
        {
        }

        public PluginAdjustmentParameter(
            PluginAction pluginAction,
            String value,
            String displayName,
            String description,
            String groupName,
            String superGroupName,
            Boolean localize,
            DeviceType supportedDevices,
            ZalbevanOperatingSystem supportedOs)
            : base(pluginAction, value, displayName, description, groupName, superGroupName, localize, supportedDevices, supportedOs)
        {
            this.AdjustmentFormatString = "{0}";
        }

        /// <summary>
        /// Converts any parameter into an adjustment parameter and keeps its metadata. The
        /// constructor chain first defaults the reset labels from the display name, so they are
        /// then overwritten with the source's values, which are null if the source was a command
        /// whose labels were never set.
        /// </summary>
        public PluginAdjustmentParameter(
            PluginAction pluginAction,
            PluginActionParameter parameter)
            : this(
                pluginAction,
                parameter.Name,
                parameter.DisplayName,
                parameter.Description,
                parameter.GroupName,
                parameter.SuperGroupName,
                parameter.Localize,
                parameter.SupportedDevices,
                parameter.SupportedOs)
        {
            this.ResetDisplayName = parameter.ResetDisplayName;
            this.ResetGroupName = parameter.ResetGroupName;
            this.SetHidden(parameter.IsHidden);
            this.SetSupportedModes(parameter.SupportedModes);
            this.SetHasReset(parameter.HasReset);

            // Range, default and format are copied only from another adjustment parameter; a plain
            // source leaves them null, with the "{0}" format.
            if (parameter is PluginAdjustmentParameter adjustmentParameter)
            {
                this.SetAdjustmentParameters(
                    adjustmentParameter.AdjustmentMinValue,
                    adjustmentParameter.AdjustmentMaxValue,
                    adjustmentParameter.AdjustmentDefaultValue,
                    adjustmentParameter.AdjustmentFormatString);
            }
        }

        /// <summary>
        /// Sets all four values at once, so passing null clears a value. It returns this type
        /// because the inherited setters return PluginActionParameter.
        /// </summary>
        public PluginAdjustmentParameter SetAdjustmentParameters(Double? adjustmentMinValue, Double? adjustmentMaxValue, Double? adjustmentDefaultValue, String? adjustmentFormatString = "{0}")
        {
            this.AdjustmentMinValue = adjustmentMinValue;
            this.AdjustmentMaxValue = adjustmentMaxValue;
            this.AdjustmentDefaultValue = adjustmentDefaultValue;
            this.AdjustmentFormatString = adjustmentFormatString;

            return this;
        }
    }
}
