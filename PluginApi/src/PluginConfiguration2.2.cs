/*
 * Keeps one plugin's configuration in memory and moves it to and from one XML document. LoadFile
 * clears the sections, and LoadXml then fills them from a single XML string, each section through
 * its own reader started at the top of that string. SaveFile writes the same sections inside one
 * ZalbevanXmlPlugin element in a memory buffer, and it hands the bytes to
 * IoHelpers.WriteBinaryFile only once the whole document is built. The two-argument constructor
 * fixes the local file path from the plugin name and device type. LoadLocal, SaveLocal,
 * DeleteLocal and ClearLayout all use that path. The page, image and string objects are built with
 * this instance, and SendModifiedEvent raises Modified.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;

    public class PluginConfiguration2
    {
        /// <summary>
        /// Null when the parameterless constructor is used. In that case VerifyPluginName accepts
        /// any name, and the mode names come from the XML's ProfileModes element.
        /// </summary>
        private readonly Plugin plugin;
        /// <summary>
        /// Only read by GetConfigurationFileName, where it picks the "-30" suffix of the local file
        /// name.
        /// </summary>
        private readonly DeviceType deviceType;
        private readonly PluginLayout2RoundPage roundPage;
        private readonly PluginLayout2SquarePage squarePage;
        private readonly PluginActionImages actionImages;
        private readonly PluginActionStrings actionStrings;
        /// <summary>
        /// Created once and filled in place by ReadXml, which may also set its Name from the root
        /// element's attribute.
        /// </summary>
        private readonly PluginInfo pluginInfo = new PluginInfo();
        /// <summary>
        /// The plugin macro lists and the user macro lists share the same types. They differ only
        /// in the XML sections they are read from and written to.
        /// </summary>
        private readonly PluginActionParametersT<PluginMacroCommand> macroCommands = new PluginActionParametersT<PluginMacroCommand>();
        private readonly PluginActionParametersT<PluginMacroAdjustment> macroAdjustments = new PluginActionParametersT<PluginMacroAdjustment>();
        private readonly PluginActionParametersT<PluginMacroCommand> userMacroCommands = new PluginActionParametersT<PluginMacroCommand>();
        private readonly PluginActionParametersT<PluginMacroAdjustment> userMacroAdjustments = new PluginActionParametersT<PluginMacroAdjustment>();
        private readonly PluginActionParametersT<PluginLinkAction> linkActions = new PluginActionParametersT<PluginLinkAction>();
        /// <summary>
        /// One layout per mode name, in the order given by the plugin or by the ProfileModes
        /// element. The property returns this same list, so callers can change it directly.
        /// </summary>
        private readonly List<PluginLayout2> pluginLayouts = new List<PluginLayout2>();
        private readonly PluginConfiguration2Options options = new PluginConfiguration2Options();
        /// <summary>
        /// Set only by SetConfigurationFilePath in the two-argument constructor. With the
        /// parameterless constructor it stays null, so SaveLocal returns false and LoadLocal
        /// returns false because File.Exists(null) is false.
        /// </summary>
        private String configurationFilePath;

        /// <summary>
        /// True while LoadXml runs; SaveFile writes nothing then.
        /// </summary>
        private volatile Boolean isLoading;

        public const String ConfigurationFileNamePostfix = "Configuration.xml";

        public Plugin Plugin
        {
            get => this.plugin;
        }

        public DeviceType DeviceType
        {
            get => this.deviceType;
        }

        public String Name
        {
            get => this.PluginInfo?.Name;
        }

        public PluginInfo PluginInfo
        {
            get => this.pluginInfo;
        }

        /// <summary>
        /// Raised only through SendModifiedEvent. Nothing in this class raises it on its own after
        /// a load or save.
        /// </summary>
        public event EventHandler<EventArgs> Modified;

        public PluginLayout2RoundPage RoundPage
        {
            get => this.roundPage;
        }
        public PluginLayout2SquarePage SquarePage
        {
            get => this.squarePage;
        }
        public PluginActionImages ActionImages
        {
            get => this.actionImages;
        }
        public PluginActionStrings ActionStrings
        {
            get => this.actionStrings;
        }
        public PluginActionParametersT<PluginMacroCommand> MacroCommands
        {
            get => this.macroCommands;
        }
        public PluginActionParametersT<PluginMacroAdjustment> MacroAdjustments
        {
            get => this.macroAdjustments;
        }

        public PluginActionParametersT<PluginMacroCommand> UserMacroCommands
        {
            get => this.userMacroCommands;
        }

        public PluginActionParametersT<PluginMacroAdjustment> UserMacroAdjustments
        {
            get => this.userMacroAdjustments;
        }

        public PluginActionParametersT<PluginLinkAction> LinkActions
        {
            get => this.linkActions;
        }

        public List<PluginLayout2> PluginLayouts
        {
            get => this.pluginLayouts;
        }

        public PluginConfiguration2Options Options
        {
            get => this.options;
        }

        /// <summary>
        /// Builds a configuration with no plugin and no local file path. It can still load XML,
        /// with name checking skipped and mode names taken from the file, and save it to an
        /// explicit path.
        /// </summary>
        public PluginConfiguration2()
        {
            this.roundPage = new PluginLayout2RoundPage(this);
            this.squarePage = new PluginLayout2SquarePage(this);
            this.actionImages = new PluginActionImages(this);
            this.actionStrings = new PluginActionStrings(this);
        }

        public PluginConfiguration2(Plugin plugin, DeviceType deviceType)
        {
            this.plugin = plugin;
            this.deviceType = deviceType;
            this.roundPage = new PluginLayout2RoundPage(this);
            this.squarePage = new PluginLayout2SquarePage(this);
            this.actionImages = new PluginActionImages(this);
            this.actionStrings = new PluginActionStrings(this);
            // Must follow the two assignments above, because the file name is built from both the
            // plugin and the device type.
            this.SetConfigurationFilePath();
        }

        /// <summary>
        /// Empties every collection, page and option set but keeps the same objects, so references
        /// returned by the properties stay valid. PluginInfo and the file path are left as they
        /// are.
        /// </summary>
        public void Clear()
        {
            this.PluginLayouts.Clear();
            this.MacroCommands.Clear();
            this.MacroAdjustments.Clear();
            this.UserMacroCommands.Clear();
            this.UserMacroAdjustments.Clear();
            this.LinkActions.Clear();
            this.RoundPage.Clear();
            this.SquarePage.Clear();
            this.ActionImages.Clear();
            this.ActionStrings.Clear();
            this.Options.Clear();
        }

        public void ClearLayout()
        {
            // The local file is deleted before the reset and written again by SaveLocal at the
            // end, so a failed save leaves no stale file behind. The layouts themselves are kept,
            // so the set of modes does not change.
            this.DeleteLocal();
            foreach (var pluginLayout in this.PluginLayouts)
            {
                pluginLayout.Clear();
                // Each layout is refilled after clearing. The round and square pages below are
                // only cleared.
                pluginLayout.AddMissingItems();
            }

            this.RoundPage.Clear();
            this.SquarePage.Clear();
            this.SaveLocal();
        }

        // Add missing buttons to layout
        //
        public void AddMissingItems()
        {
            // Each layout first, then the round and square pages, each filling in whatever items
            // it lacks.
            foreach (var layout in this.PluginLayouts)
            {
                layout.AddMissingItems();
            }

            this.RoundPage.AddMissingItems();
            this.SquarePage.AddMissingItems();
        }

        /// <summary>
        /// Uses exact, case-sensitive matching. Returns null when no layout has that mode name, and
        /// the first match when several do.
        /// </summary>
        public PluginLayout2 GetLayout(String pluginModeName) => this.PluginLayouts.FirstOrDefault(x => String.Equals(x.PluginModeName, pluginModeName));

        // Remove links to actions that do no exist anymore
        //
        public void RemoveOrphanLinks(String parameterName)
        {
            // Matching is by case-insensitive substring, so a parameterName of "Vol" also matches
            // "Volume2". Every matching link is cut in every layout, as well as in the round and
            // square pages reached through each layout.
            foreach (var pluginLayout in this.PluginLayouts)
            {
                // TouchPages
                //
                foreach (var touchPage in pluginLayout.TouchPages)
                {
                    RemoveLinks(touchPage.Commands);
                }

                // EncoderPages
                //
                foreach (var encoderPage in pluginLayout.EncoderPages)
                {
                    RemoveLinks(encoderPage.Adjustments);
                    RemoveLinks(encoderPage.Commands);
                }

                // WheelPages
                //
                foreach (var wheelPage in pluginLayout.WheelPages)
                {
                    // Only wheel pages whose template name starts with "ChangeProfile", ignoring
                    // case, hold profile references. All other wheel pages are left alone.
                    if (!wheelPage.TemplateName.StartsWithNoCase("ChangeProfile"))
                    {
                        continue;
                    }

                    // Change Profile
                    //
                    if (wheelPage.Parameters.TryGetValue("ChangeProfileName", out var profileName) && profileName.EndsWithNoCase(parameterName))
                    {
                        // The key is kept with an empty value rather than removed. The match here
                        // is a case-insensitive suffix, for example "Mode/Vol" ending with "Vol".
                        wheelPage.Parameters["ChangeProfileName"] = "";
                    }

                    // Wheel selector
                    //
                    if (wheelPage.Parameters.TryGetValue("Parameters", out var parameters) && parameters.ContainsNoCase(parameterName))
                    {
                        // Splits on both ',' and ';' and drops empty entries. Matching entries
                        // become empty strings so the remaining entries keep their slots, and the
                        // result is joined with ',' only. For example, "A;Vol,B" with "Vol"
                        // becomes "A,,B", and "A,,Vol" becomes "A,".
                        var split = new List<String>();
                        foreach (var pv in parameters.Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            split.Add(pv.ContainsNoCase(parameterName) ? "" : pv);
                        }

                        wheelPage.Parameters["Parameters"] = String.Join(",", split);
                    }
                }

                // Round and square touch pages
                //
                RemoveLinks(pluginLayout.PluginConfiguration.RoundPage.Commands);
                RemoveLinks(pluginLayout.PluginConfiguration.RoundPage.CommandsFn);
                RemoveLinks(pluginLayout.PluginConfiguration.SquarePage.Commands);
                RemoveLinks(pluginLayout.PluginConfiguration.SquarePage.CommandsFn);
            }

            // Sets matching slots to null instead of removing them, so the other items keep their
            // positions on the page. An item is cut only when its parameter contains parameterName
            // and its action name is one of the link kinds listed below.
            void RemoveLinks(PluginLayout2PageItems pageItems)
            {
                // List.Contains is an exact, case-sensitive comparison. A null action name never
                // matches.
                var list = new List<String> { "PluginAdjustment", "PluginCommand", "MacroCommand", "MacroAdjustment", "UserMacroCommand", "UserMacroAdjustment", "PluginLink", "LinkCommand" };
                for (var i = 0; i < pageItems.Count; i++)
                {
                    var pluginLayout2PageItem = pageItems[i];
                    // The "is true" test makes a null item or a null parameter count as no match.
                    if (pluginLayout2PageItem?.ActionParameter?.ContainsNoCase(parameterName) is true)
                    {
                        if (list.Contains(pageItems[i]?.ActionName))
                        {
                            pageItems[i] = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the "MacroActions" section, where each Action carries its own Command flag. This
        /// overload adds to the lists without clearing them, and ReadXml calls it after the typed
        /// sections have been loaded.
        /// </summary>
        private void LoadMacros(String xml) => this.LoadMacros(xml, this.MacroCommands, this.MacroAdjustments, "MacroActions");

        private void LoadUserMacros(String xml) => this.LoadMacros(xml, this.UserMacroCommands, this.UserMacroAdjustments, "UserMacroActions");
        /// <summary>
        /// Works in two passes. The first pass cuts the tagged section out as a string, so the
        /// second pass, which searches for "Action" elements, cannot run into later parts of the
        /// document. If the tag is missing, the method returns quietly and the lists stay as they
        /// are.
        /// </summary>
        private void LoadMacros(String xmlString, PluginActionParametersT<PluginMacroCommand> commands, PluginActionParametersT<PluginMacroAdjustment> adjustments, String tagName)
        {
            var xml = ""; // The xml for create macro
            using (var stringReader = new StringReader(xmlString))
            {
                using (var xmlReader = XmlReader.Create(stringReader))
                {
                    // We find the beginning of the 'MacroActions'
                    if (!xmlReader.ReadToFollowing(tagName))
                    {
                        return;
                    }

                    xml = xmlReader.ReadOuterXml(); // We save the macro's content
                }
            }

            using (var stringReader = new StringReader(xml))
            {
                using (var xmlReader = XmlReader.Create(stringReader))
                {
                    while (xmlReader.ReadToFollowing("Action")) // Read each action
                    {
                        // An action without an Identity is logged and skipped. It adds nothing to
                        // either list.
                        var actionIdentity = xmlReader.GetAttribute("Identity");
                        if (String.IsNullOrEmpty(actionIdentity))
                        {
                            Tracer.Warning("PluginConfiguration.LoadMacros(): Action Identity is empty");
                            continue;
                        }

                        var isMacroCommand = xmlReader.GetAttribute("Command", true);
                        // Without a DisplayName attribute, the display name is derived from the
                        // identity.
                        var actionDisplayName = xmlReader.GetAttribute("DisplayName") ?? actionIdentity.MakeDisplayName();
                        var actionDescription = xmlReader.GetAttribute("Description");
                        var groupName = xmlReader.GetAttribute("Group");
                        var commaSeparatedParameters = xmlReader.GetAttribute("Parameters");
                        var operatingSystemString = xmlReader.GetAttribute("OperatingSystem");
                        // Matching ignores case. An absent, empty or unknown value gives Any, so
                        // "macos" gives MacOS and "Linux" gives Any.
                        var operatingSystem = String.IsNullOrEmpty(operatingSystemString)
                                                ? ZalbevanOperatingSystem.Any
                                                : operatingSystemString.EqualsNoCase("Windows")
                                                ? ZalbevanOperatingSystem.Windows
                                                : operatingSystemString.EqualsNoCase("MacOS")
                                                ? ZalbevanOperatingSystem.MacOS
                                                : ZalbevanOperatingSystem.Any;

                        // Takes the action and all its child elements as one string for the item
                        // readers. The reader also moves past the action, so the next search
                        // starts after it.
                        var actionItemAndGroups = xmlReader.ReadOuterXml();
                        if (isMacroCommand) // Create the commands
                        {
                            // A command accepts either an ActionItems group or bare ActionItem
                            // children. When the group is missing, the group reader logs a warning
                            // and returns null, and ReadActionItems then scans the whole action
                            // instead.
                            var actionItems = PluginConfiguration2.ReadActionItemsGroup(actionItemAndGroups, "ActionItems")
                                                ?? PluginConfiguration2.ReadActionItems(actionItemAndGroups);
                            var macroCommand = new PluginMacroCommand(actionIdentity, actionDisplayName, actionDescription, groupName, operatingSystem, commaSeparatedParameters?.SplitCsv(','), actionItems);
                            commands.Add(macroCommand);
                            continue;
                        }

                        // Create the adjustments
                        //
                        var adjustmentItems = PluginConfiguration2.ReadActionItemsGroup(actionItemAndGroups, "ActionItems");
                        // Each of the four groups is looked up separately. Any group that is
                        // missing becomes null in the adjustment, with no fallback.
                        var actionSuffixItems = PluginConfiguration2.ReadActionItemsGroup(actionItemAndGroups, "ActionSuffixItems");
                        var actionItemsFast = PluginConfiguration2.ReadActionItemsGroup(actionItemAndGroups, "ActionItemsFast");
                        var actionItemsSlow = PluginConfiguration2.ReadActionItemsGroup(actionItemAndGroups, "ActionItemsSlow");
                        var adjustmentAction = new PluginMacroAdjustment(actionIdentity, actionDisplayName, actionDescription, groupName, operatingSystem, commaSeparatedParameters?.SplitCsv(','), adjustmentItems, actionSuffixItems, actionItemsFast, actionItemsSlow);
                        adjustments.Add(adjustmentAction);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the tag is absent and an empty array when the tag is present but holds
        /// no items. The command loaders' "??" fallback depends on that difference. The search
        /// finds the first element with this name at any depth.
        /// </summary>
        private static PluginActionItem[] ReadActionItemsGroup(String xmlString, String tagName)
        {
            using (var stringReader = new StringReader(xmlString))
            {
                using (var xml = XmlReader.Create(stringReader))
                {
                    if (!xml.ReadToFollowing(tagName))
                    {
                        Tracer.Warning("PluginConfiguration.ReadActionItemsGroup(): Failed to find tag '" + tagName + "'");
                        return null;
                    }

                    return PluginConfiguration2.ReadActionItems(xml.ReadOuterXml());
                }
            }
        }

        /// <summary>
        /// Collects every ActionItem element in the string at any depth, in document order. It
        /// returns an empty array rather than null when there are none.
        /// </summary>
        private static PluginActionItem[] ReadActionItems(String xmlString)
        {
            var actionItems = new List<PluginActionItem>();
            using (var stringReader = new StringReader(xmlString))
            {
                using (var xml = XmlReader.Create(stringReader))
                {
                    while (xml.ReadToFollowing("ActionItem"))
                    {
                        var actionItemIdentity = xml.GetAttribute("Identity");
                        var actionItemParameter = xml.GetAttribute("Parameter");
                        // An item without an Identity is skipped with a warning. An item without a
                        // Parameter is kept with a null parameter.
                        if (String.IsNullOrEmpty(actionItemIdentity))
                        {
                            Tracer.Warning("PluginConfiguration.ReadActionItems(): actionItemIdentity was empty");
                            continue;
                        }

                        var actionItem = new PluginActionItem(actionItemIdentity, actionItemParameter);
                        actionItems.Add(actionItem);
                    }
                }
            }

            return actionItems.ToArray();
        }

        /// <summary>
        /// Uses the path fixed in the constructor. SaveLocal and LoadLocal use the same path.
        /// </summary>
        public void DeleteLocal() => IoHelpers.DeleteFile(this.configurationFilePath);

        public void SendModifiedEvent()
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot leave a null delegate. With no subscribers, nothing is invoked.
            var modified = this.Modified;
            if (modified == null)
            {
                return;
            }

            Helpers.BeginInvoke(modified, this, new EventArgs());
        }

        /// <summary>
        /// Writes the configuration to the local file LoadLocal reads, so edits survive a restart.
        /// </summary>
        public Boolean SaveLocal() => this.SaveFile(this.configurationFilePath);

        /// <summary>
        /// Writes every section LoadXml reads, under the elements and attributes it reads them
        /// from. Nothing is written while LoadXml runs: the pages and strings it creates ask for a
        /// save before the rest is read, which would store a partial configuration. Returns false
        /// then, without a file name, or when writing fails.
        /// </summary>
        public Boolean SaveFile(String xmlFileName)
        {
            if (String.IsNullOrEmpty(xmlFileName) || this.isLoading)
            {
                return false;
            }

            try
            {
                // The document is built in memory first. An exception while writing the XML
                // therefore leaves the existing file untouched, because the file write is never
                // reached.
                using (var memoryStream = new MemoryStream())
                {
                    // UTF-8 without a byte order mark, indented for readability.
                    using (var xmlWriter = XmlWriter.Create(memoryStream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                    {
                        xmlWriter.WriteStartElement("ZalbevanXmlPlugin");
                        // Left out when the name is empty. ReadXml falls back to this attribute
                        // only when PluginInfo.Load leaves the name empty.
                        xmlWriter.WriteAttributeStringIfNotEmpty("Name", this.Name);
                        this.PluginInfo.Save(xmlWriter);
                        // Saved under the same "Info" name that ReadXml passes to Options.Load.
                        this.Options.Save(xmlWriter, "Info");

                        // The mode names, which a load without a plugin takes from here.
                        xmlWriter.WriteStartElement("ProfileModes");
                        // One Layout element per mode, holding only the mode name. The layout
                        // content is written separately under Profile below.
                        foreach (var pluginLayout in this.PluginLayouts)
                        {
                            xmlWriter.WriteStartElement("Layout");
                            xmlWriter.WriteAttributeString("Name", pluginLayout.PluginModeName);
                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();

                        // Each loader opens its own reader at the start of the XML, so section
                        // order in the file is not what lets them find their data.
                        this.RoundPage.Save(xmlWriter);
                        this.SquarePage.Save(xmlWriter);

                        xmlWriter.WriteStartElement("Profile");
                        foreach (var pluginLayout in this.PluginLayouts)
                        {
                            // Each layout writes its own content. Layout.Read later finds it again
                            // from the whole XML string.
                            pluginLayout.Save(xmlWriter);
                        }

                        xmlWriter.WriteEndElement();

                        this.ActionImages.Save(xmlWriter);
                        this.ActionStrings.Save(xmlWriter);
                        // These tag names are the ones the typed loaders in ReadXml look for. The
                        // legacy "MacroActions" and "UserMacroActions" sections are never written,
                        // so after a save the macros exist only in these four sections.
                        SaveMacros(xmlWriter, "MacroCommands", this.MacroCommands.GetParameters());
                        SaveMacros(xmlWriter, "MacroAdjustments", this.MacroAdjustments.GetParameters());
                        SaveMacros(xmlWriter, "UserMacroCommands", this.UserMacroCommands.GetParameters());
                        SaveMacros(xmlWriter, "UserMacroAdjustments", this.UserMacroAdjustments.GetParameters());
                        // The links go last, inside the root element, under "ActionLinks", the
                        // name LoadLinks searches for.
                        this.SaveLinks(xmlWriter);
                        xmlWriter.WriteEndElement();
                    }

                    // Returns whatever the file write reports.
                    return IoHelpers.WriteBinaryFile(xmlFileName, memoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or writing the document is logged with the file name
                // and reported as false.
                Tracer.Warning(ex, "PluginConfiguration.SaveFile(): Failed to write file: " + xmlFileName);
                return false;
            }
        }

        /// <summary>
        /// One Action per macro, with the attributes LoadMacros reads into each constructor
        /// argument: Description holds the group and Group the super group. The section says
        /// whether the actions are commands or adjustments.
        /// </summary>
        private static void SaveMacros(XmlWriter xmlWriter, String tagName, IEnumerable<PluginMacroAction> macros)
        {
            xmlWriter.WriteStartElement(tagName);
            foreach (var macro in macros)
            {
                xmlWriter.WriteStartElement("Action");
                // Identity is always written, even when empty. LoadMacros skips actions with an
                // empty Identity.
                xmlWriter.WriteAttributeString("Identity", macro.Value);
                xmlWriter.WriteAttributeStringIfNotEmpty("DisplayName", macro.DisplayName);
                xmlWriter.WriteAttributeStringIfNotEmpty("Description", macro.GroupName);
                xmlWriter.WriteAttributeStringIfNotEmpty("Group", macro.SuperGroupName);
                // The mode names are joined with ',' to match the SplitCsv(',') done on load. With
                // null ModeNames, null is passed for the value.
                xmlWriter.WriteAttributeStringIfNotEmpty("Parameters", macro.ModeNames == null ? null : String.Join(",", macro.ModeNames));
                // Any passes null for the value. On load, an absent or empty attribute becomes
                // Any, so all three values keep their meaning through a save and load.
                xmlWriter.WriteAttributeStringIfNotEmpty("OperatingSystem", macro.SupportedOs == ZalbevanOperatingSystem.Windows ? "Windows" : macro.SupportedOs == ZalbevanOperatingSystem.MacOS ? "MacOS" : null);
                if (macro is PluginMacroCommand macroCommand)
                {
                    SaveActionItems(xmlWriter, "ActionItems", macroCommand.Actions);
                }
                else if (macro is PluginMacroAdjustment macroAdjustment)
                {
                    // The four groups go in the same order that LoadMacros passes them as the
                    // seventh to tenth arguments of PluginMacroAdjustment.
                    SaveActionItems(xmlWriter, "ActionItems", macroAdjustment.ActionsBefore);
                    SaveActionItems(xmlWriter, "ActionSuffixItems", macroAdjustment.ActionsLeft);
                    SaveActionItems(xmlWriter, "ActionItemsFast", macroAdjustment.ActionsRight);
                    SaveActionItems(xmlWriter, "ActionItemsSlow", macroAdjustment.ActionsReset);
                }

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// A null list writes no group, which ReadActionItemsGroup reads back as null.
        /// </summary>
        private static void SaveActionItems(XmlWriter xmlWriter, String tagName, PluginActionItem[] actionItems)
        {
            if (actionItems == null)
            {
                return;
            }

            xmlWriter.WriteStartElement(tagName);
            // Each item writes its Name as Identity, the attribute ReadActionItems requires. The
            // Parameter attribute goes through the same helper as the optional macro attributes
            // above.
            foreach (var actionItem in actionItems)
            {
                xmlWriter.WriteStartElement("ActionItem");
                xmlWriter.WriteAttributeString("Identity", actionItem.Name);
                xmlWriter.WriteAttributeStringIfNotEmpty("Parameter", actionItem.Parameter);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// One Action per link, with the attributes LoadLinks reads into each constructor argument:
        /// Description holds the mode, DescriptionFormat the workspace, Parameter the touch page,
        /// Group the encoder page and Plugin the wheel page.
        /// </summary>
        private void SaveLinks(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ActionLinks");
            foreach (var linkAction in this.LinkActions.GetParameters())
            {
                xmlWriter.WriteStartElement("Action");
                // Identity is written even when empty. Whether such a link survives loading
                // depends on PluginLinkAction.IsValid.
                xmlWriter.WriteAttributeString("Identity", linkAction.Value);
                xmlWriter.WriteAttributeStringIfNotEmpty("DisplayName", linkAction.DisplayName);
                xmlWriter.WriteAttributeStringIfNotEmpty("Description", linkAction.ModeName);
                xmlWriter.WriteAttributeStringIfNotEmpty("DescriptionFormat", linkAction.WorkspaceName);
                xmlWriter.WriteAttributeStringIfNotEmpty("Parameter", linkAction.TouchPageName);
                xmlWriter.WriteAttributeStringIfNotEmpty("Group", linkAction.EncoderPageName);
                xmlWriter.WriteAttributeStringIfNotEmpty("Plugin", linkAction.WheelPageName);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads the file at the path fixed in the constructor.
        /// </summary>
        public Boolean LoadLocal() => this.LoadFile(this.configurationFilePath);

        public Boolean LoadFile(String xmlFileName)
        {
            // A missing file returns false before Clear, so the current configuration is kept.
            if (!File.Exists(xmlFileName))
            {
                return false;
            }

            // Cleared before reading, so a read or parse failure below leaves an empty
            // configuration rather than the old one.
            this.Clear();
            try
            {
                // ReadAllText detects a byte order mark and otherwise assumes UTF-8, which matches
                // what SaveFile writes.
                var text = File.ReadAllText(xmlFileName);
                return this.LoadXml(text);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "PluginConfiguration.LoadFile(): Failed to read file: " + xmlFileName);
                return false;
            }
        }

        public Boolean LoadXml(String xml)
        {
            // The finally block resets the flag even when ReadXml throws. Exceptions still reach
            // the caller, which LoadFile catches and logs.
            this.isLoading = true;
            try
            {
                return this.ReadXml(xml);
            }
            finally
            {
                this.isLoading = false;
            }
        }

        private Boolean ReadXml(String xml)
        {
            // Cleared again here so a direct call to LoadXml also starts from empty, not only a
            // call through LoadFile.
            this.Clear();

            // PluginInfo is filled before anything else because the name checks below read
            // this.Name.
            PluginConfiguration2XmlExtensions.Load(this.PluginInfo, xml);

            // Get the plugin name from the XML
            //
            if (String.IsNullOrEmpty(this.PluginInfo.Name))
            {
                // When PluginInfo.Load leaves the name empty, it is taken from the Name attribute
                // of the first <ZalbevanXmlPlugin> element. This must come before VerifyPluginName,
                // which compares this.Name.
                Tracer.Trace("ProfileFile: No plugin name, reading it from xml");
                using (var stringReader = new StringReader(xml))
                {
                    using (var xmlReader = XmlReader.Create(stringReader))
                    {
                        if (!xmlReader.ReadToFollowing("ZalbevanXmlPlugin"))
                        {
                            Tracer.Warning("ProfileFile: <ZalbevanXmlPlugin> tag missing");
                        }
                        else
                        {
                            var nameInXml = xmlReader.GetAttribute("Name");
                            if (String.IsNullOrEmpty(nameInXml))
                            {
                                Tracer.Warning("ProfileFile: Error no plugin name attribute");
                            }
                            else
                            {
                                Tracer.Trace("ProfileFile: Got plugin name from xml = " + nameInXml);
                                this.PluginInfo.Name = nameInXml;
                            }
                        }
                    }
                }
            }

            // Options are read before the name check. On a name mismatch, PluginInfo and Options
            // are therefore filled while pages, layouts, macros and links stay empty.
            this.Options.Load(xml, "Info");

            // Verify the plugin name from the XML maches the name of the plugin
            //
            if (!this.VerifyPluginName(xml))
            {
                // The caller gets false, and everything loaded so far stays in place.
                return false;
            }

            // Round touch page
            //
            this.RoundPage.Load(xml);

            // Square touch page
            //
            this.SquarePage.Load(xml);

            // Layouts
            //
            foreach (var pluginModeName in this.Plugin?.GetPluginModeNames() ?? this.ReadModeNames(xml))
            {
                // Mode names come from the plugin when there is one and it returns a list.
                // Otherwise they come from ProfileModes in the XML, which throws if that element
                // is missing, and the exception leaves LoadXml.
                var layout = new PluginLayout2(this, this.Name, pluginModeName);
                this.PluginLayouts.Add(layout);
                // The layout is added to PluginLayouts before it reads its part of the XML.
                layout.Read(xml);
            }

            // Images
            //
            this.ActionImages.Load(xml);

            // Strings
            //
            this.ActionStrings.Load(xml);

            // PluginMacros
            //
            this.LoadMacroCommands(xml);
            // The typed loaders clear their target list first. The legacy loaders below then add
            // to those lists, so a file holding both forms ends up with both sets of macros.
            this.LoadMacroAdjustments(xml);

            // UserMacros
            //
            this.LoadUserMacroCommands(xml);
            this.LoadUserMacroAdjustments(xml);
            this.LoadMacros(xml);
            this.LoadUserMacros(xml);

            // Links
            //
            this.LoadLinks(xml);

            // True means the name was accepted and every section was attempted. Sections missing
            // from the XML simply stay empty.
            return true;
        }

        /// <summary>
        /// Names are matched to "Layout" without regard to case. A Layout element without a Name
        /// attribute adds null to the list.
        /// </summary>
        private String[] ReadModeNames(String xml)
        {
            var list = new List<String>();
            using (var stringReader = new StringReader(xml))
            {
                using (var xmlTextReader = new XmlTextReader(stringReader))
                {
                    // With no resolver, external DTDs and entities are not fetched while reading.
                    xmlTextReader.XmlResolver = null;
                    if (!xmlTextReader.ReadToFollowing("ProfileModes"))
                    {
                        // Throws instead of returning an empty list, so ReadXml cannot go on
                        // without mode names.
                        throw new Exception("<ProfileModes> tag missing");
                    }

                    while (xmlTextReader.Read())
                    {
                        if (XmlNodeType.Element != xmlTextReader.NodeType)
                        {
                            continue;
                        }

                        if (!xmlTextReader.Name.EqualsNoCase("Layout"))
                        {
                            continue;
                        }

                        var attribute = xmlTextReader.GetAttribute("Name");
                        list.Add(attribute);
                    }
                }
            }

            return list.ToArray();
        }

        private Boolean VerifyPluginName(String xml)
        {
            // The result stays false unless the <ZalbevanXmlPlugin> tag is found and the names
            // match.
            var result = false;
            // Without a plugin there is nothing to compare against, so any name is accepted.
            if (this.Plugin == null)
            {
                Tracer.Trace("PluginConfiguration.VerifyPluginName() plugin was null");
                return true;
            }

            using (var stringReader = new StringReader(xml))
            {
                using (var xmlReader = XmlReader.Create(stringReader))
                {
                    if (!xmlReader.ReadToFollowing("ZalbevanXmlPlugin"))
                    {
                        Tracer.Error("PluginConfiguration.VerifyPluginName() can not find tag: ZalbevanXmlPlugin");
                    }
                    else
                    {
                        var name = this.Name;
                        // The comparison ignores case, so "foo" matches a plugin named "Foo". A
                        // null name never matches.
                        var nameMatches = name != null && (name.EqualsNoCase(this.Plugin.Name));
                        if (!nameMatches)
                        {
                            Tracer.Error(string.Concat(new String[]
                            {
                                "PluginConfiguration.VerifyPluginName() feil plugin name (",
                                this.Name,
                                ") we expected (",
                                this.Plugin.Name,
                                ")"
                            }));
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        private void LoadMacroCommands(String xml) => this.LoadMacros(xml, true, this.MacroCommands, null, "MacroCommands");

        private void LoadMacroAdjustments(String xml) => this.LoadMacros(xml, false, null, this.MacroAdjustments, "MacroAdjustments");

        private void LoadUserMacroCommands(String xml) => this.LoadMacros(xml, true, this.UserMacroCommands, null, "UserMacroCommands");

        private void LoadUserMacroAdjustments(String xml) => this.LoadMacros(xml, false, null, this.UserMacroAdjustments, "UserMacroAdjustments");

        /// <summary>
        /// Clears only the list for the kind being read. A missing section returns with that list
        /// left empty.
        /// </summary>
        private void LoadMacros(String xmlString, Boolean isCommand, PluginActionParametersT<PluginMacroCommand> commands, PluginActionParametersT<PluginMacroAdjustment> adjustments, String tagName)
        {
            if (isCommand)
            {
                commands.Clear();
            }
            else
            {
                adjustments.Clear();
            }

            var xml = ""; // The xml for create macro
            using (var stringReader = new StringReader(xmlString))
            {
                using (var xmlReader = XmlReader.Create(stringReader))
                {
                    // We find the beginning of the 'MacroActions'
                    if (!xmlReader.ReadToFollowing(tagName))
                    {
                        Tracer.Trace("Plugin.LoadMacros(): Unable to find the tag '" + tagName + "'");
                        return;
                    }

                    xml = xmlReader.ReadOuterXml(); // We save the macro's content
                }
            }

            using (var stringReader = new StringReader(xml))
            {
                using (var xmlReader = XmlReader.Create(stringReader))
                {
                    // ReadOuterXml leaves the reader on the next node, which may already be the next
                    // action, so it is taken as it stands before searching further.
                    while (xmlReader.IsStartElement("Action") || xmlReader.ReadToFollowing("Action")) // Read each action
                    {
                        var actionIdentity = xmlReader.GetAttribute("Identity");
                        if (String.IsNullOrEmpty(actionIdentity))
                        {
                            Tracer.Warning("PluginConfiguration.LoadMacros(): Action Identity is empty");
                            // Moves off the current Action. Without this step, IsStartElement
                            // would stay true and the loop would never end.
                            xmlReader.Read();
                        }

                        else if (XmlExtensions.GetAttribute(xmlReader, "Command", isCommand) != isCommand)
                        {
                            Tracer.Warning("PluginConfiguration.LoadMacros(): Action Identity '" + actionIdentity + "': Command type incorrect");
                            xmlReader.Read();
                        }
                        else
                        {
                            var actionDisplayName = xmlReader.GetAttribute("DisplayName") ?? actionIdentity.MakeDisplayName();
                            var actionDescription = xmlReader.GetAttribute("Description");
                            var actionGroupName = xmlReader.GetAttribute("Group");
                            var actionParameters = xmlReader.GetAttribute("Parameters");
                            var operatingSystemString = xmlReader.GetAttribute("OperatingSystem");
                            var actionOperatingSystem = String.IsNullOrEmpty(operatingSystemString)
                                                        ? ZalbevanOperatingSystem.Any
                                                        : operatingSystemString.EqualsNoCase("Windows")
                                                        ? ZalbevanOperatingSystem.Windows
                                                        : operatingSystemString.EqualsNoCase("MacOS")
                                                        ? ZalbevanOperatingSystem.MacOS
                                                        : ZalbevanOperatingSystem.Any;

                            // Captures the action's children for the item readers and moves past
                            // the action.
                            var actionItemAndGroups = xmlReader.ReadOuterXml();

                            // Create the commands
                            //
                            if (isCommand)
                            {
                                // Like the legacy loader, a command accepts a grouped or an
                                // ungrouped list of items.
                                var actionItems = ReadActionItemsGroup(actionItemAndGroups, "ActionItems") ?? ReadActionItems(actionItemAndGroups);
                                var macroCommand = new PluginMacroCommand(actionIdentity, actionDisplayName, actionDescription, actionGroupName, actionOperatingSystem, actionParameters?.SplitCsv(','), actionItems);
                                commands.Add(macroCommand);
                            }

                            // Create the adjustments
                            //
                            else
                            {
                                // Missing groups stay null, with no fallback to bare items.
                                var actionItems = ReadActionItemsGroup(actionItemAndGroups, "ActionItems");
                                var actionSuffixItems = ReadActionItemsGroup(actionItemAndGroups, "ActionSuffixItems");
                                var actionItemsFast = ReadActionItemsGroup(actionItemAndGroups, "ActionItemsFast");
                                var actionItemsSlow = ReadActionItemsGroup(actionItemAndGroups, "ActionItemsSlow");
                                var adjustmentAction = new PluginMacroAdjustment(actionIdentity, actionDisplayName, actionDescription, actionGroupName, actionOperatingSystem, actionParameters?.SplitCsv(','), actionItems, actionSuffixItems, actionItemsFast, actionItemsSlow);
                                adjustments.Add(adjustmentAction);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads every Action inside the ActionLinks section into LinkActions. It relies on the
        /// Clear at the start of ReadXml, because it does not clear LinkActions itself.
        /// </summary>
        private void LoadLinks(String xml)
        {
            String identity;
            String actionName;
            String description;
            String descriptionFormat;
            String parameter;
            String groupName;
            String pluginName;
            PluginLinkAction pluginLinkAction;

            using (var stringReader = new StringReader(xml))
            {
                using (var xmlTextReader = new XmlTextReader(stringReader))
                {
                    xmlTextReader.XmlResolver = null;
                    if (!xmlTextReader.ReadToFollowing("ActionLinks"))
                    {
                        Tracer.Warning("ProfileFile: <ActionLinks> tag missing");
                        // Without the section, no links are loaded and LinkActions stays empty.
                        return;
                    }

                    // XNode.ReadFrom reads only the ActionLinks element. The reader it creates
                    // therefore sees just that subtree and stops at its end tag.
                    var xmlReader = System.Xml.Linq.XNode.ReadFrom(xmlTextReader).CreateReader();
                    while (xmlReader.Read())
                    {
                        if (XmlNodeType.Element != xmlReader.NodeType)
                        {
                            continue;
                        }

                        // Action elements at any depth inside the section are taken, with the name
                        // compared regardless of case.
                        if (!xmlReader.Name.EqualsNoCase("Action"))
                        {
                            continue;
                        }

                        identity = xmlReader.GetAttribute("Identity");
                        // With no Identity and no DisplayName, the display name is null as well.
                        actionName = xmlReader.GetAttribute("DisplayName") ?? (identity != null ? identity.MakeDisplayName() : null);
                        description = xmlReader.GetAttribute("Description");
                        descriptionFormat = xmlReader.GetAttribute("DescriptionFormat");
                        parameter = xmlReader.GetAttribute("Parameter");
                        groupName = xmlReader.GetAttribute("Group");
                        pluginName = xmlReader.GetAttribute("Plugin");

                        pluginLinkAction = new PluginLinkAction(identity, actionName, description, descriptionFormat, parameter, groupName, pluginName);
                        // Links that PluginLinkAction reports as invalid are logged and left out.
                        // All others are added in document order.
                        if (!pluginLinkAction.IsValid())
                        {
                            Tracer.Warning("PluginConfiguration.LoadLinks()): action (" + identity + ") is not valid");
                            continue;
                        }

                        this.LinkActions.Add(pluginLinkAction);
                    }
                }
            }
        }

        /// <summary>
        /// Example: the name "Foo" gives "Foo-30Configuration.xml" for a device type where
        /// IsZalbevan30 is true, and "FooConfiguration.xml" otherwise.
        /// </summary>
        public String GetConfigurationFileName() => (this.Name ?? this.Plugin?.Name) + (this.DeviceType.IsZalbevan30() ? "-30" : "") + ConfigurationFileNamePostfix;

        private void SetConfigurationFilePath()
        {
            // The file sits in a "Config" subfolder of the data directory, for example
            // "<data>/Config/FooConfiguration.xml".
            var path = Path.Combine(Helpers.GetZalbevanDataDirectory(), "Config");
            // The path is computed once, in the constructor, before anything is loaded, so the
            // name is the plugin's. Loading a different name later does not change it.
            this.configurationFilePath = Path.Combine(path, this.GetConfigurationFileName());
        }
    }
}
