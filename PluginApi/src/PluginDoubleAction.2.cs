namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    /// <summary>
    ///     Represents a plugin double action which descrides pair of commands/parameters, drop down and default pair.
    /// </summary>
    [DebuggerDisplay("Name '{Name}' Group '{GroupName}' HasReset '{HasReset}'")]
    public class PluginDoubleAction : PluginAction
    {
        private readonly String commandUp;
        private readonly String parameterUp;
        private readonly String commandDown;
        private readonly String parameterDown;
        private readonly String commandReset;
        private readonly String parameterReset;

        /// <summary>
        ///     Gets the command up associated with this action.
        /// </summary>
        public String CommandUp => this.commandUp;

        /// <summary>
        ///     Gets the event parameter up associated with this action.
        /// </summary>
        public String ParameterUp => this.parameterUp;

        /// <summary>
        ///     Gets the command down associated with this action.
        /// </summary>
        public String CommandDown => this.commandDown;

        /// <summary>
        ///     Gets the event parameter down associated with this action.
        /// </summary>
        public String ParameterDown => this.parameterDown;

        /// <summary>
        ///     Gets the command reset associated with this action.
        /// </summary>
        public String CommandReset => this.commandReset;

        /// <summary>
        ///     Gets the event parameter reset associated with this action.
        /// </summary>
        public String ParameterReset => this.parameterReset;

        /// <summary>
        ///     Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override String ToString()
            => $"Name '{this.Name}' Group '{this.GroupName}' HasReset '{this.HasReset}'";

        /// <summary>
        ///     Initializes a new instance of the <see cref="PluginDoubleAction" /> class.
        /// </summary>
        public PluginDoubleAction(Boolean isCommand, String name, String displayName, String description, String groupName, Boolean hasParameter, DeviceType supportedDevices, String commandUp, String parameterUp, String commandDown, String parameterDown, String commandReset, String parameterReset)
            : base(isCommand, name, displayName, description, groupName, hasParameter, !(String.IsNullOrEmpty(commandReset) && String.IsNullOrEmpty(parameterReset)), (KeyboardShortcut)null, (String)null, supportedDevices)
        {
            // The HasReset value given to the base is true when either the reset command or the
            // reset parameter is non-empty. For example, (null, "") gives false and (null, "0")
            // gives true. No keyboard shortcut is passed. The six strings are stored as given, and
            // null is allowed.
            this.commandUp = commandUp;
            this.parameterUp = parameterUp;
            this.commandDown = commandDown;
            this.parameterDown = parameterDown;
            this.commandReset = commandReset;
            this.parameterReset = parameterReset;
        }
    }
}
