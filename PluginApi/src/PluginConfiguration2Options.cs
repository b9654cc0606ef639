/*
 * Keeps a set of named string options whose keys ignore case, reads typed values from it with
 * defaults supplied by the caller, and moves the set to and from XML as Option elements with key
 * and value attributes inside one wrapper element. Every getter goes through GetString, so a
 * missing key and a value that fails to parse both give the default. Both Load overloads empty the
 * set first, so loading replaces the options rather than merging them.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    public class PluginConfiguration2Options
    {
        /// <summary>
        /// Keys compare ignoring case, so "Speed" and "speed" name the same option.
        /// </summary>
        private Dictionary<String, String> _options = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

        // ****
        // Getters
        // ****

        public String GetString(String optionName, String defaultValue)
        {
            // A key that is present with a null value returns null, not the default; Load stores
            // null when an Option element has no value attribute.
            if (!this._options.ContainsKey(optionName))
            {
                return defaultValue;
            }

            return this._options[optionName];
        }

        public Int32 GetInt32(String optionName, Int32 defaultValue)
        {
            var v = this.GetString(optionName, null);

            if (v == null)
            {
                return defaultValue;
            }

            // Parsing uses the current culture's integer rules, so " -5 " gives -5, while "abc" or
            // "3.5" give the default.
            if (!Int32.TryParse(v, out var result))
            {
                return defaultValue;
            }

            return result;
        }

        public Boolean GetBoolean(String optionName, Boolean defaultValue)
        {
            var v = this.GetString(optionName, null);

            if (v == null)
            {
                return defaultValue;
            }

            // Only "true" or "false", in any casing, parse; "1" or "yes" give the default.
            if (!Boolean.TryParse(v, out var result))
            {
                return defaultValue;
            }

            return result;
        }

        public String[] GetStringArray(String optionName, Char separator = ';')
        {
            var v = this.GetString(optionName, null);

            // A missing option gives an empty array, never null.
            return v == null ? new String[] { } : v.SplitCsv(separator);
        }

        // ****
        // Setters
        // ****
        public void SetString(String optionName, String value)
        {
            // Passing null deletes the option, so a later get returns the caller's default.
            if (value != null)
            {
                this._options[optionName] = value;
            }
            else
            {
                if (this._options.ContainsKey(optionName))
                {
                    this._options.Remove(optionName);
                }
            }
        }

        // ****
        // Load/Save
        // ****

        public void Clear()
            => this._options.Clear();

        public void Load(Dictionary<String, String> options)
        {
            this.Clear();
            this._options.AddRange(options);
        }

        public void Load(String xml, String tagName)
        {
            // The set is emptied before the search, so when the tag is missing no options are
            // left.
            this._options.Clear();

            var xmlOptions = "";
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                if (!xmlReader.ReadToFollowing(tagName))
                {
                    Tracer.Trace("PluginConfiguration2Options.Load(): no tag " + tagName + " found in XML");
                    return;
                }
                // Only the first element with this tag is kept and scanned below, so Option
                // elements elsewhere in the document are not read.
                xmlOptions = xmlReader.ReadOuterXml();
            }

            using (var stringReader2 = new StringReader(xmlOptions))
            using (var xmlReader2 = XmlReader.Create(stringReader2))
            {
                while (xmlReader2.ReadToFollowing("Option"))
                {
                    var key = xmlReader2.GetAttribute("key");
                    if (String.IsNullOrEmpty(key))
                    {
                        Tracer.Warning("PluginConfiguration2Options.Load(): can't load option without key");
                        continue;
                    }

                    var value = xmlReader2.GetAttribute("value");
                    // Because keys ignore case, when two keys differ only in case the first one
                    // wins and the later ones are logged and dropped.
                    if (this._options.ContainsKey(key))
                    {
                        Tracer.Warning("PluginConfiguration2Options.Load(): ignoring duplicate option " + key + " in XML");
                    }
                    else
                    {
                        this._options[key] = value;
                    }
                }
            }
        }

        public void Save(XmlWriter xmlWriter, String tagName)
        {
            xmlWriter.WriteStartElement(tagName);

            // Each entry becomes one Option element in the form that the string Load overload
            // parses back.
            foreach (var item in this._options)
            {
                xmlWriter.WriteStartElement("Option");
                xmlWriter.WriteAttributeString("key", item.Key);
                xmlWriter.WriteAttributeStringIfNotEmpty("value", item.Value);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
