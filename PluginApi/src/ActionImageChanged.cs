/*
 * Event data for changes to an action's image, adjustment value or state, for external editor
 * requests, for online file requests and replies, and for URL callbacks, plugin status and web
 * extension messages. Each type sets its values once in the constructor and exposes only getters.
 */
namespace Zalbevan
{
    using System;

    #pragma warning disable CS1591

    public class ActionImageChangedEventArgs : EventArgs
    {
        public String PluginName { get; }

        public String ActionName { get; }

        public String ActionParameter { get; }

        /// <summary>
        /// When true, the notification concerns every parameter of the action rather than only
        /// ActionParameter.
        /// </summary>
        public Boolean AffectsAllParameters { get; }

        public ActionImageChangedEventArgs(String pluginName, String actionName, String actionParameter, Boolean affectsAllParameters)
        {
            this.PluginName = pluginName;
            this.ActionName = actionName;
            this.ActionParameter = actionParameter;
            this.AffectsAllParameters = affectsAllParameters;
        }

        /// <summary>
        /// Derives AffectsAllParameters from the parameter: ("p", "a", null) or an empty string
        /// sets it to true, while ("p", "a", "1") sets it to false.
        /// </summary>
        public ActionImageChangedEventArgs(String pluginName, String actionName, String actionParameter)
            : this(pluginName, actionName, actionParameter, String.IsNullOrEmpty(actionParameter))
        { }
    }

    /// <summary>
    /// Extends the image-changed data with the new adjustment value and keeps the same plugin,
    /// action and parameter fields.
    /// </summary>
    public class AdjustmentValueChangedEventArgs : ActionImageChangedEventArgs
    {
        public PluginAdjustmentValue AdjustmentValue { get; }

        public AdjustmentValueChangedEventArgs(String pluginName, String actionName, String actionParameter, Boolean affectsAllParameters, PluginAdjustmentValue adjustmentValue)
            : base(pluginName, actionName, actionParameter, affectsAllParameters) => this.AdjustmentValue = adjustmentValue;

        /// <summary>
        /// Uses the same null-or-empty rule for AffectsAllParameters as
        /// ActionImageChangedEventArgs.
        /// </summary>
        public AdjustmentValueChangedEventArgs(String pluginName, String actionName, String actionParameter, PluginAdjustmentValue adjustmentValue)
            : this(pluginName, actionName, actionParameter, String.IsNullOrEmpty(actionParameter), adjustmentValue)
        { }
    }

    public class ActionStateChangedEventArgs : EventArgs
    {
        public String PluginName { get; }

        public String ActionName { get; }

        public String ActionParameter { get; }

        public Int32 ActionStateIndex { get; }

        /// <summary>
        /// Carries the state object alongside its index, so handlers need no lookup into the
        /// command's state list.
        /// </summary>
        public PluginMultistateDynamicCommandState ActionState { get; }

        public ActionStateChangedEventArgs(String pluginName, String actionName, String actionParameter, Int32 actionStateIndex, PluginMultistateDynamicCommandState actionState)
        {
            this.PluginName = pluginName;
            this.ActionName = actionName;
            this.ActionParameter = actionParameter;
            this.ActionStateIndex = actionStateIndex;
            this.ActionState = actionState;
        }
    }

    public class OpenExternalEditorRequestReceivedEventArgs : EventArgs
    {
        public String ActionName { get; }

        public OpenExternalEditorRequestReceivedEventArgs(String actionName) => this.ActionName = actionName;
    }

    public class GetOnlineFileContentEventArgs : EventArgs
    {
        public String PluginName { get; }

        public String FileName { get; }

        public GetOnlineFileContentEventArgs(String pluginName, String fileName)
        {
            this.PluginName = pluginName;
            this.FileName = fileName;
        }
    }

    public class OnlineFileContentReceivedEventArgs : GetOnlineFileContentEventArgs
    {
        public OnlineFileContentReceivedEventArgs(String pluginName, String fileName, Byte[] fileContent)
            : base(pluginName, fileName) => this._fileContent = fileContent;

        /// <summary>
        /// Returns the array given to the constructor itself, not a copy, so a change made by one
        /// handler is seen by the others.
        /// </summary>
        public Byte[] GetFileContent() => this._fileContent;

        private readonly Byte[] _fileContent;
    }

    public class UrlCallbackReceivedEventArgs : EventArgs
    {
        public String PathAndQuery { get; }

        public Uri Uri { get; }

        public UrlCallbackReceivedEventArgs(String url, String pathAndQuery)
        {
            this.PathAndQuery = pathAndQuery;
            // Parsed here, so a null url throws ArgumentNullException and a malformed or relative
            // one throws UriFormatException while the event data is built; PathAndQuery is stored
            // as given and is not taken from the parsed Uri.
            this.Uri = new Uri(url);
        }
    }

    public class PluginStatusChangedEventArgs : EventArgs
    {
        public PluginStatusMessage PluginStatus { get; }

        public PluginStatusChangedEventArgs(PluginStatusMessage pluginStatus)
            => this.PluginStatus = pluginStatus;
    }

    public class WebExtensionMessageEventArgs : EventArgs
    {
        public String PluginName { get; }

        public WebExtensionMessage Message { get; }

        public WebExtensionMessageEventArgs(String pluginName, WebExtensionMessage message)
        {
            this.PluginName = pluginName;
            this.Message = message;
        }
    }
    #pragma warning restore CS1591
}
