namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// The example plugin's login account. Its sign-in page (which this example has none of) ends
    /// on the account's callback URLs, and the account then reports the login or the logout.
    /// </summary>
    public class ExampleAccount : PluginPreferenceAccount
    {
        public ExampleAccount()
            : base("Account")
        {
            this.DisplayName = "Example account";
            this.HasLogout = true;
            this.LoginRequested += (s, e) => this.ReportLogin(Environment.UserName, Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));
            this.LogoutRequested += (s, e) => this.ReportLogout();
        }
    }
}
