/*
 * Stores per-action text for each plugin image size, keyed case-insensitively by action name,
 * parameter and size through CombinedString, and persists the texts as an ActionStrings XML
 * element. PluginActionString is the stored record and keeps the name, parameter and size, so Save
 * writes them without splitting keys. SetString and DeleteString call SaveLocal on the owning
 * PluginConfiguration2 after each effective change. Load goes through SetString, so each accepted
 * entry also triggers a save. GetString falls back from the parameter-specific entry to the one
 * stored with a null parameter for the same size.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// The dictionary key is built when the record is inserted, so changing ActionName,
    /// ActionParameter or ImageSize later does not move the record to a new key.
    /// </summary>
    public class PluginActionString
    {
        public String ActionName { get; set; }

        public String ActionParameter { get; set; }

        public PluginImageSize ImageSize { get; set; }

        public String Text { get; set; }


        public PluginActionString(String actionName, String actionParameter, PluginImageSize imageSize, String text)
        {
            this.ActionName = actionName;
            this.ActionParameter = actionParameter;
            this.ImageSize = imageSize;
            this.Text = text;
        }
    }

    public class PluginActionStrings
    {
        private readonly PluginConfiguration2 _pluginConfiguration;

        private readonly Dictionary<String, PluginActionString> _strings = new Dictionary<String, PluginActionString>(StringComparer.OrdinalIgnoreCase);

        public PluginActionString[] GetStrings() => this._strings.Values.ToArray();

        /// <summary>
        /// Matches the size exactly, while GetStrings(size) below matches by flags.
        /// </summary>
        public IEnumerable<KeyValuePair<String, PluginActionString>> AsEnumerable(PluginImageSize pluginImageSize) => this._strings.AsEnumerable().Where(kvp => kvp.Value.ImageSize == pluginImageSize);

        public void Clear() => this._strings.Clear();

        /// <summary>
        /// The size is appended by its enum name, so one action keeps a separate text for each
        /// size.
        /// </summary>
        private String GetKey(String actionName, String actionParameter, PluginImageSize imageSize) => CombinedString.GetString(actionName, actionParameter, imageSize.ToString());

        public PluginActionStrings(PluginConfiguration2 pluginConfiguration) => this._pluginConfiguration = pluginConfiguration;

        public PluginActionString[] GetStrings(PluginImageSize pluginImageSize)
        {
            var results = new List<PluginActionString>();

            foreach (var pluginActionString in this._strings.Values)
            {
                // Keeps entries whose ImageSize contains every bit of the requested size. A
                // requested value of 0 matches every entry.
                if (pluginImageSize == (pluginActionString.ImageSize & pluginImageSize))
                {
                    results.Add(pluginActionString);
                }
            }

            return results.ToArray();
        }

        public String GetString(String actionName, String actionParameter, PluginImageSize pluginImageSize)
        {
            String GetStringHelper(String param)
            {
                var key = this.GetKey(actionName, param, pluginImageSize);

                return this._strings.ContainsKey(key) ? this._strings[key].Text : null;
            }

            // Tries the exact parameter first, then the null-parameter entry for the same size; if
            // neither exists, the result is null.
            return GetStringHelper(actionParameter) ?? GetStringHelper(null);
        }

        public void SetString(String actionName, String actionParameter, PluginImageSize pluginImageSize, String text)
        {
            var key = this.GetKey(actionName, actionParameter, pluginImageSize);

            // Remove followed by Add replaces an existing text instead of letting Add throw.
            if (this._strings.ContainsKey(key))
            {
                this._strings.Remove(key);
            }

            this._strings.Add(key, new PluginActionString(actionName, actionParameter, pluginImageSize, text));

            this._pluginConfiguration.SaveLocal();
        }

        public void DeleteString(String actionName, String actionParameter, PluginImageSize pluginImageSize)
        {
            var key = this.GetKey(actionName, actionParameter, pluginImageSize);

            if (this._strings.ContainsKey(key))
            {
                // A missing key is a no-op, and no save happens.
                this._strings.Remove(key);

                this._pluginConfiguration.SaveLocal();
            }
        }

        public Boolean Load(String xml)
        {
            // The map is emptied first, so a failed load leaves only the entries read before the
            // error.
            this.Clear();

            try
            {
                using (var stringReader = new StringReader(xml))
                using (var xmlTextReader = new XmlTextReader(stringReader))
                {
                    if (xmlTextReader.ReadToFollowing("ActionStrings"))
                    {
                        var xmlReader = XNode.ReadFrom(xmlTextReader).CreateReader();

                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.EqualsNoCase("ActionString"))
                            {
                                var actionName = xmlReader.GetAttribute("ActionName");
                                // Unlike image loading, a missing ActionParameter stays null here.
                                var actionParameter = xmlReader.GetAttribute("ActionParameter");
                                // A missing size attribute falls back to Width90px.
                                var imageSize = xmlReader.GetAttribute("PluginImageSize")?.GetImageSize() ?? PluginImageSize.Width90px;
                                var text = xmlReader.GetAttribute("Text");

                                if (!String.IsNullOrEmpty(actionName) && !String.IsNullOrEmpty(text))
                                {
                                    // Loading through SetString means a later duplicate entry
                                    // replaces an earlier one without throwing, and SaveLocal runs
                                    // once per accepted entry.
                                    this.SetString(actionName, actionParameter, imageSize, text);
                                }
                                else
                                {
                                    Tracer.Warning($"Invalid action string");
                                }
                            }
                        }

                        // Returns true whenever the ActionStrings element exists, even if every
                        // entry was rejected.
                        return true;
                    }
                    else
                    {
                        Tracer.Warning($"No action strings in configuration file");
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Load");
            }

            return false;
        }

        public void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ActionStrings");

            foreach (var pluginActionString in this._strings.Values)
            {
                xmlWriter.WriteStartElement("ActionString");
                xmlWriter.WriteAttributeString("ActionName", pluginActionString.ActionName);
                // An empty parameter is omitted, so Load reads it back as null.
                xmlWriter.WriteAttributeStringIfNotEmpty("ActionParameter", pluginActionString.ActionParameter);
                // The size is written by its enum name, the form Load passes to GetImageSize.
                xmlWriter.WriteAttributeString("PluginImageSize", pluginActionString.ImageSize.ToString());
                xmlWriter.WriteAttributeString("Text", pluginActionString.Text);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
