namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A multistate command: each press goes on to the next colour.
    /// </summary>
    public class ColorCommand : PluginMultistateDynamicCommand
    {
        public ColorCommand()
            : base("Color", "Goes through the colours", "Example")
        {
            this.AddState("Red", "Red", "The colour red");
            this.AddState("Green", "Green", "The colour green");
            this.AddState("Blue", "Blue", "The colour blue");
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override void RunCommand(String actionParameter) => this.IncrementCurrentState();
    }
}
