namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A two-state command: mute on, off, or toggled.
    /// </summary>
    public class MuteCommand : PluginTwoStateDynamicCommand
    {
        public MuteCommand()
            : base("Mute", "Mutes and unmutes", "Example")
        {
            this.AddTurnOnCommand("Mute on");
            this.AddTurnOffCommand("Mute off");
            this.AddToggleCommand("Mute toggle");
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override void OnStateChanged(Boolean isTurnedOn) => this.Plugin.Log.Info($"Mute is {(isTurnedOn ? "on" : "off")}");
    }
}
