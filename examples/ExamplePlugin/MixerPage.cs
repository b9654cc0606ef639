namespace Zalbevan.Example
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A dynamic encoder page: a dial for each channel, picked by parameter; turning moves the
    /// channel's level and pressing the dial sets it back to zero.
    /// </summary>
    public class MixerPage : PluginDynamicEncoderPage
    {
        public static readonly String[] Channels = { "music", "voice" };

        private readonly Dictionary<String, Int32> _levels = new Dictionary<String, Int32>();

        public MixerPage()
        {
            this.DisplayName = "Mixer";
        }

        public override Boolean Load() => true;

        public override Boolean Unload() => true;

        protected override void RunCommand(String actionParameter) => this._levels.Remove(actionParameter);

        protected override void ApplyAdjustment(String actionParameter, Int32 diff)
        {
            if (Array.IndexOf(Channels, actionParameter) < 0)
            {
                this.Plugin.OnPluginStatusChanged(PluginStatus.Warning, $"No channel '{actionParameter}'");
                return;
            }

            this._levels[actionParameter] = this.GetLevel(actionParameter) + diff;
        }

        protected override String GetAdjustmentValue(String actionParameter) => $"{this.GetLevel(actionParameter)}";

        private Int32 GetLevel(String actionParameter) => this._levels.TryGetValue(actionParameter ?? "", out var level) ? level : 0;
    }
}
