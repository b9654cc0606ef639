namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A profile action: its parameter, a colour, is picked from a tree of colour families.
    /// </summary>
    public class PaletteCommand : PluginDynamicCommand
    {
        public PaletteCommand()
            : base("Palette", "Picks a colour from the palette", "Example")
        {
            this.MakeProfileAction("Colour");
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override PluginProfileActionData GetProfileActionData()
        {
            var tree = new PluginProfileActionTree("Pick a colour");
            tree.AddLevel("Family");
            tree.AddLevel("Colour");

            var warm = tree.Root.AddNode("Warm");
            warm.AddItem("red", "Red");
            warm.AddItem("orange", "Orange");

            var cool = tree.Root.AddNode("Cool");
            cool.AddItem("blue", "Blue");
            cool.AddItem("green", "Green");
            return tree;
        }

        protected override void RunCommand(String actionParameter) => this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, $"Colour '{actionParameter}' picked");

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => actionParameter ?? "Palette";
    }
}
