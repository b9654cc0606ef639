/*
 * Holds per-action image overrides in memory and persists them through the owning
 * PluginConfiguration2. Entries are keyed by a CombinedString of action name and parameter,
 * compared without regard to case. SetImage and DeleteImage call SaveLocal after each change,
 * while Load fills the dictionary from XML that Save produced; neither Load nor Save triggers a
 * save itself. Lookups try the name-and-parameter key first and then a key built from the name
 * alone, so an entry without a parameter acts as a default for every parameter of that action.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Manages the action images.
    /// </summary>
    public class PluginActionImages
    {
        private readonly PluginConfiguration2 _pluginConfiguration;

        /// <summary>
        /// Keys are built only by CombinedString.GetString, and Save splits them again with new
        /// CombinedString(key).
        /// </summary>
        private readonly Dictionary<String, PluginImage> _dictionary = new Dictionary<String, PluginImage>(StringComparer.OrdinalIgnoreCase);

        public PluginActionImages(PluginConfiguration2 pluginConfiguration)
        {
            this._pluginConfiguration = pluginConfiguration;
        }

        public IReadOnlyDictionary<String, PluginImage> GetImages() => this._dictionary;

        public void Clear() => this._dictionary.Clear();

        public PluginImage GetImage(String actionName, String actionParameter)
        {
            // If there is an image associated with the actionName and actionParameter, return it.
            var result = this.GetImageFromDictionary(actionName, actionParameter);
            if (result != null)
            {
                return result;
            }

            // Otherwise, return an image that is associated with the actionName alone.            
            return this.GetImageFromDictionary(actionName);
        }

        public void SetImage(String actionName, String actionParameter, String imageName, String imageLibrary)
        {
            // The existing entry is removed first because Add would throw on a key already
            // present. The net effect is replace-or-insert.
            var key = CombinedString.GetString(actionName, actionParameter);
            if (this._dictionary.ContainsKey(key))
            {
                this._dictionary.Remove(key);
            }

            this._dictionary.Add(key, new PluginImage(imageName, imageLibrary));
            this._pluginConfiguration.SaveLocal();
        }

        public void DeleteImage(String actionName, String actionParameter)
        {
            var key = CombinedString.GetString(actionName, actionParameter);
            // An absent key returns without saving, so deleting nothing never writes the
            // configuration.
            if (!this._dictionary.ContainsKey(key))
            {
                return;
            }

            this._dictionary.Remove(key);
            this._pluginConfiguration.SaveLocal();
        }

        /// <summary>
        /// Reads a <see cref="PluginActionImages" /> structure from a string.
        /// </summary>
        /// <param name="xml">The input string.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        public Boolean Load(string xml)
        {
            // Clearing first means a missing root element leaves the collection empty rather than
            // keeping old entries.
            this.Clear();

            // The xml argument was copied from the XML that was serialized by the Save method below...
            using (var stringReader = new StringReader(xml))
            using (var xmlTextReader = new XmlTextReader(stringReader))
            {
                // With no resolver set, external resources referenced by the document, such as
                // DTDs, are not fetched.
                xmlTextReader.XmlResolver = null;

                // Skips forward to the first pluginActionImages element anywhere in the input and
                // ignores any content before it.
                if (!xmlTextReader.ReadToFollowing("pluginActionImages"))
                {
                    Tracer.Warning("PluginImages.Load: read from [pluginActionImages] array FAILED!");
                    return false;
                }

                // Only that element's subtree is materialized, so the loop below sees its children
                // and stops at its end tag.
                var xmlModel = System.Xml.Linq.XNode.ReadFrom(xmlTextReader);
                var xmlReader = xmlModel.CreateReader();
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name.EqualsNoCase("image"))
                        {
                            // Missing attributes become empty strings rather than null.
                            var actionName = xmlReader.GetAttribute("actionName") ?? "";
                            var actionParameter = xmlReader.GetAttribute("actionParameter") ?? "";
                            var imageName = xmlReader.GetAttribute("imageName") ?? "";
                            var imageLibrary = xmlReader.GetAttribute("imageLibrary") ?? "";

                            // An entry needs only an imageName; an empty action name is still
                            // accepted.
                            if (String.IsNullOrEmpty(imageName))
                            {
                                Tracer.Warning("PluginImages.Load: read [pluginActionImage] dictionary entry FAILED!");
                                continue;
                            }

                            var combinedString = CombinedString.GetString(actionName, actionParameter);
                            this._dictionary.Add(combinedString, new PluginImage(imageName, imageLibrary));
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Writes a <see cref="PluginActionImages" /> structure to a <see cref="XmlWriter" /> instance.
        /// </summary>
        /// <param name="xmlWriter">The <see cref="XmlWriter" /> instance.</param>
        public void Save(XmlWriter xmlWriter)
        {
            var root = "pluginActionImages";

            xmlWriter.WriteStartElement(root);

            foreach (var key in this._dictionary.Keys)
            {
                var combinedString = new CombinedString(key);
                // The key is present in the dictionary, so GetImage returns the exact entry
                // without falling back.
                var image = this.GetImage(combinedString.String1, combinedString.String2);
                xmlWriter.WriteStartElement("image");
                xmlWriter.WriteAttributeString("actionName", combinedString.String1);
                xmlWriter.WriteAttributeStringIfNotEmpty("actionParameter", combinedString.String2);
                xmlWriter.WriteAttributeString("imageName", image.ImageName);
                xmlWriter.WriteAttributeStringIfNotEmpty("imageLibrary", image.ImageLibrary);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// A null parameter is how GetImage asks for the name-only entry.
        /// </summary>
        private PluginImage GetImageFromDictionary(String actionName, String actionParameter = null)
        {
            var key = CombinedString.GetString(actionName, actionParameter);
            var containsKey = this._dictionary.ContainsKey(key);
            return containsKey ? this._dictionary[key] : null;
        }
    }
}
