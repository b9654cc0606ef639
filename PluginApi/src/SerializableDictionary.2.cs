/*
 * Lets a dictionary go through XmlSerializer by writing each entry as an item element that holds a
 * key element and a value element, each filled by a per-type XmlSerializer. WriteXml emits only
 * the item elements and leaves the enclosing element to the caller. ReadXml expects exactly that
 * shape back and replaces the current contents with what it reads.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// A serializable dictionary using IXmlSerializable for serializing plain dictionaries
    /// so that they can be serialized to and deserialized from XML.
    /// </summary>
    /// <typeparam name="TKey">Type to use as dictionary key.</typeparam>
    /// <typeparam name="TValue">Type to use as dictionary value.</typeparam>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
            : base()
        {
        }

        public SerializableDictionary(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        /// <summary>
        /// This method is reserved and should not be used.
        /// </summary>
        /// <returns>Reserved, should not be used.</returns>
        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Existing entries are dropped, so reading fully replaces the dictionary rather than
            // merging into it.
            this.Clear();

            // A self-closing wrapper has no end tag, so only its start is consumed and the
            // dictionary stays empty.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                TKey key;
                TValue value;

                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a duplicate key, so XML that repeats a key fails partway, with the
                // earlier entries already added.
                this.Add(key, value);
                reader.ReadEndElement();
                // MoveToContent skips whitespace between items, so the loop test sees either the
                // next item or the wrapper's end element.
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

#pragma warning disable CA1506 // Avoid excessive class coupling.
        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // A single empty namespace suppresses the default xsi and xsd namespace declarations
            // that each nested Serialize call would otherwise add.
            var namespaces = new XmlSerializerNamespaces(new[] { System.Xml.XmlQualifiedName.Empty });

            foreach (var key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key, namespaces);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, this[key], namespaces);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
#pragma warning restore CA1506 // Avoid excessive class coupling.
    }
}
