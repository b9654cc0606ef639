/*
 * Tests how plugin configuration is read, checked, saved and restored, by loading the example
 * plugin in an ExampleHost or by feeding XML straight to the readers. MessageDefinitions and
 * PluginActionsVerifier are reached only by name through reflection, so their properties, methods
 * and fields are looked up as strings. PluginConfiguration2 is driven through its public load,
 * save, lookup and edit calls. The restart test writes the example's local configuration file in
 * the shared data folder rather than the temporary folder, which is why this class joins the
 * collection that runs apart from the others.
 */
namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Xunit;

    /// <summary>
    /// Every example host of this test run loads and saves the example's one local configuration
    /// file in the data folder; the tests that read it back run when no other host is running.
    /// </summary>
    [CollectionDefinition("ExampleConfigurationFile", DisableParallelization = true)]
    public class ExampleConfigurationFileCollection
    {
    }

    /// <summary>
    /// The collection's DisableParallelization keeps these tests from running alongside other
    /// collections that may load the same example host and its local configuration file.
    /// </summary>
    [Collection("ExampleConfigurationFile")]
    public class ConfigurationTests
    {
        [Fact]
        public void ExampleDeclaresItsActionAndModeInPluginConfigurationXml()
        {
            using var example = new ExampleHost();
            var plugin = example.Plugin;

            // Assert.Single fails on zero or on more than one mode, so this pins the example to
            // exactly one mode and returns it.
            Assert.Equal("Main", Assert.Single(plugin.Modes).Name);
            Assert.Equal("Main", plugin.CurrentMode.Name);
            var buttons = plugin.CurrentMode.GetLayoutItems(DeviceControlType.Button);
            // Single throws if "Wave" appears twice among the buttons or if it has other than one
            // default control; either case fails the test.
            Assert.Equal(DeviceControlCode.Button1, buttons.Single(i => i.ActionName == "Wave").DefaultControls.Single().Code);
            // Actions added in code join the mode: commands as buttons, adjustments as dials.
            Assert.Contains(buttons, i => i.ActionName == "Zalbevan.Example.GreetingCommand");
            Assert.Contains(plugin.CurrentMode.GetLayoutItems(DeviceControlType.Dial), i => i.ActionName == "Zalbevan.Example.LevelAdjustment");
            // The press is handled on the thread pool, so the call blocks for up to 20 seconds
            // until a Normal status arrives; a missing status ends in a TimeoutException.
            Assert.Equal("Waved", example.ExecuteAndWaitForStatus("press Example Wave", PluginStatus.Normal).Message);
        }

        [Fact]
        public void LayoutsTakeTheirBaseLayoutsItemsAndActionsKnowTheirModes()
        {
            // Studio names Basic as its base layout, so it should carry Play and Volume from Basic
            // as well as its own Record.
            var definitions = ReadDefinitions(@"<plugin><info/>
                <actions><action name='A'><button name='Play'/><button name='Record'/><encoder name='Volume'/></action></actions>
                <layouts><layout name='Basic'><button name='Play' controls='Button1'/><encoder name='Volume' controls='Encoder1'/></layout>
                         <layout name='Studio' baseLayout='Basic'><button name='Record' controls='Button2'/></layout></layouts>
                <modes><mode name='Basic'/> <mode name='Studio'/></modes></plugin>");
            // Both properties are read by name, since the definitions object is created by
            // reflection and has no static type here.
            var modes = (PluginMode[])definitions.GetType().GetProperty("PluginModes").GetValue(definitions);
            var actions = (List<PluginAction>)definitions.GetType().GetProperty("PluginActions").GetValue(definitions);

            var studio = modes.Single(m => m.Name == "Studio");
            // The expected order puts the base layout's Play before Studio's own Record.
            Assert.Equal(new[] { "Play", "Record" }, studio.GetLayoutItems(DeviceControlType.Button).Select(i => i.ActionName));
            Assert.Equal(new[] { "Volume" }, studio.GetLayoutItems(DeviceControlType.Dial).Select(i => i.ActionName));
            Assert.True(actions.Single(a => a.Name == "Play").IsModeSupported("Basic"));
            Assert.True(actions.Single(a => a.Name == "Record").IsModeSupported("Studio"));
            // Record is placed only in the Studio layout, so Basic must not support it even though
            // both come from the same action.
            Assert.False(actions.Single(a => a.Name == "Record").IsModeSupported("Basic"));
        }

        [Fact]
        public void ElementsWithoutSpaceBetweenThemAndModesOfTheOtherSystemReadRight()
        {
            // The mode marked for the other system, with the mode nested inside it, must be
            // skipped, leaving the top-level Main and Other.
            var otherSystem = Helpers.IsWindows() ? "macos" : "windows";
            var definitions = ReadDefinitions($@"<plugin><info/>
                <actions><action name='A'><button name='Play'/></action><action name='B'><button name='Stop'/></action></actions>
                <layouts><layout name='Main'><button name='Play' controls='Button1'/></layout><layout name='Other'><button name='Stop' controls='Button1'/></layout></layouts>
                <modes><mode name='Main'/><mode name='Far' platform='{otherSystem}'><mode name='Other'/></mode><mode name='Other'/></modes></plugin>");
            var modes = (PluginMode[])definitions.GetType().GetProperty("PluginModes").GetValue(definitions);
            var actions = (List<PluginAction>)definitions.GetType().GetProperty("PluginActions").GetValue(definitions);

            Assert.Equal(new[] { "Main", "Other" }, modes.Select(m => m.Name));
            // modes[1] is the top-level Other, whose layout holds only Stop; the nested Other must
            // not have replaced it.
            Assert.Equal(new[] { "Stop" }, modes[1].GetLayoutItems(DeviceControlType.Button).Select(i => i.ActionName));
            Assert.Contains(actions, a => a.Name == "Stop");
        }

        [Theory]
        [InlineData("<mode name='Main'/>", "", "<button name='Play' controls='Button1'/>", 0)]
        [InlineData("<mode name='Main'/><mode name='Main'/>", "", "<button name='Play' controls='Button1'/>", 1)]
        [InlineData("<mode name='Main'/>", "", "<button name='Play' controls='Button1'/> <button name='Play' controls='Button2'/>", 1)]
        [InlineData("<mode name='Main'/>", "", "<button name='Play' controls='Button1'/> <button name='Play' items='x' controls='Button2'/>", 0)]
        [InlineData("<mode name='Main'/> <mode name='Setup'><information/></mode>", "", "<button name='Play' controls='Button1'/>", 0)]
        [InlineData("<mode name='Main'/> <mode name='Other'/>", "", "<button name='Play' controls='Button1'/>", 1)]
        [InlineData("<mode name='Main'/> <mode name='Main'/>", "", "<button name='Play' controls='Button1'/>", 1)]
        [InlineData("<mode name='Main'/>", "<button name='Play'/>", "<button name='Play' controls='Button1'/>", 1)]
        [InlineData("<mode name='Main'/>", "", "<button name='Stop' controls='Button1'/>", 1)]
        [InlineData("<mode name='Main'/>", "", "<button name='Play' controls='Button99'/>", 1)]
        [InlineData("<mode name='Main'/>", "", "<button name='Play'/>", 1)]
        public void VerifierCountsEachFaultOfTheConfiguration(String modes, String moreActions, String layoutItems, Int32 errors)
        {
            // Each row fills the mode list, extra buttons of action A and the Main layout's items;
            // for example, a Play button with no controls counts one error, while two Play items
            // differing by an items attribute count none.
            var xml = $"<plugin><modes>{modes}</modes><actions><action name='A'><button name='Play'/>{moreActions}</action></actions>"
                      + $"<layouts><layout name='Main'>{layoutItems}</layout></layouts></plugin>";
            // The verifier is looked up by its bare type name and created through its non-public
            // constructor.
            var verifierType = typeof(Plugin).Assembly.GetType("PluginActionsVerifier");
            var verifier = Activator.CreateInstance(verifierType, true);

            verifierType.GetMethod("Verify").Invoke(verifier, new Object[] { xml });

            // The count is read from the private _errorCount field after Verify, so the test
            // depends on that field's name.
            Assert.Equal(errors, verifierType.GetField("_errorCount", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(verifier));
        }

        [Fact]
        public void LayoutEditSurvivesAHostRestart()
        {
            var directory = TestPaths.NewTemporaryDirectory();
            // A fresh random parameter makes sure only the value written in this run can satisfy
            // the later assertion.
            var parameter = Guid.NewGuid().ToString("N");
            using (var example = new ExampleHost(directory))
            {
                // The short action name Counter must end up stored as
                // Zalbevan.Example.CounterCommand, as the assertion below expects.
                example.Commands.Execute($"layoutset Example Home 5 Counter {parameter}");
            }

            // The second restart reads what the first one left: loading must not save a partial file.
            using (var example = new ExampleHost(directory))
            {
                // LoadLocal reads the file left in the shared data folder, not in the temporary
                // directory passed to the host.
                var configuration = example.Plugin.Configuration2;
                Assert.True(configuration.LoadLocal());
                var item = configuration.GetLayout("Main").TouchPages.Single(p => p.DisplayName == "Home").Commands[5];
                var workspace = configuration.GetLayout("Main").Workspaces.Single();
                var filePath = Path.Combine(Helpers.GetZalbevanDataDirectory(), "Config", "Example-30Configuration.xml");
                // Existence and values are captured before DeleteLocal, so the file is removed
                // even when an assertion below fails and cannot reach later runs.
                var stored = File.Exists(filePath);
                configuration.DeleteLocal();

                Assert.Equal(("Zalbevan.Example.CounterCommand", parameter), (item.ActionName, item.ActionParameter));
                // The workspace's single touch page and single encoder page are resolved by name
                // to the Home and Dials pages.
                Assert.Equal(("Home", "Dials"), (configuration.GetLayout("Main").TouchPages.GetItem(workspace.TouchPages.Single()).DisplayName, configuration.GetLayout("Main").EncoderPages.GetItem(workspace.EncoderPages.Single()).DisplayName));
                Assert.True(stored, filePath);
            }
        }

        [Fact]
        public void ConfigurationAndItsLayoutsWrittenToAFileReadBackTheSame()
        {
            var configuration = new PluginConfiguration2();
            // The XML touches every section the configuration reads: options, round encoder
            // commands, pages, wheel pages, workspaces, images, strings, macros, user adjustments
            // and links.
            Assert.True(configuration.LoadXml(@"<ZalbevanXmlPlugin Name='Studio'>
                <PluginInfo Source='Studio' DisplayName='The studio' Version='2.1' />
                <Info><Option name='Theme' value='Dark' /></Info>
                <ProfileModes><Layout Name='Edit' /></ProfileModes>
                <touchEncoderPage.RoundEncoders><actions><action name='Zoom' /></actions><commands_fn><action name='Pan' parameter='left' /></commands_fn></touchEncoderPage.RoundEncoders>
                <Profile><Mode name='Edit'>
                  <TouchPages><TouchPage name='P1' display-name='Tools'><commands><action name='Cut' /><action name='Paint' parameter='red' /></commands></TouchPage></TouchPages>
                  <EncoderPages><EncoderPage name='E1' display-name='Dials'><commands /><adjustments><action name='Volume' /></adjustments></EncoderPage></EncoderPages>
                  <ReferencedWheelPages><WheelPage name='W1' display-name='Dial' type='ChangeProfile'><Parameters><Parameter name='ChangeProfileName' value='Mix' /></Parameters></WheelPage></ReferencedWheelPages>
                  <Workspaces><Workspace name='S1' display-name='Desk' touchPages='P1' encoderPages='E1' wheelPages='W1' activateAction='Cut' autoTriggerEnabled='false' isPermanent='true' /></Workspaces>
                </Mode></Profile>
                <Images><Image ActionName='Cut' ImageName='scissors.png' ImageLibrary='Tools' /></Images>
                <ActionStrings><ActionString ActionName='Cut' PluginImageSize='Width90' Text='Snip' /></ActionStrings>
                <MacroCommands><Action Identity='CopyAll' DisplayName='Copy all' Parameters='Edit'><ActionItems><ActionItem Identity='SelectAll' /><ActionItem Identity='Copy' /></ActionItems></Action></MacroCommands>
                <UserMacroAdjustments><Action Identity='Nudge' OperatingSystem='Windows'><ActionItems /><ActionSuffixItems><ActionItem Identity='Left' /></ActionSuffixItems><ActionItemsFast><ActionItem Identity='Right' /></ActionItemsFast></Action></UserMacroAdjustments>
                <ActionLinks><Action Identity='ToMix' DisplayName='To mix' Description='Edit' DescriptionFormat='S1' /></ActionLinks>
              </ZalbevanXmlPlugin>"));
            var directory = TestPaths.NewTemporaryDirectory();
            Assert.True(configuration.SaveFile(Path.Combine(directory, "first.xml")));

            var reread = new PluginConfiguration2();
            Assert.True(reread.LoadFile(Path.Combine(directory, "first.xml")));
            Assert.True(reread.SaveFile(Path.Combine(directory, "second.xml")));

            // The first and second saves must be the same text, showing that a file written by
            // SaveFile reads back without loss; the original XML is not compared.
            Assert.Equal(File.ReadAllText(Path.Combine(directory, "first.xml")), File.ReadAllText(Path.Combine(directory, "second.xml")));
            var layout = reread.GetLayout("Edit");
            var workspace = Assert.Single(layout.Workspaces);
            Assert.Equal(("Desk", "P1", "Cut", false, true), (workspace.DisplayName, workspace.TouchPages.Single(), workspace.ActivateAction, workspace.IsCustomizable, workspace.IsPermanent));
            // Index 1 is the second action of page P1, the one carrying parameter red.
            Assert.Equal("red", layout.TouchPages.GetItem("P1").Commands[1].ActionParameter);
            Assert.Equal("Volume", layout.EncoderPages.GetItem("E1").Adjustments[0].ActionName);
            Assert.Equal("Mix", layout.WheelPages.GetItem("W1").Parameters["ChangeProfileName"]);
            Assert.Equal("Pan", reread.RoundPage.CommandsFn[0].ActionName);
            Assert.Equal("Dark", reread.Options.GetString("Theme", null));
            Assert.Equal("scissors.png", reread.ActionImages.GetImage("Cut", null).ImageName);
            Assert.Equal("Snip", reread.ActionStrings.GetString("Cut", null, PluginImageSize.Width90));
            Assert.Equal(new[] { "SelectAll", "Copy" }, reread.MacroCommands.GetParameter("CopyAll").Actions.Select(a => a.Name));
            // The ActionItemsFast list of Nudge is expected back as its ActionsRight.
            Assert.Equal("Right", reread.UserMacroAdjustments.GetParameter("Nudge").ActionsRight.Single().Name);
            Assert.Equal("S1", reread.LinkActions.GetParameter("ToMix").WorkspaceName);
        }

        [Fact]
        public void PagesWithoutSpaceBetweenThemAllLoad()
        {
            var configuration = new PluginConfiguration2();
            // Sibling elements with no whitespace between them must all load: three touch pages,
            // two encoder pages and three macros.
            Assert.True(configuration.LoadXml(@"<ZalbevanXmlPlugin Name='Studio'><ProfileModes><Layout Name='Edit' /></ProfileModes><Profile><Mode name='Edit'>
                <TouchPages><TouchPage name='P1'><commands /></TouchPage><TouchPage name='P2'><commands /></TouchPage><TouchPage name='P3'><commands /></TouchPage></TouchPages>
                <EncoderPages><EncoderPage name='E1'><commands /></EncoderPage><EncoderPage name='E2'><commands /></EncoderPage></EncoderPages>
              </Mode></Profile>
              <MacroCommands><Action Identity='Copy' /><Action Identity='Paste' /><Action Identity='Cut' /></MacroCommands></ZalbevanXmlPlugin>"));

            var layout = configuration.GetLayout("Edit");
            Assert.All(new[] { "P1", "P2", "P3" }, name => Assert.NotNull(layout.TouchPages.GetItem(name)));
            Assert.All(new[] { "E1", "E2" }, name => Assert.NotNull(layout.EncoderPages.GetItem(name)));
            Assert.All(new[] { "Copy", "Paste", "Cut" }, name => Assert.NotNull(configuration.MacroCommands.GetParameter(name)));
            // The workspace the mode lacks is made with a name from its type.
            Assert.Equal("Workspace", layout.Workspaces.Single().DisplayName);
        }

        [Fact]
        public void DeletingAPageClearsEveryLinkToIt()
        {
            var configuration = new PluginConfiguration2();
            Assert.True(configuration.LoadXml(@"<ZalbevanXmlPlugin Name='Studio'><ProfileModes><Layout Name='Edit' /></ProfileModes><Profile><Mode name='Edit'>
                <TouchPages><TouchPage name='P1'><commands><action name='LinkCommand' parameter='P2' /><action name='Cut' parameter='P2' /></commands></TouchPage><TouchPage name='P2'><commands /></TouchPage></TouchPages>
              </Mode></Profile></ZalbevanXmlPlugin>"));
            var layout = configuration.GetLayout("Edit");
            var commands = layout.TouchPages.GetItem("P1").Commands;
            // The page has more slots than the two loaded actions, so the last slot, not the Cut
            // at index 1, becomes a PluginLink to P2.
            Assert.True(commands.UpdateItem(commands.Count - 1, "PluginLink", "P2"));

            // Deleting P2 must clear slot 0 (LinkCommand to P2) and the last slot (PluginLink to
            // P2), while Cut keeps its P2 parameter because it is not a link.
            Assert.True(layout.TouchPages.DeleteItem("P2"));

            Assert.Equal(new[] { null, "Cut" }, commands.Take(2).Select(item => item?.ActionName));
            Assert.Null(commands.Last());
        }

        private static Object ReadDefinitions(String xml)
        {
            // MessageDefinitions is created through its non-public constructor and fed the XML
            // under the source name Test; callers read its results by reflection.
            var definitions = Activator.CreateInstance(typeof(Plugin).Assembly.GetType("Zalbevan.MessageDefinitions"), true);
            definitions.GetType().GetMethod("Read").Invoke(definitions, new Object[] { "Test", xml });
            return definitions;
        }
    }
}
