namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Layout 2.0 page that has both default and FN command sets.
    /// </summary>
    public abstract class PluginLayout2FnPage : PluginLayout2Page
    {
        private readonly PluginConfiguration2 pluginConfiguration;
        private readonly PluginLayout2PageItems commandsFn;

        /// <summary>
        /// FN key commands.
        /// </summary>
        public PluginLayout2PageItems CommandsFn => this.commandsFn;

        /// <summary>
        /// Page constructor.
        /// </summary>
        /// <param name="tagName">XML element name of the page.</param>
        /// <param name="itemsCount">Quantity of actions in each command set.</param>
        /// <param name="pluginConfiguration">Plugin configuration that stores the page.</param>
        public PluginLayout2FnPage(String tagName, Int32 itemsCount, PluginConfiguration2 pluginConfiguration)
            : base(tagName, itemsCount)
        {
            this.pluginConfiguration = pluginConfiguration;
            // The base uses the two-argument constructor, so default commands are saved under
            // "actions" and FN commands under "commands_fn".
            this.commandsFn = new PluginLayout2PageItems("commands_fn", itemsCount);
        }

        /// <summary>
        /// Returns the live list, so updates through it change the page directly.
        /// </summary>
        public PluginLayout2PageItems GetPageItems(Boolean isFunctionPressed)
        {
            return isFunctionPressed ? this.commandsFn : this.Commands;
        }

        public override void Clear()
        {
            base.Clear();

            this.CommandsFn.Clear();
            this.AddMissingItems(this.CommandsFn);
        }

        /// <summary>
        /// Saves the whole plugin configuration, not only this page.
        /// </summary>
        public void SaveLocal() => this.pluginConfiguration.SaveLocal();

        /// <summary>
        /// Make sure that the page contains definitions for all default and FN commands.
        /// </summary>
        /// <returns>True when any command definition was added.</returns>
        public override Boolean AddMissingItems()
        {
            var result = base.AddMissingItems();

            // Both lists are padded even when the first one already changed, because | does not
            // short-circuit.
            var resultFn = this.AddMissingItems(this.CommandsFn);

            return result | resultFn;
        }

        protected override void SaveContent(XmlWriter xmlWriter)
        {
            base.SaveContent(xmlWriter);

            this.CommandsFn.Save(xmlWriter);
        }

        public Boolean Load(String xml)
        {
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                // When the page element is missing, Load returns false without touching either
                // list.
                if (!xmlReader.ReadToFollowing(this._tagName))
                {
                    Tracer.Warning("Cannot find " + this._tagName + " Element. ");
                    return false;
                }

                // Only the page's own element is handed on, so each list searches inside this page
                // and not the whole document.
                var pageXml = xmlReader.ReadOuterXml();

                // Reads the default commands first, then the FN commands, each parsing the page
                // XML separately. Their results are not checked: a missing list ends empty while
                // Load still returns true.
                for (var i = 0; i < 2; i++)
                {
                    switch (i)
                    {
                        case 0:
                            this.Commands.Read(pageXml);
                            break;

                        case 1:
                            this.CommandsFn.Read(pageXml);
                            break;
                    }
                }
            }

            return true;
        }
    }
}
