namespace Zalbevan.Example.Browser
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The example browser-extension plugin: the host relays the messages of its browser
    /// extension to it, and it answers each "pageOpened" message (parameter "url") with a
    /// "pageCount" message that counts the pages opened on that site.
    /// </summary>
    public class ExampleBrowserPlugin : WebExtensionPlugin
    {
        private readonly DictionaryNoCase<Int32> _pageCounts = new DictionaryNoCase<Int32>();

        public ExampleBrowserPlugin()
            : base("Browser")
        {
        }

        public override Boolean HasNoApplication => true;

        public override Boolean UsesApplicationApiOnly => true;

        protected override void OnBrowserMessageReceived(WebExtensionMessage message)
        {
            if (message.Name != "pageOpened" || !Uri.TryCreate(message.Parameters.GetValueOrDefault("url"), UriKind.Absolute, out var url))
            {
                this.Log.Warning($"Browser message '{message.Name}' not handled");
                return;
            }

            this._pageCounts[url.Host] = this._pageCounts.GetValueOrDefault(url.Host) + 1;
            var reply = new WebExtensionMessage("pageCount");
            reply.Parameters["site"] = url.Host;
            reply.Parameters["count"] = this._pageCounts[url.Host].ToString();
            this.SendBrowserMessage(reply);
        }
    }
}
