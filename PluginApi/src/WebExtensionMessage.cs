/*
 * Carries a named message with string parameters between a web extension and a plugin.
 * WebExtensionPlugin refuses to send a message whose Name is null or empty.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    public class WebExtensionMessage
    {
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

        /// <summary>
        /// The dictionary is created with each message and is never replaced. Its keys are compared
        /// with OrdinalIgnoreCase, so "Id" and "id" refer to the same entry.
        /// </summary>
        public Dictionary<string, string> Parameters
        {
            get
            {
                return this.m_parameters;
            }
        }

        public WebExtensionMessage()
        {
        }

        public WebExtensionMessage(string name)
        {
            this.Name = name;
        }

        private string m_name;

        private readonly Dictionary<string, string> m_parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
