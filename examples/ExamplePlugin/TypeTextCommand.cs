namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A command that types its parameter as text, one key per character, through the plugin's
    /// KeyboardApi.
    /// </summary>
    public class TypeTextCommand : PluginDynamicCommand
    {
        public TypeTextCommand()
            : base("Type text", "Types a text", "Keyboard")
        {
            this.AddParameter("Hello", "Type Hello", "Texts");
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override void RunCommand(String actionParameter)
        {
            foreach (var character in actionParameter ?? "")
            {
                this.Plugin.KeyboardApi.SendShortcut(character, ModifierKey.None);
            }
        }
    }
}
