/*
 * Holds optional settings for building an account preference. The internal PluginPreferenceAccount
 * constructor reads them, and any null or empty value keeps the account's default.
 */
namespace Zalbevan
{
    public class PluginPreferenceAccountDefinition
    {
        /// <summary>
        /// This is passed to the account preference's name constructor. The collection uses the
        /// name for case-insensitive-by-EqualsNoCase lookups and duplicate checks.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_name;
            }
            set
            {
                this.m_name = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.m_displayName;
            }
            set
            {
                this.m_displayName = value;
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
        /// This is nullable so that leaving it unset keeps the account's default of true, while
        /// false can still be given explicitly.
        /// </summary>
        public bool? IsRequired
        {
            get
            {
                return this.m_isRequired;
            }
            set
            {
                this.m_isRequired = value;
            }
        }

        /// <summary>
        /// When null, the account keeps its own default for HasLogout, which is false.
        /// </summary>
        public bool? HasLogout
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

        private string m_name;

        private string m_displayName;

        private string m_loginUrlTitle;

        private string m_logoutUrlTitle;

        private bool? m_isRequired;

        private bool? m_hasLogout;
    }
}
