/*
 * Base for named layout items that save themselves as one XML element. Save writes the tag chosen
 * by the subclass with name and showDisplayName attributes, and SaveContent adds the subclass's
 * child elements inside it.
 */
namespace Zalbevan
{
    using System;
    using System.Xml;

    using Zalbevan.UI;

    public abstract class PluginLayout2Item
    {
        protected readonly String _tagName;

        private String _name;
        private String _displayName;

        public String Name { get => this._name; set => this._name = value; }
        public String DisplayName { get => this._displayName; set => this._displayName = value; }

        public PluginLayout2Item(String tagName)
        {
            this._tagName = tagName;
        }

        public PluginLayout2Item(String tagName, String name, String displayName)
        {
            this._tagName = tagName;
            this.Name = name;
            // Without a display name, a 23-character name that passes IsHexString is shown
            // unchanged, and any other name goes through SplitWords; Name must be non-null here.
            this.DisplayName = String.IsNullOrEmpty(displayName)
                ? this.Name.Length == 23 && this.Name.IsHexString()
                    ? this.Name
                    : this.Name.SplitWords()
                : displayName;
        }

        /// <summary>
        /// The comparison ignores case.
        /// </summary>
        public Boolean IsSame(String otherPageName) => this.Name.EqualsNoCase(otherPageName);

        public virtual void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(this._tagName);

            xmlWriter.WriteAttributeString("name", this.Name);
            xmlWriter.WriteAttributeStringIfNotEmpty("showDisplayName", this.DisplayName);

            this.SaveContent(xmlWriter);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Items that have nothing to fill in keep this default and report false.
        /// </summary>
        public virtual Boolean AddMissingItems() => false;

        protected abstract void SaveContent(XmlWriter xmlWriter);
    }
}
