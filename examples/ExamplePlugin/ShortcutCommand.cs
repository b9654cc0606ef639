namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A command that sends a keyboard shortcut through the plugin's KeyboardApi: the parameter is
    /// the shortcut text, braced modifier and key names followed by keys ("{Ctrl}{Shift}A").
    /// </summary>
    public class ShortcutCommand : PluginDynamicCommand
    {
        public ShortcutCommand()
            : base("Shortcut", "Sends a keyboard shortcut", "Keyboard")
        {
            this.AddParameter("{Ctrl}{Shift}A", "Ctrl + Shift + A", "Shortcuts");
            this.AddParameter("{Alt}{F4}", "Alt + F4", "Shortcuts");
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override void RunCommand(String actionParameter) => this.Plugin.KeyboardApi.SendShortcut(actionParameter);
    }
}
