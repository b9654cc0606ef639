/*
 * Holds the shared metadata of a plugin action or parameter (identity, display texts, grouping,
 * platform, device and mode filters, reset and hidden flags) and lets subclasses set it fluently.
 * The type parameter T is the subclass itself, so each Set method returns the concrete type
 * through this as T and calls can be chained. PluginActionParameter's constructors use this with
 * SetLocalize and SetSupportedDevices. Constructors fill in identity and grouping first, the Set
 * methods adjust filters and flags afterwards, and the Is...Supported methods answer filter
 * queries from the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalbevan
{
    public abstract class PluginActionBase<T> where T : PluginActionBase<T>
    {
        private Boolean _isCommand;
        private String _name;
        private String _displayName;
        private String _description;
        private String _groupName;
        private String _superGroupName;
        private Boolean _localize;
        private ZalbevanOperatingSystem _supportedOs;
        private DeviceType _supportedDevices;
        /// <summary>
        /// Null unless a mode list is given. Null makes IsModeSupported false for every mode, and
        /// SupportedModes then yields null, not an empty sequence.
        /// </summary>
        private String[] _supportedModes;

        private Boolean _hasReset;
        private String _resetDisplayName;
        private String _resetGroupName;

        private Boolean _isHidden;

        #region Public properties

        public Boolean IsCommand {
            get => this._isCommand;
            protected set => this._isCommand = value;
        }

        public String Name {
            get => this._name;
            protected set => this._name = value;
        }
        public String DisplayName {
            get => this._displayName;
            set => this._displayName = value;
        }

        public String Description {
            get => this._description;
            set => this._description = value;
        }

        public String GroupName {
            get => this._groupName;
            set => this._groupName = value;
        }

        public String SuperGroupName {
            get => this._superGroupName;
            set => this._superGroupName = value;
        }

        public Boolean Localize {
            get => this._localize;
            private set => this._localize = value;
        }

        public ZalbevanOperatingSystem SupportedOs {
            get => this._supportedOs;
            private set => this._supportedOs = value;
        }

        public DeviceType SupportedDevices {
            get => this._supportedDevices;
            private set => this._supportedDevices = value;
        }
        public IEnumerable<String> SupportedModes {
            get => this._supportedModes;
        }

        public Boolean HasReset {
            get => this._hasReset;
            private set => this._hasReset = value;
        }

        public String ResetDisplayName {
            get => this._resetDisplayName;
            set => this._resetDisplayName = value;
        }

        public String ResetGroupName {
            get => this._resetGroupName;
            set => this._resetGroupName = value;
        }

        public Boolean IsHidden {
            get => this._isHidden;
            private set => this._isHidden = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Defaults are set before the arguments: SuperGroupName becomes empty, the OS and device
        /// filters become All, and Localize becomes false. GroupName is then overwritten by
        /// groupName, which may be null.
        /// </summary>
        public PluginActionBase(Boolean isCommand, String name, String displayName, String description, String groupName)
        {
            // default initializations
            this._superGroupName = "";
            this._groupName = "";
            this._supportedOs = ZalbevanOperatingSystem.All;
            this._supportedDevices = DeviceType.All;
            this._localize = false;
            this.IsCommand = isCommand;
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
            this.GroupName = groupName;

            // The reset display name is derived from DisplayName through
            // CommonStrings.MakeResetDisplayName, and the reset group copies GroupName. Later
            // changes to DisplayName or GroupName do not update them.
            if (this.ResetDisplayName == null) {
                this.ResetDisplayName = CommonStrings.MakeResetDisplayName(this.DisplayName);
            }
            if (this.ResetGroupName == null) {
                this.ResetGroupName = this.GroupName;
            }
        }

        /// <summary>
        /// Runs the basic constructor first, then overrides SuperGroupName and SupportedOs.
        /// supportedModes is stored as given, without the copy that SetSupportedModes makes.
        /// </summary>
        public PluginActionBase(
                    Boolean isCommand, 
                    String name, 
                    String displayName, 
                    String description, 
                    String groupName, 
                    String superGroupName, 
                    ZalbevanOperatingSystem supportedOs = ZalbevanOperatingSystem.All,
                    String[] supportedModes = null)
            : this(isCommand, name, displayName, description, groupName)
        {
            this.SuperGroupName = superGroupName;
            this.SupportedOs = supportedOs;
            this._supportedModes = supportedModes;
        }
        #endregion

        #region Public methods

        public Boolean HasName(String name) => this.Name.EqualsNoCase(name);
        /// <summary>
        /// A request of None returns true. Otherwise every requested flag must be present in
        /// SupportedOs. If SupportedOs holds flags A and B, a request for A gives (A|B)&amp;A == A,
        /// which is true. A request for A|C loses C in the AND and gives false.
        /// </summary>
        public Boolean IsOsSupported(ZalbevanOperatingSystem supportedOs) => ZalbevanOperatingSystem.None == supportedOs || (this.SupportedOs & supportedOs) == supportedOs;

        /// <summary>
        /// Here the shortcut is a request for All rather than None. Any other value must be wholly
        /// contained in SupportedDevices.
        /// </summary>
        public Boolean IsDeviceSupported(DeviceType deviceType) => DeviceType.All == deviceType || (this.SupportedDevices & deviceType) == deviceType;

        public Boolean IsModeSupported(String modeName)
        {
            // Null or empty names never match, and neither does any name when no mode list is set.
            if (string.IsNullOrEmpty(modeName))
                return false;
            return this._supportedModes != null ? ArrayExtensions.ContainsNoCase(this._supportedModes, modeName) : false;
        }
        #endregion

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

        public T SetSupportedModes(IEnumerable<String> supportedModes)
        {
            // ToArray takes a snapshot, so later changes to the caller's sequence do not reach
            // this object. Null clears the list.
            this._supportedModes = supportedModes?.ToArray();
            return this as T;
        }

        public T SetHidden() => SetHidden(true);

        public T SetHidden(Boolean isHidden)
        {
            this.IsHidden = isHidden;
            return this as T;
        }

        public T SetHasReset(Boolean hasReset)
        {
            this.HasReset = hasReset;
            return this as T;
        }
    }
}
