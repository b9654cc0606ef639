/*
 * Links a plugin preference to a user account through URL callbacks and keeps the login state in
 * saved settings. Load builds a login URL and a logout URL from the service's callback base and
 * this preference's name, and listens for callbacks. When a callback matches one of them, it
 * raises LoginRequested or LogoutRequested so the plugin can run its own sign-in or sign-out. The
 * plugin then calls ReportLogin or ReportLogout. Each of these saves the user name and tokens and
 * sets the plugin status. Unload saves the tokens again and stops listening.
 */
namespace Zalbevan
{
    using System;

    public class PluginPreferenceAccount : PluginPreference
    {
        public string AccessToken
        {
            get
            {
                return this.m_accessToken;
            }
            set
            {
                this.m_accessToken = value;
            }
        }

        public string RefreshToken
        {
            get
            {
                return this.m_refreshToken;
            }
            set
            {
                this.m_refreshToken = value;
            }
        }

        public string LoginUrl
        {
            get
            {
                return this.m_loginUrl;
            }
            // Only Load assigns this, because the URL depends on the callback base and the
            // preference name being known.
            private set
            {
                this.m_loginUrl = value;
            }
        }

        public string LoginUrlTitle
        {
            get
            {
                return this.m_loginUrlTitle;
            }
            set
            {
                this.m_loginUrlTitle = value;
            }
        }

        public string LogoutUrl
        {
            get
            {
                return this.m_logoutUrl;
            }
            private set
            {
                this.m_logoutUrl = value;
            }
        }

        public string LogoutUrlTitle
        {
            get
            {
                return this.m_logoutUrlTitle;
            }
            set
            {
                this.m_logoutUrlTitle = value;
            }
        }

        /// <summary>
        /// Starts false, since the name-only constructor never sets it; only a definition with
        /// HasLogout given turns it on.
        /// </summary>
        public bool HasLogout
        {
            get
            {
                return this.m_hasLogout;
            }
            set
            {
                this.m_hasLogout = value;
            }
        }

        /// <summary>
        /// When non-empty, ReportLogout uses this as the error text instead of the default message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this.m_errorMessage;
            }
            set
            {
                this.m_errorMessage = value;
            }
        }

        public event EventHandler<EventArgs> LoginRequested;

        public event EventHandler<EventArgs> LogoutRequested;

        /// <summary>
        /// These defaults hold unless the definition constructor overrides them with a non-null,
        /// non-empty value.
        /// </summary>
        public PluginPreferenceAccount(string name) : base(PluginPreferenceType.Account, name)
        {
            this.DisplayName = "Account";
            this.IsRequired = true;
            this.LoginUrlTitle = "Login";
            this.LogoutUrlTitle = "Logout";
        }

        /// <summary>
        /// The definition passes through CheckNullArgument before its Name is read, so the chained
        /// constructor sets the defaults first. Each line below keeps that default when the
        /// definition value is null or empty. For example, a null IsRequired leaves it true and an
        /// empty LoginUrlTitle leaves "Login".
        /// </summary>
        internal PluginPreferenceAccount(PluginPreferenceAccountDefinition definition) : this(definition.CheckNullArgument("definition").Name)
        {
            this.IsRequired = definition.IsRequired ?? this.IsRequired;
            this.HasLogout = definition.HasLogout ?? this.HasLogout;
            this.DisplayName = (string.IsNullOrEmpty(definition.DisplayName) ? this.DisplayName : definition.DisplayName);
            this.LoginUrlTitle = (string.IsNullOrEmpty(definition.LoginUrlTitle) ? this.LoginUrlTitle : definition.LoginUrlTitle);
            this.LogoutUrlTitle = (string.IsNullOrEmpty(definition.LogoutUrlTitle) ? this.LogoutUrlTitle : definition.LogoutUrlTitle);
        }

        /// <summary>
        /// A null userName is stored as "", so the Value of a logged-in account is a string even
        /// when no name was given. The settings are saved before the plugin status changes to
        /// Normal.
        /// </summary>
        public void ReportLogin(string userName, string accessToken, string refreshToken)
        {
            this.Value = (userName ?? "");
            this.AccessToken = accessToken;
            this.RefreshToken = refreshToken;
            this.SaveSettings();
            this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, null, null, null);
        }

        /// <summary>
        /// For example, with an empty ErrorMessage and DisplayName "Account", the plugin reports
        /// Error with "Cannot retrieve user from Account".
        /// </summary>
        public void ReportLogout()
        {
            base.Value = null;
            this.AccessToken = null;
            this.RefreshToken = null;
            this.SaveSettings();
            string message;
            if (string.IsNullOrEmpty(this.ErrorMessage))
            {
                message = "Cannot retrieve user from " + this.DisplayName;
            }
            else
            {
                message = this.ErrorMessage;
            }
            this.Plugin.OnPluginStatusChanged(PluginStatus.Error, message, null, null);
        }

        /// <summary>
        /// Value is read with "as string", so a Value that is not a string is saved as null under
        /// "Username".
        /// </summary>
        private void SaveSettings()
        {
            this.SaveSetting("Username", this.Value as string);
            this.SaveSetting("AccessToken", this.AccessToken);
            this.SaveSetting("RefreshToken", this.RefreshToken);
        }

        protected override void Load()
        {
            // For a callback base B and a preference named "main", this gives B/Account/main, then
            // B/Account/main/Login and B/Account/main/Logout.
            string callbackUrlBase = this.Plugin.ServiceEvents.GetCallbackUrlBase() + "/Account/" + this.Name;
            this.LoginUrl = callbackUrlBase + "/Login";
            this.LogoutUrl = callbackUrlBase + "/Logout";
            this.Plugin.ServiceEvents.UrlCallbackReceived += this.OnUrlCallbackReceived;
            // These read back the keys that SaveSettings writes, so a login survives a reload of
            // the plugin.
            base.Value = this.RestoreSetting("Username", null);
            this.AccessToken = this.RestoreSetting("AccessToken", null);
            this.RefreshToken = this.RestoreSetting("RefreshToken", null);
        }

        protected override void Unload()
        {
            // Username is not written here; only SaveSettings, run by ReportLogin and
            // ReportLogout, persists it.
            this.SaveSetting("AccessToken", this.AccessToken);
            this.SaveSetting("RefreshToken", this.RefreshToken);
            this.Plugin.ServiceEvents.UrlCallbackReceived -= this.OnUrlCallbackReceived;
        }

        /// <summary>
        /// The URI is compared with the login URL first, through EqualsNoCase. A login match that
        /// has no handler does nothing and never falls through to the logout check.
        /// </summary>
        private void OnUrlCallbackReceived(object sender, UrlCallbackReceivedEventArgs eventArgs)
        {
            if (eventArgs.Uri.AbsoluteUri.EqualsNoCase(this.LoginUrl))
            {
                if (this.LoginRequested != null)
                {
                    // BeginInvoke starts the handlers asynchronously, so the callback returns
                    // without waiting for the login to finish.
                    this.LoginRequested.BeginInvoke(sender, EventArgs.Empty);
                }
            }
            else if (eventArgs.Uri.AbsoluteUri.EqualsNoCase(this.LogoutUrl) && this.LogoutRequested != null)
            {
                this.LogoutRequested.BeginInvoke(sender, EventArgs.Empty);
            }
        }

        private string m_accessToken;

        private string m_refreshToken;

        private string m_loginUrl;

        private string m_loginUrlTitle;

        private string m_logoutUrl;

        private string m_logoutUrlTitle;

        private bool m_hasLogout;

        private string m_errorMessage;
    }
}
