/*
 * Holds one plugin mode's layout: named touch, encoder and wheel pages, plus workspaces that refer
 * to those pages by name. Read clears everything, parses the matching PluginLayout element into
 * the four lists and then calls AddMissingItems. After any read, the layout therefore has at least
 * one workspace, and every workspace has at least one touch page and one wheel page. Save writes
 * the same four sections under a PluginLayout element tagged with the mode name, which is the
 * value ReadFromXml matches on.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    using Zalbevan.UI;

    [DebuggerDisplay("Plugin '{PluginName}' Mode '{PluginModeName}'")]
    public partial class PluginLayout2
    {
        private readonly PluginConfiguration2 _pluginConfiguration;
        private String _pluginName;
        private String _pluginModeName;

        /// <summary>
        /// Each list is created with the element name its items are saved under and a
        /// back-reference to this layout.
        /// </summary>
        private readonly PluginLayout2ItemList<PluginLayout2TouchPage> _touchPages;
        private readonly PluginLayout2ItemList<PluginLayout2EncoderPage> _encoderPages;
        private readonly PluginLayout2WheelPageList _wheelPages;
        private readonly PluginLayout2ItemList<PluginLayout2Workspace> _workspaces;

        public PluginConfiguration2 PluginConfiguration => this._pluginConfiguration;

        public String PluginName { get => this._pluginName; set => this._pluginName = value; }
        public String PluginModeName { get => this._pluginModeName; set => this._pluginModeName = value; }

        public PluginLayout2ItemList<PluginLayout2TouchPage> TouchPages => this._touchPages;
        public PluginLayout2ItemList<PluginLayout2EncoderPage> EncoderPages => this._encoderPages;
        

        public PluginLayout2WheelPageList WheelPages => this._wheelPages;
        
        public PluginLayout2ItemList<PluginLayout2Workspace> Workspaces => this._workspaces;
        

        // ****

        public PluginLayout2(PluginConfiguration2 pluginConfiguration, String pluginName, String pluginModeName)
        {
            this._touchPages = new PluginLayout2ItemList<PluginLayout2TouchPage>("TouchPage", this);
            this._encoderPages = new PluginLayout2ItemList<PluginLayout2EncoderPage>("EncoderPage", this);
            this._wheelPages = new PluginLayout2WheelPageList(this);
            this._workspaces = new PluginLayout2ItemList<PluginLayout2Workspace>("Workspace", this);

            this._pluginConfiguration = pluginConfiguration;
            this.PluginName = pluginName;
            this.PluginModeName = pluginModeName;
        }

        // ****
        // State
        // ****

        public void Clear()
        {
            this.TouchPages.Clear();
            this.EncoderPages.Clear();
            this.WheelPages.Clear();
            this.Workspaces.Clear();
        }

        public void AddMissingItems()
        {
            // Makes sure one workspace exists before the loop, so the loop always has something to
            // fill.
            if (this.Workspaces.Count == 0)
            {
                this.Workspaces.CreateItem();
            }

            foreach (var workspace in this.Workspaces)
            {
                // Each workspace without touch pages gets its own new page, and that page's name
                // is added to the workspace.
                if (workspace.TouchPages.Count == 0)
                {
                    var touchPage = this.TouchPages.CreateItem();
                    workspace.TouchPages.Add(touchPage.Name);
                }

                // This runs once per workspace over every touch page in the layout, not only the
                // pages this workspace lists.
                foreach (var touchPage in this.TouchPages)
                {
                    touchPage.AddMissingItems();
                }

                // An encoder page is created only when the layout has none at all. Once one
                // workspace has caused a page to be created, a later workspace with an empty
                // encoder list stays empty.
                if (workspace.EncoderPages.Count == 0 && this.EncoderPages.Count == 0)
                {
                    var encoderPage = this.EncoderPages.CreateItem();
                    workspace.EncoderPages.Add(encoderPage.Name);
                }

                foreach (var encoderPage in this.EncoderPages)
                {
                    encoderPage.AddMissingItems();
                }

                // Each workspace without wheel pages gets a new page, requested under the name
                // AlwaysOn, with no parameters.
                if (workspace.WheelPages.Count == 0)
                {
                    this.CreateAndAddWheelPage("AlwaysOn", workspace);
                }
            }
        }

        /// <summary>
        /// Does nothing when no configuration was supplied.
        /// </summary>
        public void SaveLocal() => this.PluginConfiguration?.SaveLocal();

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("PluginLayout");
            // PluginName is not written; only the mode name identifies this layout when it is read
            // back.
            writer.WriteAttributeString("pluginModeName", this.PluginModeName);

            this.TouchPages.Save(writer);
            this.EncoderPages.Save(writer);
            this.WheelPages.Save(writer);
            this.Workspaces.Save(writer);

            writer.WriteEndElement();
        }

        public String FindWorkspaceForTouchPage(String pageName)
        {
            // Returns the first workspace whose list contains the page name, ignoring case, or
            // null when no workspace lists it.
            var workspace = this._workspaces.FirstOrDefault(x => x.TouchPages.ContainsNoCase(pageName));
            return workspace?.Name;
        }

        public String FindWorkspaceForEncoderPage(String pageName)
        {
            var workspace = this._workspaces.FirstOrDefault(x => x.EncoderPages.ContainsNoCase(pageName));
            return workspace?.Name;
        }

        // ****
        // Load/Save
        // ****

        public Boolean Read(String xml)
        {
            try
            {
                // Clearing first means a read that fails partway through keeps only what was
                // parsed before the error.
                this.Clear();
                this.ReadFromXml(xml);
            }
            catch (Exception ex)
            {
                // Any parse error is logged and not rethrown.
                Tracer.Warning(ex, "Error reading ModeLayout for plugin " + this.PluginName + ": " + this.PluginModeName + ". Please recreate the default layouts.");
            }

            // Defaults are added whether or not the read succeeded, so broken or empty XML still
            // gives a usable layout; the result is always true.
            this.AddMissingItems();

            return true;
        }

        private Boolean ReadFromXml(String xml)
        {
            XNode workspacesNode = null;
            var validItems = false;

            using (var stringReader = new StringReader(xml))
            using (var xmlReader = new XmlTextReader(stringReader))
            {
                // A document without any PluginLayout element throws, and Read catches and logs
                // that.
                if (!xmlReader.ReadToFollowing("PluginLayout"))
                {
                    throw new Exception("Can't find PluginLayout tag in file");
                }

                // Scans the nodes from that element on and acts only on PluginLayout elements whose
                // pluginModeName equals this layout's mode, ignoring case; if several elements
                // match, each one's pages are added in turn.
                do
                {
                    if (xmlReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if (!xmlReader.Name.EqualsNoCase("PluginLayout"))
                    {
                        continue;
                    }

                    if (!xmlReader.GetAttribute("pluginModeName").EqualsNoCase(this.PluginModeName))
                    {
                        continue;
                    }

                    // read child items
                    workspacesNode = XNode.ReadFrom(xmlReader);
                    xmlReader.ReadOuterXml();

                    // The element is held as an XNode so that each section reader below starts
                    // from its beginning, so the order of these four calls does not change what
                    // each one finds.
                    this.ReadTouchPages(workspacesNode.CreateReader());
                    this.ReadEncoderPages(workspacesNode.CreateReader());
                    this.ReadWheelPages(workspacesNode.CreateReader());
                    this.ReadWorkspaces(workspacesNode.CreateReader());

                    validItems = true;
                }
                while (xmlReader.Read());
            }

            // When no element matches, this is only logged, and the lists stay empty for
            // AddMissingItems to fill.
            if (!validItems)
            {
                Tracer.Warning($"ModeLayout XML doesn't contain any items for plugin= {this.PluginName} and mode= {this.PluginModeName}");

                return false;
            }

            return true;
        }

        private Boolean ReadTouchPages(XmlReader reader)
        {
            // When the TouchPages element is missing, the touch page list is left unchanged and
            // false is returned.
            if (!reader.ReadToFollowing("TouchPages"))
            {
                Tracer.Warning("Can't find touch pages in XML");
                return false;
            }

            while (reader.IsStartElement("TouchPage") || reader.ReadToFollowing("TouchPage"))
            {
                var name = reader.GetAttribute("name");
                // A page without a name is skipped with a warning, and the search continues after
                // its start tag.
                if (String.IsNullOrEmpty(name))
                {
                    Tracer.Warning("Missing name for touch page");
                    reader.Read();
                    continue;
                }

                var displayName = reader.GetAttribute("showDisplayName");

                // add page
                var page = this.TouchPages.CreateItem(name, displayName);

                // ReadOuterXml both captures the page's commands and moves the reader past the
                // element, so the next search starts after it; the attributes above must therefore
                // be read before this call.
                var pageXml = reader.ReadOuterXml();
                page.Commands.Read(pageXml);
            }

            return true;
        }

        private Boolean ReadEncoderPages(XmlReader reader)
        {
            if (!reader.ReadToFollowing("EncoderPages"))
            {
                Tracer.Warning("Can't find encoder pages in XML");
                return false;
            }

            while (reader.IsStartElement("EncoderPage") || reader.ReadToFollowing("EncoderPage"))
            {
                var name = reader.GetAttribute("name");
                if (String.IsNullOrEmpty(name))
                {
                    Tracer.Warning("Missing name for encoder page");
                    reader.Read();
                    continue;
                }

                var displayName = reader.GetAttribute("showDisplayName");

                // add page
                var page = reader.ReadOuterXml();
                // The page is created only after its XML has been captured, and then fills itself
                // from that fragment.
                this.EncoderPages.CreateItem(name, displayName).LoadContent(page);
            }

            return true;
        }

        private Boolean ReadWheelPages(XmlReader reader)
        {
            if (!reader.ReadToFollowing("WheelPages"))
            {
                Tracer.Warning("Can't find wheel pages in XML");
                return false;
            }

            while (reader.IsStartElement("WheelPage") || reader.ReadToFollowing("WheelPage"))
            {
                // All three attributes are read before the name check, while the reader is still
                // on the WheelPage element.
                var name = reader.GetAttribute("name");
                var displayName = reader.GetAttribute("showDisplayName");
                var displayImage = reader.GetAttribute("showDisplayImage");
                if (String.IsNullOrEmpty(name))
                {
                    Tracer.Warning("Missing name for wheel page");
                    reader.Read();
                    continue;
                }

                // add page
                var pageOuter = reader.ReadOuterXml();

                // This is null when the page has no Parameters element, and that null is passed to
                // the constructor as it is.
                var parameters = this.ReadWheelPageParameters(pageOuter);

                var wheelPage = new PluginLayout2WheelPage(name, displayName, displayImage, parameters);
                // Unlike touch and encoder pages, the wheel page is built here and added directly
                // instead of through CreateItem.
                this.WheelPages.Add(wheelPage);
            }

            return true;
        }

        private Dictionary<String, String> ReadWheelPageParameters(String xml)
        {
            Dictionary<String, String> result = null;

            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                if (!xmlReader.ReadToFollowing("Parameters"))
                {
                    Tracer.Verbose("Parameters element not found in xml");
                    return null;
                }

                // Names compare case-sensitively here, and Add throws on a repeated name; Read
                // catches that and keeps only what was parsed before it. For example, a Parameter
                // element with name "gain" and data "3" maps gain to "3", and a missing data
                // attribute stores null.
                var d = new Dictionary<String, String>();

                while (xmlReader.ReadToFollowing("Parameter"))
                {
                    var name = xmlReader.GetAttribute("name");
                    var data = xmlReader.GetAttribute("data");
                    if (String.IsNullOrEmpty(name))
                    {
                        Tracer.Warning("Missing name for wheel page parameter");
                        continue;
                    }

                    d.Add(name, data);
                }

                result = d;
            }

            return result;
        }

        private void CreateAndAddWheelPage(String name, PluginLayout2Workspace workspace)
        {
            // The new page starts with an empty parameter set, and the workspace records the name
            // the created page actually carries.
            var wheelPage = this.WheelPages.CreateItem(name, new Dictionary<String, String>());
            workspace.WheelPages.Add(wheelPage.Name);
        }
    }
}
