/*
 * Writes a plugin's descriptive fields as attributes of one PluginInfo element, and reads them
 * back from the first such element in an XML string. Load first cuts that element out with
 * ReadXmlNode, then parses just that fragment again and copies each attribute onto the given
 * object.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Xml;

    // Extensions for storing/loading plugin info to/from XML
    public static class PluginConfiguration2XmlExtensions
    {
        public static void Save(this PluginInfo pluginInfo, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("PluginInfo");

            xmlWriter.WriteAttributeStringIfNotEmpty("name", pluginInfo.Name);
            // The attribute name OriginalName is capitalised unlike the others; Load reads the
            // same spelling, so the two must change together.
            xmlWriter.WriteAttributeStringIfNotEmpty("OriginalName", pluginInfo.OriginalName);
            xmlWriter.WriteAttributeStringIfNotEmpty("displayName", pluginInfo.DisplayName);
            xmlWriter.WriteAttributeStringIfNotEmpty("description", pluginInfo.Description);
            xmlWriter.WriteAttributeStringIfNotEmpty("author", pluginInfo.Author);
            xmlWriter.WriteAttributeStringIfNotEmpty("copyright", pluginInfo.Copyright);
            xmlWriter.WriteAttributeStringIfNotEmpty("version", pluginInfo.Version);
            xmlWriter.WriteAttributeStringIfNotEmpty("homepage", pluginInfo.Homepage);

            xmlWriter.WriteEndElement();
        }

        public static void Load(this PluginInfo pluginInfo, String xml)
        {
            var xmlEffect = ReadXmlNode(xml, "PluginInfo");
            // When there is no PluginInfo element, the object is left untouched.
            if (String.IsNullOrEmpty(xmlEffect))
            {
                Tracer.Warning("Can't find PluginInfo attributes in XML");
                return;
            }

            using (var stringReader = new StringReader(xmlEffect))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                xmlReader.ReadToFollowing("PluginInfo");

                // The loop body always ends in break, so it runs at most once; break serves as an
                // early exit when the name is missing.
                while (true)
                {
                    var name = xmlReader.GetAttribute("name");
                    // Without a name nothing is copied, so the earlier values stay.
                    if (String.IsNullOrEmpty(name))
                    {
                        Tracer.Warning("Missing name in XML");
                        break;
                    }

                    if (pluginInfo == null)
                    {
                        pluginInfo = new PluginInfo();
                    }
                    pluginInfo.Name = name;
                    // Absent attributes come back as null and overwrite whatever the object held
                    // before.
                    pluginInfo.OriginalName = xmlReader.GetAttribute("OriginalName");
                    // Only a missing displayName attribute triggers MakeDisplayName; an empty one
                    // is kept as empty.
                    pluginInfo.DisplayName = xmlReader.GetAttribute("displayName") ?? pluginInfo.Name.MakeDisplayName();
                    pluginInfo.Description = xmlReader.GetAttribute("description");
                    pluginInfo.Author = xmlReader.GetAttribute("author");
                    pluginInfo.Version = xmlReader.GetAttribute("version");
                    pluginInfo.Homepage = xmlReader.GetAttribute("homepage");
                    pluginInfo.Copyright = xmlReader.GetAttribute("copyright");
                    break;
                }
            }
        }

        private static String ReadXmlNode(String xml, String tag)
        {
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                // Returns the whole first element with this tag, children included, or null when
                // there is none.
                return xmlReader.ReadToFollowing(tag) ? xmlReader.ReadOuterXml() : null;
            }
        }
    }
}
