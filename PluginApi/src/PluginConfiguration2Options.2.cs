/*
 * Keeps named string options, matched without regard to case, and hands them out as strings,
 * integers, booleans or split arrays, with a caller-supplied default when an option is absent or
 * does not parse. The whole set is replaced either from a dictionary or from the 'Option' children
 * of a named XML element. Save writes the same element shape that the XML Load reads, so a saved
 * block can be loaded back.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Xml;

    public class PluginConfiguration2Options
    {
        /// <summary>
        /// Keys use OrdinalIgnoreCase, so "Speed" and "speed" name the same option, both here and
        /// in the duplicate check in Load.
        /// </summary>
        private readonly Dictionary<String, String> options = new (StringComparer.OrdinalIgnoreCase);

        public PluginConfiguration2Options()
        { }

        public String GetString(String optionName, String defaultValue)
        {
            // Only a missing key yields the default; a key that is present returns its stored
            // value as it is.
            return !this.options.ContainsKey(optionName) ? defaultValue : this.options[optionName];
        }

        public Int32 GetInt32(String optionName, Int32 defaultValue)
        {
            var text = this.GetString(optionName, null);
            // A stored "42" returns 42, while "4.2", "" or a value beyond Int32 range all fall
            // back to defaultValue.
            return text != null && Int32.TryParse(text, out var value) ? value : defaultValue;
        }

        public Boolean GetBoolean(String optionName, Boolean defaultValue)
        {
            var text = this.GetString(optionName, null);
            // Boolean.TryParse accepts "true" or "false" in any case, so a stored "1" or "yes"
            // returns defaultValue.
            return text != null && Boolean.TryParse(text, out var value) ? value : defaultValue;
        }

        public String[] GetStringArray(String optionName, Char separator = ';')
        {
            var text = this.GetString(optionName, null);
            // An absent option gives an empty array, so callers can loop over the result without a
            // null check.
            return text != null ? text.SplitCsv(separator) : new String[0];
        }

        public void SetString(String optionName, String value)
        {
            // Passing null removes the option, so later getters return their defaults for it.
            if (value != null)
            {
                this.options[optionName] = value;
            }
            else if (this.options.ContainsKey(optionName))
            {
                this.options.Remove(optionName);
            }
        }

        public void Clear() => this.options.Clear();

        public void Load(Dictionary<String, String> options)
        {
            // Clearing first makes this a full replacement rather than a merge with earlier
            // options.
            this.Clear();
            this.options.AddRange(options);
        }

        public void Load(String xml, String tagName)
        {
            String optionValue;
            String optionName;

            // Options are cleared before any parsing, so if the tag is not found the options end
            // up empty rather than unchanged.
            this.options.Clear();
            var outerXml = "";

            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                // ReadToFollowing finds the first element with this name at any depth, not only at
                // the root.
                if (! xmlReader.ReadToFollowing(tagName))
                {
                    Tracer.Trace("'" + tagName + "' not found");
                    return;
                }

                // The matched element is cut out as text, so the second pass sees only options
                // inside it and not 'Option' elements elsewhere in the document.
                outerXml = xmlReader.ReadOuterXml();
            }

            using (var stringReader = new StringReader(outerXml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                // Each call searches forward through all descendants, so 'Option' elements nested
                // at any depth inside the tag are read too.
                while (xmlReader.ReadToFollowing("Option"))
                {
                    optionName = xmlReader.GetAttribute("name");
                    optionValue = xmlReader.GetAttribute("value");

                    if (String.IsNullOrEmpty(optionName))
                    {
                        Tracer.Warning("'Option' element missing attribute 'name'");
                        continue;
                    }

                    // The first definition wins, and the comparison ignores case.
                    if (this.options.ContainsKey(optionName))
                    {
                        Tracer.Warning("'" + optionName + "' option is already defined");
                        continue;
                    }

                    // A missing 'value' attribute stores null, which GetInt32, GetBoolean and
                    // GetStringArray then treat as absent.
                    this.options[optionName] = optionValue;
                }
            }
        }

        /// <summary>
        /// Writes one tagName element with an 'Option' child holding name and value attributes for
        /// each entry, the shape that Load(xml, tagName) parses.
        /// </summary>
        public void Save(XmlWriter xmlWriter, String tagName)
        {
            xmlWriter.WriteStartElement(tagName);
            foreach (var item in this.options)
            {
                xmlWriter.WriteStartElement("Option");
                xmlWriter.WriteAttributeString("name", item.Key);
                xmlWriter.WriteAttributeStringIfNotEmpty("value", item.Value);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
