/*
 * Describes a two-way action in which the up and the down direction each carry their own command
 * and parameter string, with an optional third pair for reset. All other action data goes to the
 * base class, including a reset flag derived from the reset pair.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// The debugger view and ToString show the same three facts: name, group and the reset flag.
    /// </summary>
    [DebuggerDisplay("Name '{" + nameof(Name) + "}' Group '{" + nameof(GroupName) + "}' HasReset '{" + nameof(HasReset) + "}'")]
    public class PluginDoubleAction : PluginAction
    {
        public override String ToString()
        {
            return $"Name '{this.Name}'. Group '{this.GroupName}' HasReset '{this.HasReset}'";
        }

        public String CommandUp { get; }

        public String ParameterUp { get; }

        public String CommandDown { get; }

        public String ParameterDown { get; }

        public String CommandReset { get; }

        public String ParameterReset { get; }

        /// <summary>
        /// The flag given to the base is true when commandReset or parameterReset is non-empty. For
        /// example, a null commandReset with parameterReset "x" gives true, while both null or
        /// empty gives false.
        /// </summary>
        public PluginDoubleAction(
            Boolean isCommand,
            String name,
            String displayName,
            String description,
            String groupName,
            Boolean hasParameter,
            DeviceType supportedDevices,
            String commandUp,
            String parameterUp,
            String commandDown,
            String parameterDown,
            String commandReset,
            String parameterReset)
            : base(
                  isCommand,
                  name,
                  displayName,
                  description,
                  groupName,
                  hasParameter,
                  !String.IsNullOrEmpty(commandReset) || !String.IsNullOrEmpty(parameterReset),
                  null,
                  null,
                  supportedDevices)
        {
            // All six strings are stored as given; nothing checks that the up and down pairs are
            // filled in.
            this.CommandUp = commandUp;
            this.ParameterUp = parameterUp;
            this.CommandDown = commandDown;
            this.ParameterDown = parameterDown;
            this.CommandReset = commandReset;
            this.ParameterReset = parameterReset;
        }
    }
}
