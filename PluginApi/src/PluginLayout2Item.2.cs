/*
 * Base for named layout entries. It writes each entry as an element named by the tag given at
 * construction, carrying 'name' and 'display-name' attributes, and lets subclasses supply the
 * element's contents. When no display name is given, one is derived from the name.
 */
namespace Zalbevan
{
    using System;
    using System.Xml;

    public abstract class PluginLayout2Item
    {
        /// <summary>
        /// The element name Save writes for this entry.
        /// </summary>
        protected readonly String _tagName;
        private String name;
        private String displayName;

        public String Name
        {
            get => this.name;
            set => this.name = value;
        }

        public String DisplayName
        {
            get => this.displayName;
            set => this.displayName = value;
        }

        /// <summary>
        /// Leaves Name and DisplayName null for the caller or subclass to set.
        /// </summary>
        public PluginLayout2Item(String tagName)
        {
            this._tagName = tagName;
        }

        public PluginLayout2Item(String tagName, String name, String displayName)
        {
            this._tagName = tagName;
            this.Name = name;
            // A null or empty display name is derived from Name, so Name must be set first; a null
            // name makes MakeDisplayName throw on Length.
            this.DisplayName = String.IsNullOrEmpty(displayName) ? this.MakeDisplayName() : displayName;
        }

        /// <summary>
        /// Compares names without regard to case, as the layout's page lookups do.
        /// </summary>
        public Boolean IsSame(String otherPageName) => this.Name.EqualsNoCase(otherPageName);

        /// <summary>
        /// SaveContent runs after the name attributes and before the end tag, so subclasses may
        /// still add attributes there before writing any child element.
        /// </summary>
        public virtual void Save(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(this._tagName);
            xmlWriter.WriteAttributeString("name", this.Name);
            xmlWriter.WriteAttributeStringIfNotEmpty("display-name", this.DisplayName);
            this.SaveContent(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// By default adds nothing and returns false.
        /// </summary>
        public virtual Boolean AddMissingItems() => false;

        protected abstract void SaveContent(XmlWriter xmlWriter);
        private String MakeDisplayName()
        {
            // A name of exactly 23 characters that passes IsHexString is kept as it is; any other
            // name goes through SplitWords.
            if (this.Name.Length == 23 && this.Name.IsHexString())
            {
                return this.Name;
            }

            return this.Name.SplitWords();
        }
    }
}
