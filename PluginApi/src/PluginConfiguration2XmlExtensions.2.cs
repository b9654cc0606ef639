/*
 * Writes a PluginInfo as a single 'PluginInfo' element whose attributes carry its text fields, and
 * reads that element back. Name is stored under the attribute 'Source'. Load first cuts the first
 * 'PluginInfo' element out of the larger XML with ReadXmlNode, then reads its attributes from a
 * fresh reader.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Xml;

    public static class PluginConfiguration2XmlExtensions
    {
        public static void Save(this PluginInfo pluginInfo, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("PluginInfo");
            // Name goes into 'Source', and Load reads it back from there into Name.
            xmlWriter.WriteAttributeStringIfNotEmpty("Source", pluginInfo.Name);
            xmlWriter.WriteAttributeStringIfNotEmpty("OriginalName", pluginInfo.OriginalName);
            xmlWriter.WriteAttributeStringIfNotEmpty("DisplayName", pluginInfo.DisplayName);
            xmlWriter.WriteAttributeStringIfNotEmpty("Description", pluginInfo.Description);
            xmlWriter.WriteAttributeStringIfNotEmpty("Author", pluginInfo.Author);
            xmlWriter.WriteAttributeStringIfNotEmpty("Copyright", pluginInfo.Copyright);
            xmlWriter.WriteAttributeStringIfNotEmpty("Version", pluginInfo.Version);
            xmlWriter.WriteAttributeStringIfNotEmpty("Homepage", pluginInfo.Homepage);
            xmlWriter.WriteEndElement();
        }

        public static void Load(this PluginInfo pluginInfo, String xml)
        {
            String sourceName;
            var element = ReadXmlNode(xml, "PluginInfo");
            // ReadXmlNode returns null when no 'PluginInfo' element exists, and in that case the
            // PluginInfo is left untouched.
            if (String.IsNullOrEmpty(element))
            {
                Tracer.Warning("Missing 'PluginInfo' element");
                return;
            }

            using (var stringReader = new StringReader(element))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                // The extracted text begins with the 'PluginInfo' element, so this call places the
                // reader on it and GetAttribute can read its attributes.
                xmlReader.ReadToFollowing("PluginInfo");
                sourceName = xmlReader.GetAttribute("Source");
                // 'Source' is required: without it nothing is copied, and the other attributes are
                // ignored.
                if (String.IsNullOrEmpty(sourceName))
                {
                    Tracer.Warning("'PluginInfo' element missing the 'Source' attribute");
                    return;
                }

                if (pluginInfo == null)
                {
                    pluginInfo = new PluginInfo();
                }

                pluginInfo.Name = sourceName;
                pluginInfo.OriginalName = xmlReader.GetAttribute("OriginalName");
                // The fallback applies only when the attribute is absent. A present but empty
                // 'DisplayName' stays empty.
                pluginInfo.DisplayName = xmlReader.GetAttribute("DisplayName") ?? pluginInfo.Name.MakeDisplayName();
                pluginInfo.Version = xmlReader.GetAttribute("Version");
                pluginInfo.Author = xmlReader.GetAttribute("Author");
                pluginInfo.Homepage = xmlReader.GetAttribute("Homepage");
                pluginInfo.Description = xmlReader.GetAttribute("Description");
                pluginInfo.Copyright = xmlReader.GetAttribute("Copyright");
            }
        }

        /// <summary>
        /// Returns the outer XML of the first element named tagName anywhere in xml, or null if
        /// there is none.
        /// </summary>
        private static String ReadXmlNode(String xml, String tagName)
        {
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                return xmlReader.ReadToFollowing(tagName) ? xmlReader.ReadOuterXml() : null;
            }
        }
    }
}
