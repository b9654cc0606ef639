/*
 * Carries the event channels between one plugin and its host, tied to the plugin name given at
 * construction. Each event keeps its delegate in a private field and updates it with a lock-free
 * compare-and-swap loop, so concurrent subscriptions are not lost. Raising an event copies that
 * field to a local and hands it to Helpers.BeginInvoke only when someone is subscribed.
 * GetOnlineFileContent is the one public trigger: it raises a private request event carrying the
 * plugin name and file name, while GetCallbackUrlBase builds the plugin's callback address from
 * the same name.
 */
namespace Zalbevan
{
    using System;
    using System.Threading;

    public class PluginServiceEvents
    {
        /// <summary>
        /// Set once in the constructor, then copied into every file content request and into the
        /// callback URL base.
        /// </summary>
        private readonly String _pluginName;

        /// <summary>
        /// Backing delegate for UrlCallbackReceived; null means there are no subscribers.
        /// </summary>
        private EventHandler<UrlCallbackReceivedEventArgs> UrlCallbackReceivedHandler;
        public event EventHandler<UrlCallbackReceivedEventArgs> UrlCallbackReceived
        {
            add
            {
                EventHandler<UrlCallbackReceivedEventArgs> _original;
                EventHandler<UrlCallbackReceivedEventArgs> _current;
                _current = this.UrlCallbackReceivedHandler;
                // Delegates are immutable, so Combine builds a new list, and CompareExchange
                // stores it only if the field still holds _original. If another thread changed the
                // field in the meantime, CompareExchange returns that newer value, the loop
                // condition fails, and the combine is retried on it. For example, two threads both
                // read A; thread one stores A+B; thread two's swap then sees A+B instead of A and
                // retries, giving A+B+C.
                do
                {
                    _original = _current;
                    _current = Interlocked.CompareExchange(ref this.UrlCallbackReceivedHandler, (EventHandler<UrlCallbackReceivedEventArgs>)Delegate.Combine(_original, value), _original);
                }
                while (_current != _original);
            }
            remove
            {
                EventHandler<UrlCallbackReceivedEventArgs> _original;
                EventHandler<UrlCallbackReceivedEventArgs> _current;
                _current = this.UrlCallbackReceivedHandler;
                // Uses the same retry loop as add; Delegate.Remove drops the last matching entry,
                // and removing a handler that isn't subscribed leaves the list unchanged.
                do
                {
                    _original = _current;
                    _current = Interlocked.CompareExchange(ref this.UrlCallbackReceivedHandler, (EventHandler<UrlCallbackReceivedEventArgs>)Delegate.Remove(_original, value), _original);
                }
                while (_current != _original);
            }
        }

        private void InvokeUrlCallbackReceivedEvent(UrlCallbackReceivedEventArgs e)
        {
            // The field is read once into a local, so a concurrent unsubscribe can't turn it null
            // between the check and the call.
            var handler = this.UrlCallbackReceivedHandler;
            if (handler != null)
            {
                Helpers.BeginInvoke(handler, this, e);
            }
        }

        /// <summary>
        /// The remaining three events repeat the pattern of UrlCallbackReceived: a backing field,
        /// the retry loop, and a null-checked raise.
        /// </summary>
        private EventHandler<OpenExternalEditorRequestReceivedEventArgs> OpenExternalEditorRequestReceivedHandler;
        public event EventHandler<OpenExternalEditorRequestReceivedEventArgs> OpenExternalEditorRequestReceived
        {
            add
            {
                EventHandler<OpenExternalEditorRequestReceivedEventArgs> _original;
                EventHandler<OpenExternalEditorRequestReceivedEventArgs> _current;
                _current = this.OpenExternalEditorRequestReceivedHandler;
                do
                {
                    _original = _current;
                    _current = Interlocked.CompareExchange(ref this.OpenExternalEditorRequestReceivedHandler, (EventHandler<OpenExternalEditorRequestReceivedEventArgs>)Delegate.Combine(_original, value), _original);
                }
                while (_current != _original);
            }
            remove
            {
                EventHandler<OpenExternalEditorRequestReceivedEventArgs> _original;
                EventHandler<OpenExternalEditorRequestReceivedEventArgs> _current;
                _current = this.OpenExternalEditorRequestReceivedHandler;
                do
                {
                    _original = _current;
                    _current = Interlocked.CompareExchange(ref this.OpenExternalEditorRequestReceivedHandler, (EventHandler<OpenExternalEditorRequestReceivedEventArgs>)Delegate.Remove(_original, value), _original);
                }
                while (_current != _original);
            }
        }

        private void InvokeOpenExternalEditorRequestReceivedEvent(OpenExternalEditorRequestReceivedEventArgs e)
        {
            var handler = this.OpenExternalEditorRequestReceivedHandler;
            if (handler != null)
            {
                Helpers.BeginInvoke(handler, this, e);
            }
        }

        private EventHandler<GetOnlineFileContentEventArgs> GetOnlineFileContentRequestHandler;
        /// <summary>
        /// This event is private, so only code inside this class can subscribe or unsubscribe;
        /// GetOnlineFileContent is what raises it.
        /// </summary>
        private event EventHandler<GetOnlineFileContentEventArgs> GetOnlineFileContentRequest
        {
            add
            {
                EventHandler<GetOnlineFileContentEventArgs> _original;
                EventHandler<GetOnlineFileContentEventArgs> _current;
                _current = this.GetOnlineFileContentRequestHandler;
                do
                {
                    _original = _current;
                    _current = Interlocked.CompareExchange(ref this.GetOnlineFileContentRequestHandler, (EventHandler<GetOnlineFileContentEventArgs>)Delegate.Combine(_original, value), _original);
                }
                while (_current != _original);
            }
            remove
            {
                EventHandler<GetOnlineFileContentEventArgs> _original;
                EventHandler<GetOnlineFileContentEventArgs> _current;
                _current = this.GetOnlineFileContentRequestHandler;
                do
                {
                    _original = _current;
                    _current = Interlocked.CompareExchange(ref this.GetOnlineFileContentRequestHandler, (EventHandler<GetOnlineFileContentEventArgs>)Delegate.Remove(_original, value), _original);
                }
                while (_current != _original);
            }
        }

        public void GetOnlineFileContent(String fileName)
        {
            // With no subscriber, the request is dropped silently and nothing is raised.
            var handler = this.GetOnlineFileContentRequestHandler;
            if (handler != null)
            {
                Helpers.BeginInvoke(handler, this, new GetOnlineFileContentEventArgs(this._pluginName, fileName));
            }
        }

        private EventHandler<OnlineFileContentReceivedEventArgs> OnlineFileContentReceivedHandler;
        public event EventHandler<OnlineFileContentReceivedEventArgs> OnlineFileContentReceived
        {
            add
            {
                EventHandler<OnlineFileContentReceivedEventArgs> _original;
                EventHandler<OnlineFileContentReceivedEventArgs> _current;
                _current = this.OnlineFileContentReceivedHandler;
                do
                {
                    _original = _current;
                    _current = Interlocked.CompareExchange(ref this.OnlineFileContentReceivedHandler, (EventHandler<OnlineFileContentReceivedEventArgs>)Delegate.Combine(_original, value), _original);
                }
                while (_current != _original);
            }
            remove
            {
                EventHandler<OnlineFileContentReceivedEventArgs> _original;
                EventHandler<OnlineFileContentReceivedEventArgs> _current;
                _current = this.OnlineFileContentReceivedHandler;
                do
                {
                    _original = _current;
                    _current = Interlocked.CompareExchange(ref this.OnlineFileContentReceivedHandler, (EventHandler<OnlineFileContentReceivedEventArgs>)Delegate.Remove(_original, value), _original);
                }
                while (_current != _original);
            }
        }

        private void InvokeOnlineFileContentReceivedEvent(OnlineFileContentReceivedEventArgs e)
        {
            var handler = this.OnlineFileContentReceivedHandler;
            if (handler != null)
            {
                Helpers.BeginInvoke(handler, this, e);
            }
        }

        public PluginServiceEvents(string pluginName)
            => this._pluginName = pluginName;

        /// <summary>
        /// For the plugin name "Demo" this gives "zalbevanservice:/Demo/_callback/". The name is
        /// inserted as is, so a '/' in it adds a path segment.
        /// </summary>
        public string GetCallbackUrlBase() => "zalbevanservice:/" + this._pluginName + "/_callback/";
    }
}
