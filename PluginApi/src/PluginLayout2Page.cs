namespace Zalbevan
{
    using System;
    using System.Xml;

    /// <summary>
    /// Layout 2.0 page.
    /// </summary>
    public abstract class PluginLayout2Page : PluginLayout2Item
    {
        private readonly Int32 itemsCount;
        private readonly PluginLayout2PageItems commands;

        /// <summary>
        /// Quantity of action that can be assigned to the page.
        /// </summary>
        public Int32 ItemsCount => this.itemsCount;

        /// <summary>
        /// The actions assigned to the page.
        /// </summary>
        public PluginLayout2PageItems Commands => this.commands;

        /// <summary>
        /// Page constructor.
        /// </summary>
        /// <param name="tagName">XML element name of the page.</param>
        /// <param name="itemsCount">Quantity of actions on the page.</param>
        public PluginLayout2Page(string tagName, Int32 itemsCount)
            : base(tagName)
        {
            this.itemsCount = itemsCount;
            // This constructor stores commands under "actions" and the named one under "commands",
            // so the two page kinds use different element names for their command list.
            this.commands = new PluginLayout2PageItems("actions", itemsCount);
        }

        /// <summary>
        /// Page constructor.
        /// </summary>
        /// <param name="tagName">XML element name of the page.</param>
        /// <param name="itemsCount">Quantity of actions on the page.</param>
        /// <param name="name">Name of the page.</param>
        /// <param name="displayName">Display name of the page.</param>
        public PluginLayout2Page(string tagName, Int32 itemsCount, string name, string displayName)
            : base(tagName, name, displayName)
        {
            this.itemsCount = itemsCount;
            this.commands = new PluginLayout2PageItems("commands", itemsCount);
        }

        /// <summary>
        /// Clear leaves ItemsCount empty (null) slots, not an empty list.
        /// </summary>
        public virtual void Clear()
        {
            this.Commands.Clear();
            this.AddMissingItems(this.Commands);
        }

        /// <summary>
        /// Pads up to ItemsCount and never trims. Returns true only when a slot was added.
        /// </summary>
        protected Boolean AddMissingItems(PluginLayout2PageItems pageItems)
        {
            var result = false;
            while (pageItems.Count < this.ItemsCount)
            {
                pageItems.Add(null);
                result = true;
            }

            return result;
        }

        public override Boolean AddMissingItems() => this.AddMissingItems(this.Commands);

        /// <summary>
        /// Only the command list is written here. Subclasses append their own lists after it.
        /// </summary>
        protected override void SaveContent(XmlWriter xmlWriter)
        {
            this.Commands.Save(xmlWriter);
        }
    }
}
