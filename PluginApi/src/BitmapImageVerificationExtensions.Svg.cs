namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// The SVG part of the image checks: whether text that looks like markup really is an SVG
    /// document.
    /// </summary>
    public static partial class BitmapImageVerificationExtensions
    {
        /// <summary>
        /// Reads the bytes as XML up to the first element and compares its local name with the SVG
        /// tag name, ignoring case and namespace. A document type declaration is skipped, never
        /// resolved; bytes that are not well-formed up to that element give false.
        /// </summary>
        private static Boolean HasSvgRootElement(Byte[] bytes)
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true,
            };

            try
            {
                using (var stream = new MemoryStream(bytes, false))
                using (var reader = XmlReader.Create(stream, settings))
                {
                    return reader.MoveToContent() == XmlNodeType.Element
                        && reader.LocalName.EqualsNoCase(Constants.SvgTagName);
                }
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
