namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Xunit;

    public class PackageTests
    {
        [Fact]
        public void ProfileActionGivesItsTreeOfParameters()
        {
            using var example = new ExampleHost();

            Assert.Equal(new[] { "Zalbevan.Example.PaletteCommand" }, example.Plugin.EnumerateActionNames(true));
            Assert.True(example.Plugin.TryGetProfileActionData("Zalbevan.Example.PaletteCommand", out var data));
            var tree = Assert.IsType<PluginProfileActionTree>(data);
            Assert.Equal(new[] { "Family", "Colour" }, tree.Levels.Select(l => l.DisplayName));
            var warm = Assert.IsType<PluginProfileActionTreeNode>(tree.Root.Items[0]);
            Assert.Equal(("Warm", "orange"), (warm.DisplayName, ((PluginProfileActionTreeItem)warm.Items[1]).ActionParameter));
            Assert.False(example.Plugin.TryGetProfileActionData("Zalbevan.Example.CounterCommand", out _));
        }

        [Fact]
        public void ActionIconComesFromTheInstalledPackage()
        {
            using var example = new ExampleHost();
            var filePath = Path.Combine(TestPaths.NewTemporaryDirectory(), "wave.png");

            example.Commands.Execute($"icon Example Wave hello {filePath}");

            Assert.True(BitmapImage.TryCreateFromArray(File.ReadAllBytes(filePath), out var icon));
            Assert.Equal((80, 80), (icon.Width, icon.Height));
        }

        [Fact]
        public void IconOfTheParameterComesBeforeTheActionsAndSymbolsComeLast()
        {
            using var example = new ExampleHost();
            var package = TestPaths.NewTemporaryDirectory();
            WriteImage(Path.Combine(package, "actionicons", "Wave.png"), 20);
            WriteImage(Path.Combine(package, "actionicons", "sub", CombinedString.GetString("Wave", "big") + ".png"), 30);
            WriteImage(Path.Combine(package, "actionsymbols", "Palette.png"), 40);
            typeof(PluginPackage).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(example.Plugin.PluginPackage, new Object[] { package });
            var pluginPackage = example.Plugin.PluginPackage;

            Assert.Equal(30, pluginPackage.GetActionIcon(new ActionString("Example", "Wave", "big")).Width);
            Assert.Equal(20, pluginPackage.GetActionIcon(new ActionString("Example", "Wave", "small")).Width);
            Assert.Equal(40, pluginPackage.GetActionIcon(new ActionString("Example", "Palette", "red")).Width);
            Assert.Null(pluginPackage.GetActionIcon(new ActionString("Example", "Counter", null)));
        }

        private static void WriteImage(String filePath, Int32 size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var bitmapBuilder = new BitmapBuilder(size, size))
            {
                bitmapBuilder.Clear(BitmapColor.White);
                File.WriteAllBytes(filePath, bitmapBuilder.ToImage().ToArray(BitmapImageFormat.Png));
            }
        }
    }
}
