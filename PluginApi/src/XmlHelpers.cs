/*
 * Supplies XmlWriter settings for unindented XML that close the underlying output when the writer
 * closes.
 */
namespace Zalbevan
{
    using System.Xml;

    public static class XmlHelpers
    {
        public static XmlWriterSettings GetXmlWriterSettings()
            => new XmlWriterSettings
            {
                CloseOutput = true,
                Indent = false,
                IndentChars = ""
            };
    }
}
