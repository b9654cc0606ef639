/*
 * Parses and builds action strings made of '#' followed by a combined string of plugin name,
 * action name, optional parameter and optional state. A parsed instance is valid only when the
 * text starts with '#', splits into at least two parts, and both names are non-empty; otherwise
 * properties stay null and IsValid stays false. Static helpers parse text, replace one part and
 * rebuild the text through ToString.
 */
using Newtonsoft.Json;
using System;

namespace Zalbevan
{
    public class ActionString
    {
#pragma warning disable RS0016
        /// <summary>
        /// Built once from the generic no-action name with no parameter; the string constructor
        /// falls back to it for null or empty input.
        /// </summary>
        public static readonly String NoAction = ToString(GenericActionNames.NoAction, null);
#pragma warning restore RS0016

        public String PluginName { get; }

        public String ActionName { get; }

        public String ActionParameter { get; }

        public String ActionState { get; }

        public Boolean IsValid { get; private set; } = false;

        public ActionString(String actionString)
        {
            if (String.IsNullOrEmpty(actionString))
            {
                // Null or empty input is parsed as the no-action string instead of being left
                // invalid.
                actionString = ActionString.NoAction;
            }

            // Without the leading '#', every property stays null and IsValid stays false.
            if (actionString[0] != '#')
            {
                return;
            }

            var combinedString = new CombinedString(actionString.Substring(1));
            // Fewer than two parts means there is no action name, so the instance stays invalid.
            if (combinedString.PartsCount < 2)
            {
                return;
            }

            this.PluginName = combinedString.String1;
            this.ActionName = combinedString.String2;
            this.ActionParameter = combinedString.String3;
            this.ActionState = combinedString.String4;
            this.SetValid();
        }

        public ActionString(String pluginName, String actionName, String actionParameter)
        {
            this.PluginName = pluginName;
            this.ActionName = actionName;
            this.ActionParameter = actionParameter;
            this.SetValid();
        }

        [JsonConstructor]
        public ActionString(String pluginName, String actionName, String actionParameter, String actionState)
            : this(pluginName, actionName, actionParameter)
        {
            this.ActionState = actionState;
        }

        /// <summary>
        /// Requires both plugin and action names to be non-empty, while parameter and state may be
        /// absent.
        /// </summary>
        private void SetValid()
            => this.IsValid = !String.IsNullOrEmpty(this.PluginName) && !String.IsNullOrEmpty(this.ActionName) ? true : false;

        public override String ToString()
            => ToString(this.PluginName, this.ActionName, this.ActionParameter, this.ActionState);

        /// <summary>
        /// Compares all four parts case-insensitively through EqualsNoCase.
        /// </summary>
        public Boolean Equals(ActionString that)
            => this.PluginName.EqualsNoCase(that?.PluginName) && this.ActionName.EqualsNoCase(that.ActionName)
            && this.ActionParameter.EqualsNoCase(that.ActionParameter) && this.ActionState.EqualsNoCase(that.ActionState);

        // Convenience methods for GenericActions.NoAction and reset action

        public static Boolean IsNoAction(String actionName)
            => !String.IsNullOrEmpty(actionName) ? new ActionString(actionName).IsNoAction() : false;
        /// <summary>
        /// True only when the plugin is the generic one and GenericActionNames treats the action
        /// name as no-action.
        /// </summary>
        public Boolean IsNoAction()
            => this.PluginName.EqualsNoCase(CommonStrings.GenericPluginName) ? GenericActionNames.IsNoAction(this.ActionName) : false;

        public Boolean IsNoActionReset()
            => this.PluginName.EqualsNoCase(CommonStrings.GenericPluginName) ? GenericActionNames.IsNoActionReset(this.ActionName) : false;

        /// <summary>
        /// Null or empty text returns false before parsing; otherwise the action must be valid and
        /// must not be the no-action.
        /// </summary>
        public static Boolean IsAction(String actionName)
            => !String.IsNullOrEmpty(actionName) ? new ActionString(actionName).IsAction() : false;

        public Boolean IsAction()
           => this.IsValid && !this.IsNoAction();

        public Boolean IsResetAction()
            => PluginAction.IsResetAction(this.ActionName);

        public static String WithNoParameter(String actionName)
            => new ActionString(actionName).WithNoParameter().ToString();

        /// <summary>
        /// Swaps in the reset action name from PluginAction while keeping plugin, parameter and
        /// state.
        /// </summary>
        public String ToResetString()
            => ToString(this.PluginName, PluginAction.GetResetActionName(this.ActionName), this.ActionParameter, this.ActionState);

        public ActionString ToResetAction()
            => new ActionString(this.PluginName, PluginAction.GetResetActionName(this.ActionName), this.ActionParameter, this.ActionState);

        /// <summary>
        /// The three-part constructor leaves the state null, so the state is dropped along with the
        /// parameter.
        /// </summary>
        public ActionString WithNoParameter()
            => new ActionString(this.PluginName, this.ActionName, null);

        public ActionString WithStateName(String stateName)
            => new ActionString(this.PluginName, this.ActionName, this.ActionParameter, stateName);

        public Boolean HasParameter => !String.IsNullOrEmpty(this.ActionParameter);

        public Boolean HasState => !String.IsNullOrEmpty(this.ActionState);

        public UInt64 GetKnuthHash() => Zalbevan.StringExtensions.GetKnuthHash(this.ToString());

        // Generic actions

        public static String ToString(String actionName, String actionParameter)
            => ToString(GenericActions.PluginName, actionName, actionParameter);

        /// <summary>
        /// No-action text gives null; null or empty text gets past that check and parses into the
        /// NoAction instance, and any other text, valid or not, gives a parsed instance.
        /// </summary>
        public static ActionString FromString(String actionName)
            => IsNoAction(actionName) ? null : new ActionString(actionName);

        // Validity checks

        public static Boolean IsValidAction(String actionName)
            => TryGetValidAction(actionName, out var _);

        /// <summary>
        /// The parsed instance is always handed back, even when the result is false, so callers can
        /// inspect it.
        /// </summary>
        public static Boolean TryGetValidAction(String actionName, out ActionString actionString)
        {
            actionString = new ActionString(actionName);
            return ActionStringExtensions.IsValid(actionString);
        }

        /// <summary>
        /// Unlike TryGetValidAction, this also fails for no-action strings.
        /// </summary>
        public static Boolean TryGetNonEmptyAction(String actionName, out ActionString actionString)
        {
            actionString = new ActionString(actionName);
            return actionString.IsAction();
        }

        // Parameter handling

        public static String SetActionParameter(String actionName, String actionParameter)
        {
            // Parsing first keeps the plugin, action and state, and text that fails to parse
            // leaves them null.
            var action = new ActionString(actionName);
            return ToString(action.PluginName, action.ActionName, actionParameter, action.ActionState);
        }

        public static ActionString SetActionParameter(ActionString actionString, String actionParameter)
            => new ActionString((actionString).PluginName, actionString.ActionName, actionParameter, actionString.ActionState);

        // State handling

        public static String SetStateName(String actionName, String stateName)
        {
            // Keeps plugin, action and parameter from the parsed text and replaces only the state.
            var action = new ActionString(actionName);
            return ToString(action.PluginName, action.ActionName, action.ActionParameter, stateName);
        }

        // String handling

        public static String ToString(String pluginName, String actionName, String actionParameter)
            => "#" + CombinedString.GetString(pluginName, actionName, actionParameter);

        /// <summary>
        /// Every builder prefixes '#' so that the result parses back through the string
        /// constructor.
        /// </summary>
        public static String ToString(String pluginName, String actionName, String actionParameter, String actionState)
            => "#" + CombinedString.GetString(pluginName, actionName, actionParameter, actionState);
    }
}
