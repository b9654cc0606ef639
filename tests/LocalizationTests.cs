namespace Zalbevan.Tests
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Reflection;

    using Xunit;

    public class LocalizationTests
    {
        [Fact]
        public void LanguageSwitchTranslatesTheExamplesString()
        {
            using var example = new ExampleHost();
            var actionString = new ActionString("Example", "Zalbevan.Example.GreetingCommand", null);
            var uiCulture = CultureInfo.CurrentUICulture;
            try
            {
                example.Commands.Execute("language de-DE");
                Assert.True(example.Plugin.TryGetActionDisplayNameProxy(actionString, PluginImageSize.Width90, out var german));

                example.Commands.Execute("language fr");
                Assert.True(example.Plugin.TryGetActionDisplayNameProxy(actionString, PluginImageSize.Width90, out var french));

                Assert.Equal(("Guten Morgen", "Good morning"), (german, french));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentUICulture = null;
                CultureInfo.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void XliffEntriesAreFoundByIdAndBySourceText()
        {
            var directory = TestPaths.NewTemporaryDirectory();
            var filePath = Path.Combine(directory, "de.xlf");
            File.WriteAllText(filePath, @"<?xml version='1.0' encoding='utf-8'?>
<xliff version='1.2'><file source-language='en' target-language='de'><body>
  <trans-unit id='open'><source>Open</source><target>Öffnen</target></trans-unit>
  <trans-unit id='close'>
    <source>Close &amp; exit</source>
    <target>Schließen &amp; beenden</target>
  </trans-unit>
  <trans-unit id='save'><source>Save</source></trans-unit>
</body></file></xliff>");
            var dictionary = new XliffDictionary().ReadFile(filePath);

            Assert.Equal(("Öffnen", "Öffnen"), (dictionary["open"], dictionary["Open"]));
            Assert.Equal("Schließen & beenden", dictionary["Close & exit"]);
            // A unit without a translation is not kept; its text passes through unchanged.
            Assert.Equal(("Save", 4), (dictionary["Save"], dictionary.Count));

            File.WriteAllText(filePath, "<xliff version='1.2'><file /></xliff>");
            Assert.Throws<InvalidOperationException>(() => new XliffDictionary().ReadFile(filePath));
        }

        [Fact]
        public void SpecificLanguageWinsOverItsNeutralOneAndUnknownTextStays()
        {
            using var example = new ExampleHost();
            var package = TestPaths.NewTemporaryDirectory();
            Directory.CreateDirectory(Path.Combine(package, "localization"));
            WriteXliff(Path.Combine(package, "localization", "Example_de.xlf"), ("Good morning", "Guten Morgen"), ("Good night", "Gute Nacht"));
            WriteXliff(Path.Combine(package, "localization", "Example.de-AT.xlf"), ("Good morning", "Servus"));
            WriteXliff(Path.Combine(package, "localization", "Example_fr.xlf"), ("Good night", "Bonne nuit"));
            typeof(PluginPackage).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(example.Plugin.PluginPackage, new Object[] { package });
            var localization = example.Plugin.Localization;

            localization.Load(CultureInfo.GetCultureInfo("de-AT"));
            Assert.Equal(("Servus", "Gute Nacht", "Good day"), (localization.GetString("Good morning"), localization.GetString("Good night"), localization.GetString("Good day")));

            localization.Load(CultureInfo.GetCultureInfo("es"));
            Assert.Equal((0, "Good night"), (localization.Count, example.Plugin.LocalizeString("Good night")));

            localization.Unload();
            Assert.False(example.Plugin.TryLocalizeString("Good morning", out _));
        }

        private static void WriteXliff(String filePath, params (String Source, String Target)[] units)
        {
            var body = "";
            foreach (var (source, target) in units)
            {
                body += $"<trans-unit id='{source.ToLowerInvariant().Replace(' ', '.')}'>\n<source>{source}</source>\n<target>{target}</target>\n</trans-unit>\n";
            }

            File.WriteAllText(filePath, $"<xliff version='1.2'><file><body>\n{body}</body></file></xliff>");
        }
    }
}
