/*
 * Holds the layout of one plugin mode as four lists (touch pages, encoder pages, wheel pages and
 * workspaces), each created with this layout as its owner. Read clears the lists, looks after the
 * 'Profile' element for a 'Mode' whose name matches PluginModeName, and parses that Mode subtree
 * once per list. It then calls AddMissingItems so that every workspace references at least one
 * page of each kind. Parse errors are traced and swallowed, so a failed read still leaves a usable
 * default layout. Save writes the lists back inside a 'Mode' element in the same order they are
 * read.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    [DebuggerDisplay("Plugin '{PluginName}' Mode '{PluginModeName}'")]
    public partial class PluginLayout2
    {
        /// <summary>
        /// May be null; SaveLocal guards it with the null-conditional call.
        /// </summary>
        private readonly PluginConfiguration2 pluginConfiguration;
        private readonly PluginLayout2ItemList<PluginLayout2TouchPage> touchPages;
        private readonly PluginLayout2ItemList<PluginLayout2EncoderPage> encoderPages;
        private readonly PluginLayout2WheelPageList wheelPages;
        private readonly PluginLayout2ItemList<PluginLayout2Workspace> workspaces;

        public PluginConfiguration2 PluginConfiguration => this.pluginConfiguration;

        public String PluginName { get; set; }

        public String PluginModeName { get; set; }

        public PluginLayout2ItemList<PluginLayout2TouchPage> TouchPages => this.touchPages;

        public PluginLayout2ItemList<PluginLayout2EncoderPage> EncoderPages => this.encoderPages;

        public PluginLayout2WheelPageList WheelPages => this.wheelPages;

        public PluginLayout2ItemList<PluginLayout2Workspace> Workspaces => this.workspaces;

        public PluginLayout2(PluginConfiguration2 pluginConfiguration, String pluginName, String pluginModeName)
        {
            // Each list receives its XML tag name and this layout as owner; the wheel page list
            // supplies its own tag.
            this.touchPages = new PluginLayout2ItemList<PluginLayout2TouchPage>("TouchPages", this);
            this.encoderPages = new PluginLayout2ItemList<PluginLayout2EncoderPage>("EncoderPages", this);
            this.wheelPages = new PluginLayout2WheelPageList(this);
            this.workspaces = new PluginLayout2ItemList<PluginLayout2Workspace>("Workspaces", this);

            this.pluginConfiguration = pluginConfiguration;
            this.PluginName = pluginName;
            this.PluginModeName = pluginModeName;
        }

        public void Clear()
        {
            this.TouchPages.Clear();
            this.WheelPages.Clear();
            this.Workspaces.Clear();
            this.EncoderPages.Clear();
        }

        /// <summary>
        /// Ensures each workspace has touch, encoder and wheel pages. For an empty layout this
        /// creates one workspace, one touch page, one encoder page and one default wheel page, and
        /// records each page's name in the workspace.
        /// </summary>
        public void AddMissingItems()
        {
            PluginLayout2TouchPage touchPage;
            // Created first, so the loop below always has at least one workspace to fill.
            if (this.Workspaces.Count == 0)
            {
                this.Workspaces.CreateItem();
            }

            foreach (var workspace in this.Workspaces)
            {
                if (workspace.TouchPages.Count == 0)
                {
                    touchPage = this.TouchPages.CreateItem();
                    workspace.TouchPages.Add(touchPage.Name);
                }

                // Runs over every touch page in the layout, not just this workspace's, and does so
                // again on each workspace iteration.
                foreach (var tp in this.TouchPages)
                {
                    tp.AddMissingItems();
                }

                if (workspace.EncoderPages.Count == 0)
                {
                    var encoderPage = this.EncoderPages.CreateItem();
                    workspace.EncoderPages.Add(encoderPage.Name);
                }

                foreach (var ep in this.EncoderPages)
                {
                    ep.AddMissingItems();
                }

                if (workspace.WheelPages.Count == 0)
                {
                    // The new wheel page is created from this type name with empty parameters.
                    this.AddDefaultWheelPage("Zalbevan.DefaultWheelPage", workspace);
                }
            }
        }

        public void SaveLocal() => this.pluginConfiguration?.SaveLocal();

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("Mode");
            writer.WriteAttributeString("name", this.PluginModeName);
            this.TouchPages.Save(writer);
            this.EncoderPages.Save(writer);
            this.WheelPages.Save(writer);
            this.Workspaces.Save(writer);
            writer.WriteEndElement();
        }

        public String FindWorkspaceForTouchPage(String pageName)
        {
            // Matches page names without regard to case; the first workspace listing the page
            // wins, and null is returned when none does.
            var workspace = this.Workspaces.FirstOrDefault(workspace => workspace.TouchPages.ContainsNoCase(pageName));
            return workspace?.Name;
        }

        public String FindWorkspaceForEncoderPage(String pageName)
        {
            var workspace = this.Workspaces.FirstOrDefault(workspace => workspace.EncoderPages.ContainsNoCase(pageName));
            return workspace?.Name;
        }

        /// <summary>
        /// Always returns true. After an exception the lists keep whatever was read before the
        /// failure and are then completed with defaults.
        /// </summary>
        public Boolean Read(String xml)
        {
            try
            {
                this.Clear();

                // A mode that is missing from the XML is only traced by ReadFromXml, so the layout
                // falls back to the defaults added below.
                this.ReadFromXml(xml);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Plugin [{this.PluginName}] Mode [{this.PluginModeName}]");
            }

            this.AddMissingItems();
            return true;
        }

        private Boolean ReadFromXml(String xml)
        {
            var found = false;
            XNode modeXmlNode = null;

            using (var stringReader = new StringReader(xml))
            using (var xmlTextReader = new XmlTextReader(stringReader))
            {
                // Thrown here and caught in Read, which still adds default items.
                if (!xmlTextReader.ReadToFollowing("Profile"))
                {
                    throw new Exception("<Profile> tag not found.");
                }

                // Walks every node after 'Profile' and stops at the first 'Mode' element, matched
                // case-insensitively, whose 'name' equals PluginModeName ignoring case.
                do
                {
                    if (XmlNodeType.Element != xmlTextReader.NodeType)
                    {
                        continue;
                    }

                    if (!xmlTextReader.Name.EqualsNoCase("Mode"))
                    {
                        continue;
                    }

                    if (!xmlTextReader.GetAttribute("name").EqualsNoCase(this.PluginModeName))
                    {
                        continue;
                    }

                    // The matching Mode element is loaded into memory, so the four readers below
                    // can each start from its beginning.
                    modeXmlNode = XNode.ReadFrom(xmlTextReader);
                    xmlTextReader.ReadOuterXml();
                    found = true;
                }
                while (!found && xmlTextReader.Read());
            }

            // Each list gets a fresh reader from the same node, because every Read method moves
            // its reader forward with ReadToFollowing, which cannot go back.
            if (found && modeXmlNode != null)
            {
                this.ReadTouchPages(modeXmlNode.CreateReader());
                this.ReadEncoderPages(modeXmlNode.CreateReader());
                this.ReadWheelPages(modeXmlNode.CreateReader());
                this.ReadWorkspaces(modeXmlNode.CreateReader());
                return true;
            }

            Tracer.Warning($"Plugin [{this.PluginName}] Mode [{this.PluginModeName}] not found.");
            return false;
        }

        /// <summary>
        /// Returns false, leaving the touch pages empty, when the Mode has no 'TouchPage' element
        /// at all.
        /// </summary>
        private Boolean ReadTouchPages(XmlReader xmlReader)
        {
            if (!xmlReader.ReadToFollowing("TouchPage"))
            {
                Tracer.Warning("'TouchPage' element not found");
                return false;
            }

            do
            {
                var name = xmlReader.GetAttribute("name");
                var displayName = xmlReader.GetAttribute("display-name");
                // A nameless page is skipped by moving one node forward; continue in a do-while
                // jumps straight to the loop condition.
                if (String.IsNullOrEmpty(name))
                {
                    Tracer.Warning("'TouchAction' element missing 'name' attribute");
                    xmlReader.Read();
                    continue;
                }

                var touchPage = this.TouchPages.CreateItem(name, displayName);
                // ReadOuterXml consumes the whole element and leaves the reader on the node after
                // it, which may already be the next 'TouchPage'.
                var touchPageXml = xmlReader.ReadOuterXml();
                // The page's commands are parsed from this page's XML only.
                touchPage.Commands.Read(touchPageXml);
            }
            while (xmlReader.IsStartElement("TouchPage") || xmlReader.ReadToFollowing("TouchPage"));

            return true;
        }

        private Boolean ReadEncoderPages(XmlReader xmlReader)
        {
            if (!xmlReader.ReadToFollowing("EncoderPage"))
            {
                Tracer.Warning("'EncoderPage' element not found.");
                return false;
            }

            do
            {
                var name = xmlReader.GetAttribute("name");
                var displayName = xmlReader.GetAttribute("display-name");

                if (String.IsNullOrEmpty(name))
                {
                    Tracer.Warning("'EncoderPage' element missing 'name' attribute");
                    xmlReader.Read();
                    continue;
                }

                var encoderPageXml = xmlReader.ReadOuterXml();
                // The page is created first and then fills itself from its own element text.
                this.encoderPages.CreateItem(name, displayName).LoadContent(encoderPageXml);
            }
            while (xmlReader.IsStartElement("EncoderPage") || xmlReader.ReadToFollowing("EncoderPage"));

            return true;
        }

        private Boolean ReadWheelPages(XmlReader xmlReader)
        {
            PluginLayout2WheelPage wheelPage;
            Dictionary<String, String> parameters;

            // A 'ReferencedWheelPages' element must exist; after it, 'WheelPage' elements are
            // searched from that point onward.
            if (!xmlReader.ReadToFollowing("ReferencedWheelPages"))
            {
                Tracer.Warning("'ReferencedWheelPages' element not found.");
                return false;
            }

            // A plain while loop is used because the reader sits on 'ReferencedWheelPages', not on
            // a wheel page, before the first pass.
            while (xmlReader.IsStartElement("WheelPage") || xmlReader.ReadToFollowing("WheelPage"))
            {
                var name = xmlReader.GetAttribute("name");
                var displayName = xmlReader.GetAttribute("display-name");
                var type = xmlReader.GetAttribute("type");

                // Name and type are required, but the display name may be absent.
                if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(type))
                {
                    Tracer.Warning("'WheelPage' element missing 'name' or 'type' attribute");
                    xmlReader.Read();
                    continue;
                }

                var parametersXml = xmlReader.ReadOuterXml();

                // Parameters are null when the page has no 'Parameters' element.
                parameters = this.ReadWheelPageParameters(parametersXml);
                wheelPage = new PluginLayout2WheelPage(name, displayName, type, parameters);
                this.WheelPages.Add(wheelPage);
            }

            return true;
        }

        /// <summary>
        /// Reads each 'Workspace' element with the attributes PluginLayout2Workspace writes: the page
        /// lists are names joined with ';', a missing autoTriggerEnabled means customizable and a
        /// missing isPermanent means not permanent.
        /// </summary>
        private Boolean ReadWorkspaces(XmlReader xmlReader)
        {
            // Without any 'Workspace', AddMissingItems later supplies a default workspace.
            if (!xmlReader.ReadToFollowing("Workspace"))
            {
                Tracer.Warning("'Workspace' element not found.");
                return false;
            }

            // Only attributes are read, so the reader stays on the 'Workspace' start tag and
            // ReadToFollowing in the condition moves on to the next one, including after a skipped
            // nameless workspace.
            do
            {
                var name = xmlReader.GetAttribute("name");
                var displayName = xmlReader.GetAttribute("display-name");

                if (String.IsNullOrEmpty(name))
                {
                    Tracer.Warning("'Workspace' element missing 'name' attribute");
                    continue;
                }

                var workspace = this.Workspaces.CreateItem(name, displayName);
                workspace.Init(
                    xmlReader.GetAttribute("touchPages").SplitCsv(';'),
                    xmlReader.GetAttribute("encoderPages").SplitCsv(';'),
                    xmlReader.GetAttribute("wheelPages").SplitCsv(';'),
                    xmlReader.GetAttribute("activateAction"),
                    xmlReader.GetAttribute("activateParameter"),
                    xmlReader.GetAttribute("autoTriggerEnabled", true),
                    xmlReader.GetAttribute("isPermanent", false));
            }
            while (xmlReader.ReadToFollowing("Workspace"));

            return true;
        }

        /// <summary>
        /// Returns null when there is no 'Parameters' element, otherwise a map of every 'Parameter'
        /// name to its value. Keys are case-sensitive, and Dictionary.Add throws on a repeated
        /// name, which aborts the rest of Read's parsing.
        /// </summary>
        private Dictionary<String, String> ReadWheelPageParameters(String xml)
        {
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                if (!xmlReader.ReadToFollowing("Parameters"))
                {
                    Tracer.Verbose("'Parameters' element not found");
                    return null;
                }

                var returnValue = new Dictionary<String, String>();
                // Searches every later element in the page text, including 'Parameter' elements
                // nested at any depth.
                while (xmlReader.ReadToFollowing("Parameter"))
                {
                    var name = xmlReader.GetAttribute("name");
                    if (String.IsNullOrEmpty(name))
                    {
                        Tracer.Warning("'Parameter' element missing 'name' attribute");
                        continue;
                    }

                    // An absent 'value' attribute is stored as null.
                    var value = xmlReader.GetAttribute("value");
                    returnValue.Add(name, value);
                }

                return returnValue;
            }
        }

        private void AddDefaultWheelPage(String wheelPageType, PluginLayout2Workspace workspace)
        {
            var wheelPage = this.WheelPages.CreateItem(wheelPageType, new Dictionary<String, String>());
            // Workspaces refer to pages by name, so only the name of the new page is recorded.
            workspace.WheelPages.Add(wheelPage.Name);
        }
    }
}
