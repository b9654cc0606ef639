/*
 * Keeps the fixed-size list of action slots for one page, where a null entry is an empty slot, and
 * moves it to and from XML. Read clears the list, finds the element named by the tag, passes that
 * element's XML to ReadActions, then pads with nulls up to the action count. Save writes one
 * action element per slot in list order, so slot positions survive a round trip.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Command list of a page
    /// </summary>
    public class PluginLayout2PageItems : List<PluginLayout2PageItem>
    {
        private String _tagName;
        private Int32  _actionCount;

        /// <summary>
        /// Page item list constructor.
        /// </summary>
        /// <param name="tagName">XML element name of the list.</param>
        /// <param name="actionCount">Quantity of actions in the list.</param>
        public PluginLayout2PageItems(string tagName , int actionCount)
            : base(actionCount)
        {
            this._tagName = tagName;
            this._actionCount = actionCount;
        }

        /// <summary>
        /// The slot is replaced in place rather than inserted, so the list keeps its length. An
        /// index outside 0..Count-1 returns false, and a null action name empties the slot.
        /// </summary>
        public Boolean UpdateItem(Int32 index, String actionName, String actionParameter)
        {
            if (index < 0)
            {
                Tracer.Warning($"UpdateItem index {index} is less than zero.");
                return false;
            }

            if (index >= this.Count)
            {
                Tracer.Warning($"UpdateItem index {index} is greater than or equal to count {this.Count}.");
                return false;
            }

            this[index] = actionName is null ? null : new PluginLayout2PageItem(actionName, actionParameter);

            return true;
        }

        public void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(this._tagName);

            foreach (var item in this)
            {
                xmlWriter.WriteStartElement("action");

                // An empty slot is written as an action with an empty name.
                xmlWriter.WriteAttributeString("name", item?.ActionName ?? "");

                xmlWriter.WriteAttributeStringIfNotEmpty("parameter", item?.ActionParameter);

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        public Boolean Read(String xml)
        {
            this.Clear();

            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                // ReadToFollowing stops at the first element with this tag name, so only that
                // element is read. If none is found, the list is left empty and false is returned.
                if (!xmlReader.ReadToFollowing(this._tagName))
                {
                    Tracer.Warning("Cannot find " + this._tagName + " Element. ");
                    return false;
                }

                this.ReadActions(xmlReader.ReadOuterXml());
                while (this.Count < this._actionCount)
                {
                    this.Add(null);
                }
            }

            return true;
        }
        private Boolean ReadActions(String xml)
        {
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                while (xmlReader.ReadToFollowing("action"))
                {
                    // Read clears the list before calling this, so the count starts at zero and
                    // reading never grows the list past the action count. With a count of 27, the
                    // 28th action element ends the loop.
                    if (this.Count >= this._actionCount)
                    {
                        Tracer.Warning($"Adding too many actions. Parent element: '{this._tagName}' ({this._actionCount} actions).");
                        break;
                    }

                    // A missing name becomes an empty name, so a saved empty slot reads back as an
                    // item with an empty name, not as null.
                    var name = xmlReader.GetAttribute("name") ?? "";
                    var parameter = xmlReader.GetAttribute("parameter");
                    this.Add(new PluginLayout2PageItem(name, parameter));
                }
            }

            return true;
        }
    }
}
