/*
 * Lets a Dictionary take part in XmlSerializer output by writing each entry as an item element
 * that holds a key element and a value element, each filled by a nested XmlSerializer for its
 * type. ReadXml expects the same shape and leaves the reader past the dictionary's closing tag.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Zalbevan
{
    /// <summary>
    /// Dictionary that can be serialized to and from XML.
    /// <para>When writing this packs the key and the value inside &lt;item> element.</para>
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constructors

        public SerializableDictionary()
        { }

        public SerializableDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        { }
        #endregion

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Clearing first makes a read replace the contents rather than merge into them; the
            // comparer passed to the constructor is kept, because it is not part of the XML.
            this.Clear();

            // This must be checked before Read, which moves off the element; an empty dictionary
            // element has no end tag to consume.
            var wasEmpty = reader.IsEmptyElement;
            _ = reader.Read();
            if (wasEmpty)
            {
                // Element without child nodes, nothing to read
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a duplicate key, so XML that repeats a key fails the whole read.
                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace so the loop test sees either the next item start or the
                // dictionary's end element.
                reader.MoveToContent(); // Moves to next item
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // The empty namespace set stops each key and value from carrying xsi and xsd namespace
            // declarations.
            var ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            foreach (var key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key, ns);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, this[key], ns);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
