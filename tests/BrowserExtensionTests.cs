namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Xunit;

    using Zalbevan.Host;

    public class BrowserExtensionTests
    {
        [Fact]
        public void HostRelaysBrowserMessagesAndThePluginAnswers()
        {
            var host = new PluginHost(TestPaths.NewTemporaryDirectory(), Path.Combine(TestPaths.NewTemporaryDirectory(), "settings.json"));
            try
            {
                // The example browser-extension plugin is built beside the example plugin.
                Assert.True(host.LoadPlugin(TestPaths.ExamplePackageDirectory.Replace("ExamplePlugin", "ExampleBrowserPlugin")));
                var plugin = (WebExtensionPlugin)host.GetPlugin("ExampleBrowser").Plugin;
                Assert.False(plugin.IsWebExtensionConnected);
                Assert.False(plugin.SendBrowserMessage(new WebExtensionMessage("unheard")));

                var sent = new List<WebExtensionMessageEventArgs>();
                plugin.BrowserMessageSent += (s, e) => sent.Add(e);
                BrowserCommands.Relay(host, new[] { "ExampleBrowser", "pageOpened", "url=https://example.org/a" });
                BrowserCommands.Relay(host, new[] { "ExampleBrowser", "pageOpened", "URL=https://example.org/b?x=1" });
                BrowserCommands.Relay(host, new[] { "ExampleBrowser", "tabClosed" });

                Assert.Equal(2, sent.Count);
                Assert.Equal("ExampleBrowser", sent[1].PluginName);
                Assert.Equal("pageCount", sent[1].Message.Name);
                Assert.Equal("2", sent[1].Message.Parameters["count"]);
                Assert.Equal("WebExtensions@@Browser", WebExtensionPlugin.GetChannelName(plugin.BrowserName));
            }
            finally
            {
                host.UnloadAll();
            }
        }
    }
}
