/*
 * Loads translation pairs from XLIFF XML into an in-memory string map and serves them back.
 * ReadFile and ReadResource open a stream and hand it to ReadStream, which needs a body element
 * and then visits each trans-unit, collecting its id, source and target. A unit with all three
 * non-empty adds two entries, the id and the source text, both mapped to the target text after
 * XmlDecode. Repeated reads add to the same map, and later units replace earlier entries with the
 * same key.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    public class XliffDictionary
    {
        private readonly Dictionary<String, String> _dictionary = new Dictionary<String, String>();

        public Int32 Count => this._dictionary.Count;

        /// <summary>
        /// A missing key comes back unchanged, so untranslated text shows as itself.
        /// </summary>
        public String this[String key] => this._dictionary.TryGetValue(key, out var value) ? value : key;

        public IEnumerable<String> Keys => this._dictionary.Keys;

        public void Clear() => this._dictionary.Clear();

        public XliffDictionary ReadFile(String filePathName)
        {
            using var stream = new FileStream(filePathName, FileMode.Open, FileAccess.Read);
            this.ReadStream(stream);
            return this;
        }

        public XliffDictionary ReadResource(Assembly assembly, String resourcePathName)
        {
            assembly.CheckNullArgument(nameof(assembly));
            // GetManifestResourceStream returns null for an unknown resource name, and
            // XmlReader.Create then throws ArgumentNullException.
            using var stream = assembly.GetManifestResourceStream(resourcePathName);
            this.ReadStream(stream);
            return this;
        }

        /// <summary>
        /// Throws InvalidOperationException when there is no body element; the trans-unit search
        /// starts after body, so units before it are not read.
        /// </summary>
        private XliffDictionary ReadStream(Stream stream)
        {
            using var xmlReader = XmlReader.Create(stream);
            if (!xmlReader.ReadToFollowing("body"))
            {
                throw new InvalidOperationException("Cannot find body element");
            }
            while (xmlReader.ReadToFollowing("trans-unit"))
            {
                // Reset for each unit so an id or source from the previous unit is never paired
                // with this unit's target.
                var key = "";
                var source = "";
                // The subtree reader stays inside this trans-unit; its first node is the
                // trans-unit element itself, which supplies the id.
                using var unitReader = xmlReader.ReadSubtree();
                // ReadInnerXml leaves the reader on the node after the element it read, which may
                // be the next element (a target right after its source), so that node is taken
                // as it is instead of being skipped by another Read.
                var atNextNode = false;
                while (atNextNode || unitReader.Read())
                {
                    atNextNode = false;
                    switch (unitReader.NodeType)
                    {
                        case XmlNodeType.Element:
                        {
                            if (unitReader.Name.EqualsNoCase("trans-unit"))
                            {
                                key = unitReader.GetAttribute("id");
                            }
                            else if (unitReader.Name.EqualsNoCase("source"))
                            {
                                source = unitReader.ReadInnerXml();
                                atNextNode = true;
                            }
                            else if (unitReader.Name.EqualsNoCase("target"))
                            {
                                var target = unitReader.ReadInnerXml();
                                atNextNode = true;
                                // A target that comes before its source in the unit, or a unit
                                // without an id, adds nothing.
                                if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(source) && !String.IsNullOrEmpty(target))
                                {
                                    this._dictionary[key.XmlDecode()] = target.XmlDecode();
                                    this._dictionary[source.XmlDecode()] = target.XmlDecode();
                                }
                            }
                            break;
                        }
                    }
                }
            }
            return this;
        }
    }
}
