/*
 * Holds per-action title-text overrides and persists them through the owning PluginConfiguration2.
 * Each override is tied to an action name, an optional parameter and a PluginImageSize. Keys
 * combine the name, the parameter and the image size's ToString text, compared without regard to
 * case, so the same action can carry a different title for each size. Lookups try name plus
 * parameter and then name alone, always at one exact size. SetString and DeleteString save after
 * each change, and Load rebuilds the collection from the XML that Save writes.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// A plain data record for one override. The collection stores it as the dictionary value, and
    /// Save writes its four properties as attributes.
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

    /// <summary>
    /// Manages the action title strings.
    /// </summary>
    public class PluginActionStrings
    {
        private readonly PluginConfiguration2 _pluginConfiguration;

        private readonly Dictionary<String, PluginActionString> _dictionary = new Dictionary<String, PluginActionString>(StringComparer.OrdinalIgnoreCase);

        public PluginActionStrings(PluginConfiguration2 pluginConfiguration)
        {
            this._pluginConfiguration = pluginConfiguration;
        }

        public PluginActionString[] GetStrings()
        {
            // Returns a new array on each call, so callers may change it without touching the
            // dictionary, though the entries themselves are shared.
            return this._dictionary.Values.ToArray(); // Copy the array
        }

        public IEnumerable<KeyValuePair<String, PluginActionString>> AsEnumerable(PluginImageSize pluginImageSize)
        {
            // Matches on exact equality of ImageSize, unlike GetStrings(PluginImageSize), which
            // matches by bits.
            return this._dictionary.AsEnumerable().Where(a => a.Value.ImageSize == pluginImageSize);
        }

        public void Clear()
        {
            this._dictionary.Clear();
        }

        /// <summary>
        /// Including the size text in the key keeps apart entries that differ only in image size.
        /// </summary>
        private String GetKey(String a, String b, PluginImageSize c) => CombinedString.GetString(a, b, c.ToString());

        public PluginActionString[] GetStrings(PluginImageSize pluginImageSize)
        {
            var strings = new List<PluginActionString>();

            foreach (var actionString in this._dictionary.Values)
            {
                // Keeps an entry when all bits of the requested size are set in its ImageSize. For
                // an entry sized A|B, a request for A matches, but a request for A|C does not.
                if (pluginImageSize == (actionString.ImageSize & pluginImageSize))
                {
                    strings.Add(actionString);
                }
            }

            return strings.ToArray();
        }

        public String GetString(String actionName, String actionParameter, PluginImageSize pluginImageSize)
        {
            // Attempt to find the title for an action name and parameter...
            var result = this.GetStringFromDictionary(actionName, actionParameter, pluginImageSize);
            if (result != null)
            {
                return result;
            }

            //...otherwise, try looking for an action name title override...
            return this.GetStringFromDictionary(actionName, null, pluginImageSize);
        }

        public void SetString(String actionName, String actionParameter, PluginImageSize pluginImageSize, String text)
        {
            var key = this.GetKey(actionName, actionParameter, pluginImageSize);
            // Indexer assignment overwrites any entry with the same key. The stored record keeps
            // the caller's own casing of the name and parameter.
            this._dictionary[key] = new PluginActionString(actionName, actionParameter, pluginImageSize, text);
            this._pluginConfiguration.SaveLocal();
        }

        public void DeleteString(String actionName, String actionParameter, PluginImageSize pluginImageSize)
        {
            var key = this.GetKey(actionName, actionParameter, pluginImageSize);
            // An absent key returns without saving.
            if (!this._dictionary.ContainsKey(key))
            {
                return;
            }

            this._dictionary.Remove(key);
            this._pluginConfiguration.SaveLocal();
        }

        /// <summary>
        /// Reads a <see cref="PluginActionStrings" /> structure from a string.
        /// </summary>
        /// <param name="xml">The input string.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        public Boolean Load(String xml)
        {
            // Clearing first leaves the collection empty if the root element is missing.
            this.Clear();

            // The xml argument was copied from the XML that was serialized by the Save method below...
            using (var stringReader = new StringReader(xml))
            using (var xmlTextReader = new XmlTextReader(stringReader))
            {
                // With no resolver set, external resources referenced by the document are not
                // fetched.
                xmlTextReader.XmlResolver = null;

                if (!xmlTextReader.ReadToFollowing("pluginActionStrings"))
                {
                    Tracer.Warning("PluginStrings.Load: read from [pluginActionParameters] array FAILED!");
                    return false;
                }

                // Reads only the pluginActionStrings subtree, so the loop ends at that element's
                // end tag.
                var xmlModel = System.Xml.Linq.XNode.ReadFrom(xmlTextReader);
                var xmlReader = xmlModel.CreateReader();
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if (!xmlReader.Name.EqualsNoCase("string"))
                    {
                        continue;
                    }

                    var actionName = xmlReader.GetAttribute("actionName") ?? "";
                    var actionParameter = xmlReader.GetAttribute("actionParameter") ?? "";
                    var imageSizeString = xmlReader.GetAttribute("pluginImageSize");
                    // A missing pluginImageSize attribute gives zero; otherwise GetImageSize
                    // parses the text that Save wrote with ToString.
                    var imageSize = imageSizeString == null ? 0 : imageSizeString.GetImageSize();
                    var text = xmlReader.GetAttribute("text") ?? "";

                    // An entry needs a nonzero size, an action name and text; the parameter may be
                    // empty.
                    if (imageSize == 0 || String.IsNullOrEmpty(actionName) || String.IsNullOrEmpty(text))
                    {
                        Tracer.Warning("PluginStrings.Load: read [pluginActionString] dictionary entry FAILED!");
                        continue;
                    }

                    // Each accepted entry goes through SetString, so SaveLocal runs once per
                    // entry, and a repeated key keeps the last entry read.
                    this.SetString(actionName, actionParameter, imageSize, text);
                }

                return true;
            }
        }

        /// <summary>
        /// Writes a <see cref="PluginActionStrings" /> structure to a <see cref="XmlWriter" /> instance.
        /// </summary>
        /// <param name="xmlWriter">The <see cref="XmlWriter" /> instance.</param>
        public void Save(XmlWriter xmlWriter)
        {
            var root = "pluginActionStrings";

            xmlWriter.WriteStartElement(root);

            foreach (var actionString in this._dictionary.Values)
            {
                xmlWriter.WriteStartElement("string");
                xmlWriter.WriteAttributeString("actionName", actionString.ActionName);
                xmlWriter.WriteAttributeStringIfNotEmpty("actionParameter", actionString.ActionParameter);
                // The size is stored as its ToString text, which Load reads back with
                // GetImageSize.
                xmlWriter.WriteAttributeString("pluginImageSize", actionString.ImageSize.ToString());
                xmlWriter.WriteAttributeString("text", actionString.Text);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        private String GetStringFromDictionary(String actionName, String actionParameter, PluginImageSize pluginImageSize)
        {
            var key = this.GetKey(actionName, actionParameter, pluginImageSize);
            var containsKey = this._dictionary.ContainsKey(key);
            // Returns only the text. Null means there is no entry at this exact key, which lets
            // GetString fall back to the name-only entry.
            return containsKey ? this._dictionary[key].Text : null;
        }
    }
}
