namespace Zalbevan.Tests
{
    using System;
    using System.Threading;

    using Xunit;

    public class PreferenceTests
    {
        [Fact]
        public void AccountLogsInAndOutThroughItsCallbackUrls()
        {
            using var example = new ExampleHost();
            Assert.True(example.Plugin.PluginPreferences.TryGet<PluginPreferenceAccount>("Account", out var account));
            Assert.Equal("zalbevanservice:/Example/_callback//Account/Account/Login", account.LoginUrl);

            example.ExecuteAndWaitForStatus($"url {account.LoginUrl}", PluginStatus.Normal);
            Assert.Equal(Environment.UserName, account.Value);
            Assert.True(example.Plugin.TryGetPluginSetting("Preference.Account.AccessToken", out var token) && token == account.AccessToken && token != null);

            Assert.Equal("Cannot retrieve user from Example account", example.ExecuteAndWaitForStatus($"url {account.LogoutUrl}", PluginStatus.Error).Message);
            Assert.Null(account.Value);
            Assert.True(example.Plugin.TryGetPluginSetting("Preference.Account.AccessToken", out token) && token == null);
        }

        [Fact]
        public void AccountIsStillLoggedInAfterAHostRestart()
        {
            var directory = TestPaths.NewTemporaryDirectory();
            using (var example = new ExampleHost(directory))
            {
                example.Plugin.PluginPreferences.TryGet<PluginPreferenceAccount>("Account", out var account);
                example.ExecuteAndWaitForStatus($"url {account.LoginUrl}", PluginStatus.Normal);
            }

            using (var example = new ExampleHost(directory))
            {
                example.Plugin.PluginPreferences.TryGet<PluginPreferenceAccount>("Account", out var account);
                Assert.Equal(Environment.UserName, account.Value);
                Assert.Equal(new[] { "Preference.Account.AccessToken", "Preference.Account.RefreshToken", "Preference.Account.Username" }, example.Plugin.ListPluginSettings());
            }
        }

        [Fact]
        public void SettingsAreSetListedReadAfterARestartAndDeleted()
        {
            var directory = TestPaths.NewTemporaryDirectory();
            using (var example = new ExampleHost(directory))
            {
                example.Commands.Execute("setting set Example Volume 11");
            }

            using (var example = new ExampleHost(directory))
            {
                Assert.True(example.Plugin.TryGetPluginSetting("Volume", out var value));
                Assert.Equal("11", value);
                Assert.Contains("Volume", example.Plugin.ListPluginSettings());

                example.Commands.Execute("setting delete Example Volume");
                Assert.False(example.Plugin.TryGetPluginSetting("Volume", out _));
            }
        }

        [Fact]
        public void CallbackUrlReachesThePluginsServiceEventsOnce()
        {
            using var example = new ExampleHost();
            var calls = 0;
            using var received = new ManualResetEventSlim();
            UrlCallbackReceivedEventArgs callback = null;
            example.Plugin.ServiceEvents.UrlCallbackReceived += (s, e) =>
            {
                callback = e;
                Interlocked.Increment(ref calls);
                received.Set();
            };

            example.Commands.Execute("url zalbevanservice:/Example/_callback/Orders?id=7");

            Assert.True(received.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal("/Example/_callback/Orders?id=7", callback.PathAndQuery);
            Assert.Equal("?id=7", callback.Uri.Query);
            // The callback is passed on once: a second call would follow the first at once.
            Thread.Sleep(200);
            Assert.Equal(1, calls);
        }
    }
}
