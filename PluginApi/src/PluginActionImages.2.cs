/*
 * Stores image choices per action in a case-insensitive map keyed by the action name and parameter
 * combined through CombinedString, and persists them as an Images XML element. SetImage and
 * DeleteImage change the map and then call SaveLocal on the owning PluginConfiguration2, so every
 * effective edit triggers a save. Load clears the map and fills it directly without saving. Save
 * writes the element that Load reads, splitting each key back into name and parameter. GetImage
 * falls back from the parameter-specific entry to the one stored with a null parameter.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    public class PluginActionImages
    {
        private readonly PluginConfiguration2 _pluginConfiguration;

        /// <summary>
        /// Keys compare case-insensitively, so action names or parameters that differ only in case
        /// share one entry.
        /// </summary>
        private readonly Dictionary<String, PluginImage> _images = new Dictionary<String, PluginImage>(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyDictionary<String, PluginImage> GetImages() => this._images;

        public void Clear() => this._images.Clear();

        public PluginActionImages(PluginConfiguration2 pluginConfiguration) => this._pluginConfiguration = pluginConfiguration;

        public PluginImage GetImage(String actionName, String actionParameter)
        {
            PluginImage GetImageHelper(String param)
            {
                var key = CombinedString.GetString(actionName, param);

                return this._images.ContainsKey(key) ? this._images[key] : null;
            }

            // Tries the exact parameter first, then the action's entry stored with a null
            // parameter. If ("Act", "p1") is missing but ("Act", null) exists, the latter is
            // returned; if neither exists, the result is null.
            return GetImageHelper(actionParameter) ?? GetImageHelper(null);
        }

        public void SetImage(String actionName, String actionParameter, String imageName, String imageLibrary)
        {
            var key = CombinedString.GetString(actionName, actionParameter);

            // Remove followed by Add gives replace semantics; calling Add on an existing key would
            // throw.
            if (this._images.ContainsKey(key))
            {
                this._images.Remove(key);
            }

            this._images.Add(key, new PluginImage(imageName, imageLibrary));

            this._pluginConfiguration.SaveLocal();
        }

        public void DeleteImage(String actionName, String actionParameter)
        {
            var key = CombinedString.GetString(actionName, actionParameter);

            // A missing key is a no-op, and no save happens.
            if (this._images.ContainsKey(key))
            {
                this._images.Remove(key);

                this._pluginConfiguration.SaveLocal();
            }
        }

        public Boolean Load(String xml)
        {
            // The map is emptied before parsing, so after a failure it holds only the entries read
            // before the error, or none.
            this.Clear();

            try
            {
                using (var stringReader = new StringReader(xml))
                using (var xmlTextReader = new XmlTextReader(stringReader))
                {
                    // If there is no Images element, a warning is logged and false is returned,
                    // leaving the map empty.
                    if (xmlTextReader.ReadToFollowing("Images"))
                    {
                        // ReadFrom takes only the Images subtree, so the loop below never sees
                        // elements outside it.
                        var xmlReader = XNode.ReadFrom(xmlTextReader).CreateReader();

                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.EqualsNoCase("Image"))
                            {
                                // Missing attributes become empty strings, so an entry without
                                // ActionParameter is keyed with "" rather than null.
                                var actionName = xmlReader.GetAttribute("ActionName") ?? "";
                                var actionParameter = xmlReader.GetAttribute("ActionParameter") ?? "";
                                var imageName = xmlReader.GetAttribute("ImageName") ?? "";
                                var imageLibrary = xmlReader.GetAttribute("ImageLibrary") ?? "";

                                // Entries without an action name or image name are skipped with a
                                // warning instead of failing the load.
                                if (!String.IsNullOrEmpty(actionName) && !String.IsNullOrEmpty(imageName))
                                {
                                    var key = CombinedString.GetString(actionName, actionParameter);

                                    // Add is used directly, so loading does not trigger SaveLocal.
                                    // A duplicate key in the XML throws, and the catch below then
                                    // logs it and returns false.
                                    this._images.Add(key, new PluginImage(imageName, imageLibrary));
                                }
                                else
                                {
                                    Tracer.Warning($"Invalid image entry");
                                }
                            }
                        }

                        return true;
                    }
                    else
                    {
                        Tracer.Warning($"No images in configuration file");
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
            xmlWriter.WriteStartElement("Images");

            // The loop only reads the map, so enumerating Keys while calling GetImage does not
            // modify the collection.
            foreach (var key in this._images.Keys)
            {
                var combinedString = new CombinedString(key);
                var pluginImage = this.GetImage(combinedString.String1, combinedString.String2);

                xmlWriter.WriteStartElement("Image");
                xmlWriter.WriteAttributeString("ActionName", combinedString.String1);
                // Empty parameters and libraries are left out; Load reads an absent attribute back
                // as "".
                xmlWriter.WriteAttributeStringIfNotEmpty("ActionParameter", combinedString.String2);
                xmlWriter.WriteAttributeString("ImageName", pluginImage.ImageName);
                xmlWriter.WriteAttributeStringIfNotEmpty("ImageLibrary", pluginImage.ImageLibrary);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
