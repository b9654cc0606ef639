/*
 * Holds one plugin's settings for one device type and fills them from a configuration XML string
 * in a fixed order: plugin info and name, options, a name check against the owning plugin, round
 * and square pages, one layout per mode, action images and texts, macro sections, and link
 * actions. Every section is read by a fresh XmlReader over the same string, usually by jumping to
 * the section element, copying its outer XML and scanning that copy, so sections can appear in any
 * order in the file. The page, image and text holders receive this object at construction, and
 * Clear resets all collections together. Other methods edit the loaded data in place, such as
 * nulling link actions that point at a removed parameter. The per-device file path is fixed once,
 * when a plugin and device type are given.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    public class PluginConfiguration2
    {
        /// <summary>
        /// Appended after the plugin name and optional device postfix to form the per-device file
        /// name, so a plugin named Foo on a device where IsZalbevan30 is false gets
        /// FooConfiguration.xml.
        /// </summary>
        public const String ConfigurationFileNamePostfix = "Configuration.xml";       

        /// <summary>
        /// Raised only through SendModifiedEvent; nothing in this class raises it after loading or
        /// clearing.
        /// </summary>
        public event EventHandler<EventArgs> Modified;

        public Plugin Plugin => this.plugin;
        public DeviceType DeviceType => this.deviceType;

        /// <summary>
        /// Null-safe read of the loaded plugin name; it feeds the file name, the layouts built in
        /// LoadXml and the name check against the owning plugin.
        /// </summary>
        public String Name => this.PluginInfo?.Name;
        public PluginInfo PluginInfo => this.pluginInfo;

        public PluginLayout2RoundPage RoundPage => this.roundPage;
        public PluginLayout2SquarePage SquarePage => this.squarePage;

        public PluginActionImages ActionImages => this.actionImages;
        public PluginActionStrings ActionStrings => this.actionStrings;

        public PluginActionParametersT<PluginMacroCommand> MacroCommands => this.macroCommands;
        public PluginActionParametersT<PluginMacroAdjustment> MacroAdjustments => this.macroAdjustments;

        public PluginActionParametersT<PluginMacroCommand> UserMacroCommands => this.userMacroCommands;
        public PluginActionParametersT<PluginMacroAdjustment> UserMacroAdjustments => this.userMacroAdjustments;

        public PluginActionParametersT<PluginLinkAction> LinkActions => this.linkActions;

        /// <summary>
        /// One entry per plugin mode, appended in mode order by LoadXml; GetLayout searches it by
        /// mode name.
        /// </summary>
        public List<PluginLayout2> PluginLayouts => this.pluginLayouts;

        public PluginConfiguration2Options Options => this.options;

        private readonly Plugin plugin;
        private readonly DeviceType deviceType;

        /// <summary>
        /// Not reset by Clear, so a name from an earlier load is kept unless PluginInfo.Load
        /// replaces it.
        /// </summary>
        private readonly PluginInfo pluginInfo = new PluginInfo();

        private readonly PluginLayout2RoundPage roundPage;
        private readonly PluginLayout2SquarePage squarePage;

        private readonly PluginActionImages actionImages;
        private readonly PluginActionStrings actionStrings;

        /// <summary>
        /// The built-in and user macro sets are each split into two-state commands and encoder
        /// adjustments, and are filled by the LoadMacros overloads.
        /// </summary>
        private readonly PluginActionParametersT<PluginMacroCommand> macroCommands = new PluginActionParametersT<PluginMacroCommand>();
        private readonly PluginActionParametersT<PluginMacroAdjustment> macroAdjustments = new PluginActionParametersT<PluginMacroAdjustment>();
        private readonly PluginActionParametersT<PluginMacroCommand> userMacroCommands = new PluginActionParametersT<PluginMacroCommand>();
        private readonly PluginActionParametersT<PluginMacroAdjustment> userMacroAdjustments = new PluginActionParametersT<PluginMacroAdjustment>();
        private readonly PluginActionParametersT<PluginLinkAction> linkActions = new PluginActionParametersT<PluginLinkAction>();

        private readonly List<PluginLayout2> pluginLayouts = new List<PluginLayout2>();

        private readonly PluginConfiguration2Options options = new PluginConfiguration2Options();

        /// <summary>
        /// Set only by the parameterised constructor; with the parameterless one it stays null, so
        /// LoadLocal returns false because File.Exists is false for null.
        /// </summary>
        private String configurationFilePath; 

        /// <summary>
        /// Builds a configuration with no plugin or device type; VerifyPluginName then always
        /// passes, and mode names must come from the XML's Page elements.
        /// </summary>
        public PluginConfiguration2()
        {
            this.roundPage = new PluginLayout2RoundPage(this);
            this.squarePage = new PluginLayout2SquarePage(this);
            this.actionImages = new PluginActionImages(this);
            this.actionStrings = new PluginActionStrings(this);
        }

        /// <summary>
        /// The file path is computed here at construction time, from the plugin name while Name is
        /// empty, and is not recomputed when a later load sets the name.
        /// </summary>
        public PluginConfiguration2(Plugin plugin, DeviceType deviceType)
        {
            this.plugin = plugin;
            this.deviceType = deviceType;

            this.roundPage = new PluginLayout2RoundPage(this);
            this.squarePage = new PluginLayout2SquarePage(this);
            this.actionImages = new PluginActionImages(this);
            this.actionStrings = new PluginActionStrings(this);
            this.SetConfigurationFilePath();
        }

        /// <summary>
        /// Empties every collection and the options back to an unloaded state; LoadFile and LoadXml
        /// call it before reading, so a reload never merges with old data.
        /// </summary>
        public void Clear()
        {
            this.PluginLayouts.Clear();
            this.RoundPage.Clear();
            this.SquarePage.Clear();
            this.ActionImages.Clear();
            this.ActionStrings.Clear();
            this.MacroCommands.Clear();
            this.MacroAdjustments.Clear();
            this.UserMacroCommands.Clear();
            this.UserMacroAdjustments.Clear();
            this.LinkActions.Clear();

            this.Options.Clear();
        }

        // Clear all layout-related configuration
        public void ClearLayout()
        {
            // Deletes the per-device file first, then clears each layout and refills it with
            // AddMissingItems; the round and square pages are only cleared, not refilled, before
            // SaveLocal is called and its result ignored.
            this.DeleteLocal();

            foreach (var x in this.PluginLayouts)
            {
                x.Clear();
                x.AddMissingItems();
            }
            this.RoundPage.Clear();
            this.SquarePage.Clear();

            this.SaveLocal();
        }

        /// <summary>
        /// Delegates to every layout, then to the round and square pages; what counts as missing is
        /// decided inside those classes.
        /// </summary>
        public void AddMissingItems()
        {
            foreach (var x in this.PluginLayouts)
            {
                x.AddMissingItems();
            }

            this.RoundPage.AddMissingItems();
            this.SquarePage.AddMissingItems();
        }

        /// <summary>
        /// Case-insensitive match on the mode name; returns null when no layout has that name, and
        /// the first match when several do.
        /// </summary>
        public PluginLayout2 GetLayout(String pluginModeName) => this.PluginLayouts.FirstOrDefault(x => x.PluginModeName.EqualsNoCase(pluginModeName));
        
        // Remove link actions whose parameter contains the given parameter name
        public void RemoveOrphanLinks(String parameterName)
        {
            // When areas are removed (or mod0->mod1 migration is performed), we don't want to loose other user parameters, just link parameters
            var item = new RemoveLinkItem { parameterName = parameterName };

            // Touch pages, encoder pages (adjustments and commands), wheel pages and the shared
            // round and square pages are all scanned; RemoveLink nulls matching slots instead of
            // removing them, so slot positions stay the same.
            foreach (var layout in this.PluginLayouts)
            {
                foreach (var x in layout.TouchPages)
                {
                    RemoveLink(x.Commands, ref item);
                }
                foreach (var x in layout.EncoderPages)
                {
                    RemoveLink(x.Adjustments, ref item);
                    RemoveLink(x.Commands, ref item);
                }
                foreach (var x in layout.WheelPages)
                {
                    // Only wheel pages whose template name starts with the wheel template name are
                    // handled; all others are skipped.
                    if (!x.TemplateName.StartsWithNoCase(PluginLayoutHelper.WheelLayoutWheelTemplateName))
                    {
                        continue;
                    }

                    // The soundtrack parameter holds a single value and is reset to the None value
                    // when it ends with the parameter name, compared case-insensitively.
                    if (x.Parameters.TryGetValue(PluginLayoutHelper.WheelLayoutSoundtrackParameterName, out var parameterValue))
                    {
                        if (parameterValue.EndsWithNoCase(item.parameterName))
                        {
                            x.Parameters[PluginLayoutHelper.WheelLayoutSoundtrackParameterName] = PluginLayoutHelper.WheelLayoutParameterNoneValue;
                        }
                    }
                    
                    // The discreet parameter is a list: it is split on the separator and on the
                    // empty-segment list name, empty pieces are dropped, each piece containing the
                    // parameter name becomes the None value, and the pieces are joined back with
                    // the separator. For example, pieces A, B-with-name and C become A, None, C,
                    // and any empty-segment name disappears from the result.
                    if (x.Parameters.TryGetValue(PluginLayoutHelper.WheelLayoutDiscreetParameterName, out var parameterValue1) && parameterValue1.ContainsNoCase(item.parameterName))
                    {
                        var items = new List<String>();
                        foreach (var command in parameterValue1.Split(new[] { PluginLayoutHelper.WheelLayoutParametersSeparator, PluginLayoutHelper.EmptyWheelLayoutSegmentListName }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            items.Add(command.ContainsNoCase(item.parameterName) ? PluginLayoutHelper.WheelLayoutParameterNoneValue : command);
                        }
                        x.Parameters[PluginLayoutHelper.WheelLayoutDiscreetParameterName] = String.Join(PluginLayoutHelper.WheelLayoutParametersSeparatorString, items);
                    }
                }

                // The round and square pages belong to the configuration, not the layout, so they
                // are scanned again for every layout; after the first pass the matches are already
                // null and later passes change nothing. With no layouts they are not scanned at
                // all.
                RemoveLink(layout.PluginConfiguration.RoundPage.Commands, ref item);
                RemoveLink(layout.PluginConfiguration.RoundPage.CommandsFn, ref item);
                RemoveLink(layout.PluginConfiguration.SquarePage.Commands, ref item);
                RemoveLink(layout.PluginConfiguration.SquarePage.CommandsFn, ref item);
            }
        }

        /// <summary>
        /// Carries the parameter name into RemoveLink; it is passed by ref but only read there.
        /// </summary>
        private struct RemoveLinkItem
        {
            public String parameterName;
        }

        /// <summary>
        /// Nulls a slot only when its action parameter contains the name case-insensitively and its
        /// action name is in LinksEffectedByVideoAreaRemoval, so other actions that use the same
        /// parameter are kept; null slots fail the null-conditional checks and are skipped.
        /// </summary>
        private static void RemoveLink(PluginLayout2PageItems commands, ref RemoveLinkItem item)
        {
            for (var j = 0; j < commands.Count; j++)
            {
                if (commands[j]?.ActionParameter?.ContainsNoCase(item.parameterName) == true)
                {
                    if (PluginLayoutHelper.LinksEffectedByVideoAreaRemoval.Contains(commands[j]?.ActionName))
                    {
                        commands[j] = null;
                    }
                }
            }
        }
        
        /// <summary>
        /// Reads the general macro section into the built-in sets; unlike the section-specific
        /// loaders it does not clear them first, and LoadXml calls it after those, so its entries
        /// are appended.
        /// </summary>
        private void LoadMacros(String xml) => this.LoadMacros(xml, this.MacroCommands, this.MacroAdjustments, PluginLayoutHelper.MacroXmlSection);

        /// <summary>
        /// Same as above for the user macro section and the user sets.
        /// </summary>
        private void LoadUserMacros(String xml) => this.LoadMacros(xml, this.UserMacroCommands, this.UserMacroAdjustments, PluginLayoutHelper.UserMacroXmlSection);

        /// <summary>
        /// Copies the section's outer XML, then reads every action element in it; each action goes
        /// to the command set or the adjustment set depending on its own two-state attribute, so
        /// one section can feed both sets. Nothing changes when the section is missing.
        /// </summary>
        private void LoadMacros(String xml, PluginActionParametersT<PluginMacroCommand> macroCommands, PluginActionParametersT<PluginMacroAdjustment> macroAdjustments, String macroXmlSection)
        {
            String xmlMacros = "";

            using (var strReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(strReader))
            {
                // ReadToFollowing searches forward from the start of the document, so the first
                // element with this name wins, however deeply it is nested.
                if (!xmlReader.ReadToFollowing(macroXmlSection))
                {
                    return;
                }
                xmlMacros = xmlReader.ReadOuterXml();
            }

            using (var strReader = new StringReader(xmlMacros))
            using (var xmlReader = XmlReader.Create(strReader))
            {
                while (xmlReader.IsStartElement(PluginLayoutHelper.MacroActionXmlTag) || xmlReader.ReadToFollowing(PluginLayoutHelper.MacroActionXmlTag))
                {
                    var name = xmlReader.GetAttribute(PluginLayoutHelper.CommonXmlAttributesName);
                    if (String.IsNullOrEmpty(name))
                    {
                        Tracer.Warning("Action name is not set, ignoring it");
                        xmlReader.Read();
                        continue;
                    }
                    // Read through a Boolean overload that takes false as its fallback value.
                    var isTwoState = xmlReader.GetAttribute(PluginLayoutHelper.MacroXmlAttributesTwoState, false);
                    // When the display-name attribute is absent, the display name falls back to
                    // MakeDisplayName of the action name.
                    var displayName = xmlReader.GetAttribute(PluginLayoutHelper.MacroXmlAttributesDisplayName) ?? name?.MakeDisplayName();
                    var annotation = xmlReader.GetAttribute(PluginLayoutHelper.MacroXmlAttributesAnnotation);
                    var displayNameOrder = xmlReader.GetAttribute(PluginLayoutHelper.MacroXmlAttributesDisplayNameOrder);
                    var osSupport = xmlReader.GetAttribute(PluginLayoutHelper.MacroXmlAttributesOperatingSystemSupport);
                    // A missing or empty value maps to Both, a case-insensitive match on the
                    // Windows or Mac constant maps to that system, and anything else also maps to
                    // Both; the raw text is also split on commas and passed alongside.
                    var osVal = string.IsNullOrEmpty(osSupport) ? ZalbevanOperatingSystem.Both : osSupport.EqualsNoCase(PluginLayoutHelper.MacroXmlAttributesOperatingSystemSupportWindows) ? ZalbevanOperatingSystem.Windows : osSupport.EqualsNoCase(PluginLayoutHelper.MacroXmlAttributesOperatingSystemSupportMac) ? ZalbevanOperatingSystem.Mac : ZalbevanOperatingSystem.Both;

                    // ReadOuterXml copies the whole action and moves the reader past it, so the
                    // loop resumes after this action (taking it as it stands when the next action
                    // follows at once) and its nested elements are not read twice.
                    var xmlCommand = xmlReader.ReadOuterXml();
                    if (isTwoState)
                    {
                        // Uses the commands group when present; otherwise every command object
                        // anywhere in the action is taken, so an action without that group still
                        // loads.
                        var macro = ReadActionItemsGroup(xmlCommand, PluginLayoutHelper.MacroCommandsGroup) ??
                                    ReadActionItems(xmlCommand);
                        // read two-state macro
                        var macroCommand = new PluginMacroCommand(name, displayName, annotation, displayNameOrder, osVal, osSupport?.SplitCsv(','), macro);
                        macroCommands.Add(macroCommand);
                    }
                    else
                    {
                        // Each group result is null when its element is missing; the four are
                        // passed to the adjustment in the order one-shot, dec, inc, then the SX
                        // inc group.
                        var macroX = ReadActionItemsGroup(xmlCommand, PluginLayoutHelper.MacroCommndsOneShot);
                        var macroY = ReadActionItemsGroup(xmlCommand, PluginLayoutHelper.SXMacroIncCommandsGroup);
                        var macroZ = ReadActionItemsGroup(xmlCommand, PluginLayoutHelper.MacroAdjustmentsIncCommandsGroup);
                        var macroW = ReadActionItemsGroup(xmlCommand, PluginLayoutHelper.MacroAdjustmentsDecCommandsGroup);
    
                        // read encoder macro
                        var macroAdjustment = new PluginMacroAdjustment(name, displayName, annotation, displayNameOrder, osVal, osSupport?.SplitCsv(','), macroX, macroW, macroZ, macroY);
                        macroAdjustments.Add(macroAdjustment);
                    }
                }
            }
        }

        public void SendModifiedEvent()
        {
            // The delegate is copied to a local before the null check, so a handler removed
            // between the check and the call cannot lead to a null call; the copy goes to
            // Helpers.BeginInvoke with this object as sender.
            var handler = this.Modified;
            if (handler == null)
            {
                return;
            }
            Helpers.BeginInvoke(handler, this, new EventArgs());
        }

        public Boolean SaveLocal()
        {
            return true;
        }

        /// <summary>
        /// Reads from the path fixed at construction; returns false when the file is missing or
        /// loading fails.
        /// </summary>
        public Boolean LoadLocal()
        {
            return this.LoadFile(this.configurationFilePath);
        }

        public void DeleteLocal()
        {
            IoHelpers.DeleteFile(this.configurationFilePath);
        }

        public Boolean LoadFile(String xmlFileName)
        {
            // A missing file returns false before Clear, so the current settings are kept in that
            // case.
            if (!File.Exists(xmlFileName))
            {
                return false;
            }

            // Clearing happens before the read, so any read or parse exception is logged and
            // leaves an empty configuration while false is returned.
            this.Clear();
            try
            {
                var xml = File.ReadAllText(xmlFileName);
                return this.LoadXml(xml);
            }
            catch (Exception e)
            {
                Tracer.Warning(e, "Failed to load plugin configuration from " + xmlFileName);
                return false;
            }
        }

        /// <summary>
        /// The order matters: the name must be known before VerifyPluginName and before the layouts
        /// are built with it. Returns false only when the name check fails; exceptions, such as the
        /// one ReadModeNames throws, reach the caller, and LoadFile catches them.
        /// </summary>
        public Boolean LoadXml(String xml)
        {
            this.Clear();

            this.PluginInfo.Load(xml);

            // Load name of the package (to match configuration to the plugin)
            if (String.IsNullOrEmpty(this.PluginInfo.Name))
            {
                // Fallback when PluginInfo.Load left the name empty: take the name attribute of
                // the first PluginInfo element. If neither source has a name it stays empty, and a
                // later check against a plugin fails.
                using (var strReader = new StringReader(xml))
                using (var xmlReader = XmlReader.Create(strReader))
                {
                    if (!xmlReader.ReadToFollowing(PluginLayoutHelper.PluginInfoTag))
                    {
                        Tracer.Warning("PluginInfo element is not found");
                    }
                    else
                    {
                        var name = xmlReader.GetAttribute(PluginLayoutHelper.CommonXmlAttributesName);
                        if (String.IsNullOrEmpty(name))
                        {
                            Tracer.Warning("Plugin name attribute is not found, ignoring loading of config");
                        }
                        else
                        {
                            Tracer.Trace("Plugin configuration name is " + name + ", skipping it while loading");
                            this.PluginInfo.Name = name;
                        }
                    }
                }
            }
            else
            {
                Tracer.Trace("Plugin info is set, not loading it");
            }

            this.Options.Load(xml, PluginLayoutHelper.OptionsXmlSection);

            // Stops on a name mismatch; pages, layouts, images, texts, macros and links then stay
            // cleared, though plugin info and options are already loaded.
            if (!this.VerifyPluginName(xml)) return false;
            
            this.RoundPage.Load(xml);
            this.SquarePage.Load(xml);
            
            // Mode names come from the plugin when there is one, so the layouts follow its modes
            // even if the XML lists others; otherwise they are read from the XML's Page elements.
            var pluginModesNames = this.Plugin?.GetPluginModeNames() ?? this.ReadModeNames(xml);

            foreach (var pluginModeName in pluginModesNames)
            {
                // Each layout is added to the list before it reads its own part of the XML, so
                // GetLayout can already find it during that read.
                var layout = new PluginLayout2(this, this.Name, pluginModeName);
                this.PluginLayouts.Add(layout);

                layout.Read(xml);
            }

            this.ActionImages.Load(xml);
            
            this.ActionStrings.Load(xml);
            // The section-specific loaders clear their target set first, then LoadMacros and
            // LoadUserMacros append from the general sections, so this order decides the final
            // contents.
            this.LoadMacroCommands(xml);
            this.LoadMacroAdjustments(xml);
            this.LoadUserMacroCommands(xml);
            this.LoadUserMacroAdjustments(xml);
            
            this.LoadMacros(xml);
            this.LoadUserMacros(xml);
            // Link actions are not cleared here; the Clear at the top of LoadXml has already
            // emptied them.
            this.LoadLinks(xml);

            return true;
        }

        /// <summary>
        /// Throws when there is no Pages element. After finding it, the scan runs to the end of the
        /// document, not only inside Pages, and collects the type attribute of every element named
        /// Page, matched case-insensitively; a Page without a type adds null. For example, Pages
        /// holding Page type A and Page type B yields A, B.
        /// </summary>
        private String[] ReadModeNames(String xml)
        {
            string modeTag;
            List<String> names = new List<String>();
            using (StringReader stringReader = new StringReader(xml))
            using (var xmlTextReader = new XmlTextReader(stringReader))
            {
                // A null resolver stops the reader from fetching external entities or DTDs
                // referenced by the XML.
                xmlTextReader.XmlResolver = null;

                if (!xmlTextReader.ReadToFollowing("Pages"))
                    throw new Exception("Xml not having a page section ");
                // A do/while loop is used so the node the reader stands on after ReadToFollowing
                // is tested before the reader advances.
                do
                {
                    if (xmlTextReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlTextReader.Name.EqualsNoCase("Page"))
                        {
                            modeTag = xmlTextReader.GetAttribute("type");
                            names.Add(modeTag);
                        }
                    }
                }
                while (xmlTextReader.Read());
            }
            return names.ToArray();
        }

        /// <summary>
        /// Always passes when there is no plugin. Otherwise it needs a Configuration element
        /// somewhere in the XML and a case-insensitive match between the loaded name and the plugin
        /// name; a null name makes the comparison null, which GetValueOrDefault turns into a
        /// failure.
        /// </summary>
        private Boolean VerifyPluginName(String xml)
        {
            if (this.Plugin == null) return true;

            using (var strReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(strReader))
            {
                if (!xmlReader.ReadToFollowing("Configuration"))
                {
                    Tracer.Error("Failed to parse XML file (no root element)");
                    return false;
                }

                var loadedPluginName = this.Name?.EqualsNoCase(this.Plugin.Name);
                if (!loadedPluginName.GetValueOrDefault())
                {
                    Tracer.Error($"Failed to load plugin configuration file as file name '{this.Name}' doesnt match plugin name '{this.Plugin.Name}'");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// These four each clear one set and fill it only from that set's own section, with the
        /// two-state flag chosen to match the set.
        /// </summary>
        private void LoadMacroCommands(String xml)
        {
            this.LoadMacros(xml, true, this.MacroCommands, null, PluginLayoutHelper.MacroCommandsXmlSection);
        }

        private void LoadMacroAdjustments(String xml)
        {
            this.LoadMacros(xml, false, null, this.MacroAdjustments, PluginLayoutHelper.MacroAdjustmentsXmlSection);
        }
        
        private void LoadUserMacroCommands(String xml)
        {
            this.LoadMacros(xml, true, this.UserMacroCommands, null, PluginLayoutHelper.UserMacroCommandsXmlSection);
        }

        private void LoadUserMacroAdjustments(String xml)
        {
            this.LoadMacros(xml, false, null, this.UserMacroAdjustments, PluginLayoutHelper.UserMacroAdjustmentsXmlSection);
        }

        /// <summary>
        /// Clears the target set first, even when the section turns out to be missing, so a missing
        /// section leaves the set empty. Only one set is used: the command set when twoStates is
        /// true and the adjustment set otherwise, so the other may be null.
        /// </summary>
        private void LoadMacros(String xml, Boolean twoStates, PluginActionParametersT<PluginMacroCommand> combinedCommands, PluginActionParametersT<PluginMacroAdjustment> adjustments, String xmlMacroSection)
        {
            if (twoStates)
            {
                combinedCommands.Clear();
            }
            else
            {
                adjustments.Clear();
            }
            
            var xmlSection = "";

            using (var strReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(strReader))
            {
                if (!xmlReader.ReadToFollowing(xmlMacroSection))
                {
                    Tracer.Trace("Xml action doesnt container " + xmlMacroSection + " section, ignoring it");
                    return;
                }
                xmlSection = xmlReader.ReadOuterXml();
            }

            using (var strReader = new StringReader(xmlSection))
            using (var xmlReader = XmlReader.Create(strReader))
            {
                while (xmlReader.IsStartElement(PluginLayoutHelper.MacroActionXmlTag) || xmlReader.ReadToFollowing(PluginLayoutHelper.MacroActionXmlTag))
                {
                    var name = xmlReader.GetAttribute(PluginLayoutHelper.CommonXmlAttributesName);
                    if (String.IsNullOrEmpty(name))
                    {
                        Tracer.Warning("Action name is not set, ignoring it");
                        xmlReader.Read();
                        continue;
                    }
                    var isTwoStatesMacro = xmlReader.GetAttribute(PluginLayoutHelper.MacroXmlAttributesTwoState, false);
                    // Actions whose two-state attribute differs from the requested kind are logged
                    // and skipped rather than placed in the wrong set.
                    if (isTwoStatesMacro != twoStates) // Ensure we deserialize what we are looking for
                    {
                        Tracer.Warning("Two-states value in " + name + " is not " + twoStates + " ignoring it");
                        xmlReader.Read();
                        continue;
                    }

                    var displayName = xmlReader.GetAttribute(PluginLayoutHelper.MacroXmlAttributesDisplayName) ?? name?.MakeDisplayName();
                    var annotation = xmlReader.GetAttribute(PluginLayoutHelper.MacroXmlAttributesAnnotation);
                    var displayNameOrder = xmlReader.GetAttribute(PluginLayoutHelper.MacroXmlAttributesDisplayNameOrder);
                    var osSupport = xmlReader.GetAttribute(PluginLayoutHelper.MacroXmlAttributesOperatingSystemSupport);
                    var osVal = string.IsNullOrEmpty(osSupport) ? ZalbevanOperatingSystem.Both : osSupport.EqualsNoCase(PluginLayoutHelper.MacroXmlAttributesOperatingSystemSupportWindows) ? ZalbevanOperatingSystem.Windows : osSupport.EqualsNoCase(PluginLayoutHelper.MacroXmlAttributesOperatingSystemSupportMac) ? ZalbevanOperatingSystem.Mac : ZalbevanOperatingSystem.Both;

                    var xmlCommand = xmlReader.ReadOuterXml();
                    if (twoStates)
                    {
                        var macro = ReadActionItemsGroup(xmlCommand, PluginLayoutHelper.MacroCommandsGroup) ??
                                    ReadActionItems(xmlCommand);
                        // read two-state macro
                        var macroCommand = new PluginMacroCommand(name, displayName, annotation, displayNameOrder, osVal, osSupport?.SplitCsv(','), macro);
                        combinedCommands.Add(macroCommand);
                    }
                    else
                    {
                        // encoder macro
                        var macroPrefix = ReadActionItemsGroup(xmlCommand, PluginLayoutHelper.MacroAdjustmentsPrefix); 
                        // Each of the prefix, inc, dec and suffix results is null when its group
                        // element is missing; the constructor receives them as prefix, dec, inc,
                        // suffix.
                        var macroIncCommands = ReadActionItemsGroup(xmlCommand, PluginLayoutHelper.MacroAdjustmentsIncCommandsGroup);
                        var macroDecCommands = ReadActionItemsGroup(xmlCommand, PluginLayoutHelper.MacroAdjustmentsDecCommandsGroup);
                        var macroSuffix = ReadActionItemsGroup(xmlCommand, PluginLayoutHelper.MacroAdjustmentsSuffix);

                        // read encoder macro
                        var macroAdjustment = new PluginMacroAdjustment(name, displayName, annotation, displayNameOrder, osVal, osSupport?.SplitCsv(','), macroPrefix, macroDecCommands, macroIncCommands, macroSuffix);
                        adjustments.Add(macroAdjustment);
                    }
                }
            }
        }
        
        private void LoadLinks(String xml)
        {
            using (var strReader = new StringReader(xml))
            using (var xmlTextReader = new XmlTextReader(strReader))
            {
                xmlTextReader.XmlResolver = null;

                // Without a links section, a warning is logged and nothing is added.
                if (!xmlTextReader.ReadToFollowing(PluginLayoutHelper.LinkActionsXmlSection))
                {
                    Tracer.Warning("Links section is not found");
                    return;
                }

                // XNode.ReadFrom loads the section as a node and advances past it; the new reader
                // walks only that subtree, so link elements outside the section are ignored.
                var reader = XNode.ReadFrom(xmlTextReader).CreateReader();

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.EqualsNoCase(PluginLayoutHelper.LinkActionXmlTag))
                        {
                            var actionName = reader.GetAttribute(PluginLayoutHelper.LinkActionXmlAttributes);
                            // When the display-name attribute is absent, the display name falls
                            // back to MakeDisplayName of the action name, or null when that is
                            // missing too.
                            var friendlyName = reader.GetAttribute(PluginLayoutHelper.LinkActionXmlAttributesDisplayName) ?? ((actionName != null) ? actionName.MakeDisplayName() : null);
                            var plugin = reader.GetAttribute(PluginLayoutHelper.LinkActionXmlAttributesPlugin);
                            var adjustment = reader.GetAttribute(PluginLayoutHelper.LinkActionXmlAttributesAdjustment);
                            var button = reader.GetAttribute(PluginLayoutHelper.LinkActionXmlAttributesButton);
                            var guid = reader.GetAttribute(PluginLayoutHelper.LinkActionXmlAttributesGuid);
                            var parameter = reader.GetAttribute(PluginLayoutHelper.LinkActionXmlAttributesParameter);

                            var linkAction = new PluginLinkAction(actionName, friendlyName, plugin, adjustment, button,
                                guid, parameter);

                            // Link actions that fail IsValid are logged and dropped; the rest are
                            // added in document order.
                            if (!linkAction.IsValid())
                            {
                                Tracer.Warning("Link action " + actionName +
                                               " doesn't contain all required fields, ignoring it");
                            }
                            else
                            {
                                this.LinkActions.Add(linkAction);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: with Name Foo on a device where IsZalbevan30 is true, the result is Foo, then
        /// ZalbevanFileNamePostfix, then Configuration.xml; otherwise it is FooConfiguration.xml. An
        /// empty Name falls back to the plugin name, and adds nothing when there is no plugin.
        /// </summary>
        public String GetConfigurationFileName() => (String.IsNullOrEmpty(this.Name) ? this.Plugin?.Name : this.Name) + (this.DeviceType.IsZalbevan30() ? PluginLayoutHelper.ZalbevanFileNamePostfix : "") + ConfigurationFileNamePostfix;

        /// <summary>
        /// Puts the file in a fixed subfolder of the data directory that Helpers returns.
        /// </summary>
        private void SetConfigurationFilePath()
        {
            var dir = Path.Combine(Helpers.GetZalbevanDataDirectory(), PluginLayoutHelper.ZalbevanDataDirectoryPostfix);
            this.configurationFilePath = Path.Combine(dir, this.GetConfigurationFileName());
        }

        /// <summary>
        /// Returns null rather than an empty array when the group element is missing, which lets
        /// callers fall back with ??; a group that is present but empty gives an empty array.
        /// </summary>
        internal static PluginActionItem[] ReadActionItemsGroup(String xml, String xmlSection)
        {
            PluginActionItem[] result;
            using (var strReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(strReader))
            {
                if (!xmlReader.ReadToFollowing(xmlSection))
                {
                    Tracer.Warning("Xml subsection " + xmlSection + " is not defined, ignoring it");
                    result = null;
                }
                else
                {
                    result = ReadActionItems(xmlReader.ReadOuterXml());
                }
            }

            return result;
        }

        /// <summary>
        /// Collects every command object element at any depth in the given XML, in document order;
        /// elements without a type are logged and skipped, and the value may be null. Returns an
        /// empty array when none are found.
        /// </summary>
        internal static PluginActionItem[] ReadActionItems(String xml)
        {
            List<PluginActionItem> items = new List<PluginActionItem>();

            using (var strReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(strReader))
            {
                while (xmlReader.ReadToFollowing(PluginLayoutHelper.CommandObjectXmlTag))
                {
                    var type = xmlReader.GetAttribute(PluginLayoutHelper.CommandObjectXmlTagType);
                    if (String.IsNullOrEmpty(type))
                    {
                        Tracer.Warning("Type of the action is not specified, ignoring it");
                        continue;
                    }

                    var value = xmlReader.GetAttribute(PluginLayoutHelper.CommandObjectXmlTagValue);
                    var item = new PluginActionItem(type, value);
                    items.Add(item);
                }
            }

            return items.ToArray();
        }
    }
}
