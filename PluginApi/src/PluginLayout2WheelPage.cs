/*
 * Describes a wheel page built from a named template and a table of name-to-value parameters, and
 * writes both into the page's XML element. ModifyParameter changes only names already in the
 * table. Each accepted change raises ParameterModified through Helpers.BeginInvoke.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public class PluginLayout2WheelPage : PluginLayout2Item
    {
        public event EventHandler<WheelPageParameterModifiedEventArgs> ParameterModified;

        public class WheelPageParameterModifiedEventArgs : EventArgs
        {
            private readonly String _parameterName;
            public String ParameterName => this._parameterName;
            public WheelPageParameterModifiedEventArgs(String parameterName)
            {
                this._parameterName = parameterName;
            }
        }

        public String TemplateName => this.templateName;
        public Dictionary<String, String> Parameters => this.parameters;

        private readonly String templateName;
        private readonly Dictionary<String, String> parameters = new Dictionary<String, String>();

        public PluginLayout2WheelPage(String name, String displayName, String templateName, Dictionary<String, String> parameters)
            : base("WheelPage", name, displayName)
        {
            this.templateName = templateName;
            this.Parameters.Clear();
            this.Parameters.AddRange(parameters);
        }

        public void ModifyParameter(String parameterName, String parameterValue)
        {
            // Unknown names are logged and dropped rather than added, so this method never creates
            // a new parameter.
            if (this.Parameters.ContainsKey(parameterName))
            {
                this.Parameters[parameterName] = parameterValue;
                ModifiedHandler(parameterName);
            }
            else
            {
                Tracer.Warning($"Parameter '{parameterName}' does not exist in the plugin configuration (value: '{parameterValue}')");
            }
        }

        protected override void SaveContent(XmlWriter xmlWriter)
        {
            // The template name goes on the page element as a type attribute. The Parameters
            // element is written only when at least one parameter exists, with one Parameter child
            // per entry holding its name and value.
            xmlWriter.WriteAttributeString("type", this.TemplateName);

            if (this.Parameters.Count > 0)
            {
                xmlWriter.WriteStartElement("Parameters");

                foreach (var parameter in this.Parameters)
                {
                    xmlWriter.WriteStartElement("Parameter");

                    xmlWriter.WriteAttributeString("name", parameter.Key);

                    xmlWriter.WriteAttributeString("value", parameter.Value);

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        private void ModifiedHandler(String parameterName)
        {
            // The delegate is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null reference.
            var handler = this.ParameterModified;

            if (handler is not null)
            {
                Helpers.BeginInvoke(handler, this, new WheelPageParameterModifiedEventArgs(parameterName));
            }
        }
    }
}
