namespace Zalbevan
{
    using System;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// Typed attribute reading and optional attribute writing for the plugin XML files.
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// Separates the entries of a list-valued attribute, such as the controls of an action,
        /// "Code1,Code2". It is the comma that MessageDefinitions and PluginData split those lists
        /// on.
        /// </summary>
        public const Char NameValueSeparator = ',';

        /// <summary>
        /// A missing attribute, or text that is not "true" or "false" in any case, gives the
        /// default.
        /// </summary>
        public static Boolean GetAttribute(this XmlReader xmlReader, String name, Boolean defaultValue)
            => Boolean.TryParse(xmlReader.GetAttribute(name), out var value) ? value : defaultValue;

        /// <summary>
        /// A missing attribute, or text that is not a decimal UInt32, gives the default.
        /// </summary>
        public static UInt32 GetAttribute(this XmlReader xmlReader, String name, UInt32 defaultValue)
            => UInt32.TryParse(xmlReader.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        /// <summary>
        /// Writes the attribute only when the value is neither null nor empty, so optional values
        /// leave no empty attribute behind.
        /// </summary>
        public static void WriteAttributeStringIfNotEmpty(this XmlWriter xmlWriter, String name, String value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                xmlWriter.WriteAttributeString(name, value);
            }
        }
    }
}
