/*
 * Connects a plugin to a browser web extension. Outgoing messages go to whoever subscribes to
 * BrowserMessageSent, and the plugin counts as connected whenever such a subscriber exists.
 * Incoming messages enter through ReceiveBrowserMessage and reach subclasses through the
 * OnBrowserMessageReceived hook. GetChannelName builds a channel name from a browser name.
 */
namespace Zalbevan
{
    using System;
    using System.ComponentModel;

    public abstract class WebExtensionPlugin : Plugin
    {
        public event EventHandler<WebExtensionMessageEventArgs> BrowserMessageSent;

        public string BrowserName
        {
            get
            {
                return this.m_browserName;
            }
        }

        public bool IsWebExtensionConnected
        {
            get
            {
                return this.BrowserMessageSent != null;
            }
        }

        protected WebExtensionPlugin(string browserName)
        {
            this.m_browserName = browserName;
        }

        protected override void LoadConfiguration()
        {
        }

        /// <summary>
        /// This is hidden from editor completion; it only forwards to the overridable hook.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ReceiveBrowserMessage(WebExtensionMessage message)
        {
            this.OnBrowserMessageReceived(message);
        }

        public bool SendBrowserMessage(WebExtensionMessage message)
        {
            if (message == null || string.IsNullOrEmpty(message.Name))
            {
                return false;
            }
            // The event is copied to a local first, so a handler removed after the null check
            // cannot cause a null call. Handlers run synchronously and get the plugin's Name, and
            // a true result only means that at least one subscriber was present.
            EventHandler<WebExtensionMessageEventArgs> browserMessageSent = this.BrowserMessageSent;
            if (browserMessageSent == null)
            {
                return false;
            }
            browserMessageSent(this, new WebExtensionMessageEventArgs(this.Name, message));
            return true;
        }

        protected virtual void OnBrowserMessageReceived(WebExtensionMessage message)
        {
        }

        public static string GetChannelName(string browserName)
        {
            return "WebExtensions@@" + browserName;
        }

        private readonly string m_browserName;
    }
}
