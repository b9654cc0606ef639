/*
 * Describes one selectable parameter value of a plugin action, reusing the base metadata with Name
 * serving as the parameter's Value. Constructors that take a PluginAction copy its IsCommand and
 * keep a reference to it. The constants-only ones take no action and set command status directly
 * or to false. GetDisplayName picks the label to show for a given action, switching to reset
 * wording for reset commands.
 */
using System;
using System.Diagnostics;

namespace Zalbevan
{
    [DebuggerDisplay("Parameter '{Value}' DisplayName '{DisplayName}' GroupName '{GroupName}'")]
    public class PluginActionParameter : PluginActionBase<PluginActionParameter>
    {
        /// <summary>
        /// Stays null when a constants-only constructor is used.
        /// </summary>
        private readonly PluginAction _pluginAction;

        #region Protected properties

        protected PluginAction PluginAction => this._pluginAction;

        #endregion

        #region Public methods
        public override String ToString() => $"Value '{Value}' DisplayName '{DisplayName}' GroupName '{GroupName}'";

        #endregion

        #region Public properties

        /// <summary>
        /// Alias for Name, which is also the key PluginActionParametersT stores the parameter
        /// under.
        /// </summary>
        public String Value
        {
            get => this.Name;
            set => Name = value;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// pluginAction must not be null, because its IsCommand is read before the body runs.
        /// </summary>
        public PluginActionParameter(PluginAction pluginAction, String value, String displayName, String description, String groupName)
            : base(pluginAction.IsCommand, value, displayName, description, groupName)
        {
            _pluginAction = pluginAction;
        }

        public PluginActionParameter(PluginAction pluginAction, String value, String displayName, String description, String groupName, String superGroupName, Boolean localize, DeviceType supportedDevices, ZalbevanOperatingSystem supportedOs)
            : base(pluginAction.IsCommand, value, displayName, description, groupName, superGroupName, supportedOs)
        {
            _pluginAction = pluginAction;

            this.SetLocalize(localize);
            this.SetSupportedDevices(supportedDevices);
        }

        // Constants-only constructors

        public PluginActionParameter(Boolean isCommand, String value, String displayName, String description, String groupName)
            : base(isCommand, value, displayName, description, groupName)
        {
        }

        /// <summary>
        /// This overload and the ones after it mark the parameter as not a command and leave the
        /// description empty unless one is passed.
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

        public PluginActionParameter(String value, String displayName, String description, String groupName, String superGroupName, Boolean localize, DeviceType supportedDevices, ZalbevanOperatingSystem supportedOs)
            : base(false, value, displayName, description, groupName, superGroupName, supportedOs)
        {
            this.SetLocalize(localize);
            this.SetSupportedDevices(supportedDevices);
        }

        /// <summary>
        /// Only a command that IsResetAction reports as a reset gets the reset wording. Every other
        /// case returns DisplayName. The base constructor fills ResetDisplayName, so the fallbacks
        /// to the action's GetResetDisplayName and then its DisplayName apply only once
        /// ResetDisplayName has been set to null.
        /// </summary>
        public String GetDisplayName(PluginAction pluginAction)
        {
            if (pluginAction.IsCommand)
            {
                if (pluginAction.IsResetAction())
                {
                    return ResetDisplayName ?? pluginAction.GetResetDisplayName(DisplayName) ?? pluginAction.DisplayName;
                }
                else
                {
                    return DisplayName;
                }
            }
            else
            {
                return DisplayName;
            }
        }
        #endregion
    }
}
