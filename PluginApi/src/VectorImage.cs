/*
 * Loads SVG markup into an XML document, recolors it and renders it to a PNG-backed BitmapImage.
 * Colors are found in three places: element attributes named in AttributeNames, name:value entries
 * inside style attributes, and declarations inside style elements. Each hit is wrapped in a
 * ColorData that records where it came from, so that it can be written back. The enumerators are
 * lazy and walk those sources in that fixed order, so checks can stop at the first mismatch. Load
 * must succeed before any other member is used, and the recoloring and sizing methods edit the
 * loaded document in place, so later calls see earlier changes.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    using SkiaSharp;
    using Svg.Skia;

    public class VectorImage
    {
        /// <summary>
        /// Parsed document that every other member reads and edits; it is null until a Load call
        /// parses markup.
        /// </summary>
        private XDocument svgImage;

        /// <summary>
        /// Marks which kind of location a color came from. Each ColorData carries exactly one of
        /// these values, and ReplaceImageColor compares them with equality rather than bit tests.
        /// </summary>
        [Flags]
        private enum ColorElementType
        {
            None = 0,
            AttributeValue = 1,
            InlineStyle = 1 << 1,
            StaticStyleTag = 1 << 2
        }

        /// <summary>
        /// Attribute names checked on every element of the document.
        /// </summary>
        private static readonly String[] AttributeNames = new String[] { Constants.WhiteHex, Constants.BlackHex };

        /// <summary>
        /// Property names looked for inside style attributes.
        /// </summary>
        private static readonly String[] StyleNames = new String[] { Constants.WhiteHex, Constants.BlackHex };

        /// <summary>
        /// Property names accepted inside style elements; this list has one more entry than the
        /// other two.
        /// </summary>
        private static readonly String[] StyleTagAttributeNames = new String[] { Constants.WhiteHex, Constants.BlackHex, Constants.Transparent };

        public VectorImage() { }

        public Boolean Load(String xml)
        {
            try
            {
                this.svgImage = XDocument.Parse(xml);
                // Only the root's local name is checked, case-insensitively. On a mismatch the
                // parsed document stays assigned even though false is returned.
                if (!this.svgImage.Root.Name.LocalName.EqualsNoCase(Constants.SvgTagName))
                {
                    Tracer.Error("Wrong type of element format");
                    return false;
                }
                return true;
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, "Failed to create document");
                return false;
            }
        }

        public Boolean Load(BitmapImage bitmapImage)
        {
            try
            {
                // Anything other than a bitmap flagged as a vector image is rejected without
                // logging.
                if (bitmapImage == null || bitmapImage.IsVectorImage != true)
                {
                    return false;
                }
                var data = bitmapImage.ToArray();
                // The image bytes are read as UTF-8 SVG text and passed through the string
                // overload, so the same root check applies.
                var xmlString = Encoding.UTF8.GetString(data);
                return this.Load(xmlString);
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, $"Failed to create document from image");
                return false;
            }
        }

        public override String ToString()
        {
            // Formatting is disabled so the markup comes out compact; this text feeds both Base64
            // output and rendering.
            return this.svgImage.ToString(SaveOptions.DisableFormatting);
        }

        public String ToBase64String()
        {
            return Encoding.UTF8.GetBytes(this.ToString()).ToBase64String();
        }

        public BitmapImage ToBitmap(Int32 width, Int32 height, BitmapColor bitmapColor)
        {
            // The recoloring edits the stored document before sizing, so the color change persists
            // after this call. Its false result is ignored, and the image then renders in its
            // existing colors.
            this.ReplaceForegroundColor(bitmapColor);
            return this.ToBitmap(width, height);
        }

        public BitmapImage ToBitmap(Int32 width, Int32 height)
        {
            // Width and height are written onto the root so the rendered picture takes that size;
            // the scale factors of 1.0 below keep it at those pixels.
            this.SetImageSize(width, height);

            var svgText = this.ToString();
            using (var svgDoc = new SKSvg())
            {
                // A null result means the markup could not be turned into a picture, and the
                // caller gets null instead of an image.
                if (svgDoc.FromSvg(svgText) == null)
                {
                    return null;
                }

                using (var output = new MemoryStream())
                {
                    // The picture is encoded to PNG over a transparent background with
                    // premultiplied alpha; the returned success flag is discarded.
                    _ = svgDoc.Picture.ToImage(
                        output,
                        SKColors.Transparent,
                        SKEncodedImageFormat.Png,
                        Constants.PngEncoderQuality,
                        1.0f, 1.0f,
                        SKImageInfo.PlatformColorType,
                        SKAlphaType.Premul,
                        null);

                    return output.ToArray().ToImage();
                }
            }
        }

        public void SetImageSize(Int32 width, Int32 height)
        {
            try
            {
                var rootElement = this.svgImage.Root;

                SetSizeAttribute(Constants.ImageWidthAttributeName, width);
                SetSizeAttribute(Constants.ImageHeightAttributeName, height);

                // Values are written as plain integer text, adding the attribute or replacing any
                // existing value. For example, a width of 64 becomes "64".
                void SetSizeAttribute(String attributeName, Int32 value)
                {
                    rootElement.SetAttributeValue(attributeName, value.ToString());
                }
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, "SetImageSize fails");
            }
        }

        public Boolean ReplaceForegroundColor(BitmapColor bitmapColor)
        {
            // Multi-colored images are left unchanged. When no parseable color exists, oldColor
            // stays Invalid, and the root gets a color attribute instead of per-element edits.
            if (!this.IsSingleColorImage(out var oldColor))
            {
                return false;
            }
            return (!oldColor.IsValid())
                ? this.ForceImageColor(bitmapColor)
                : this.ReplaceImageColor(oldColor, bitmapColor);
        }

        public Boolean IsSingleColorImage(out BitmapColor singleColor)
        {
            // An image with no parseable color returns true with singleColor still Invalid, which
            // ReplaceForegroundColor treats as the case for forcing a color.
            singleColor = BitmapColor.Invalid;

            try
            {
                foreach (var colorValue in this.EnumerateColors())
                {
                    // Values that BitmapColor cannot parse are ignored rather than counted as
                    // another color.
                    if (!BitmapColor.TryParse(colorValue, out var color))
                    {
                        continue;
                    }

                    if (!singleColor.IsValid())
                    {
                        singleColor = color;
                    }
                    else if (singleColor.ARGB != color.ARGB)
                    {
                        // Two values that differ in any ARGB channel end the scan at once, so the
                        // rest of the lazy enumeration is never evaluated.
                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, "IsSingleColorImage fails");
            }

            return true;
        }

        public Boolean TryGetFirstImageColor(out BitmapColor color)
        {
            color = BitmapColor.Invalid;

            try
            {
                // Which color counts as first follows EnumerateColorData: attribute sources first,
                // then inline styles, then style elements.
                foreach (var colorValue in this.EnumerateColors())
                {
                    if (!BitmapColor.TryParse(colorValue, out color))
                    {
                        continue;
                    }
                    if (!color.IsValid())
                    {
                        continue;
                    }
                    return true;
                }
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, "TryGetFirstImageColor fails");
            }
            return false;
        }

        public Boolean ReplaceImageColor(BitmapColor oldColor, BitmapColor newColor)
        {
            try
            {
                // The replacement is formatted once as # followed by RGB hex, so any alpha in
                // newColor is dropped.
                var colorString = ToColorString(newColor);
                foreach (var colorData in this.EnumerateColorData())
                {
                    if (!BitmapColor.TryParse(colorData.ColorString, out var color))
                    {
                        continue;
                    }

                    if (!color.IsValid())
                    {
                        continue;
                    }

                    if (!color.Equals(oldColor))
                    {
                        continue;
                    }

                    // Plain attributes are overwritten in place.
                    if (ColorElementType.AttributeValue == colorData.ElementType)
                    {
                        colorData.Element.SetAttributeValue(colorData.AttributeName, colorString);
                        continue;
                    }

                    if (ColorElementType.InlineStyle == colorData.ElementType)
                    {
                        // The styles array is shared by every ColorData yielded for the same
                        // element and style name, so each edit builds on earlier ones. The
                        // attribute is rebuilt from the whole array with a trailing separator.
                        // Entries that were skipped, such as ones with extra colons, are kept as
                        // they are, while the edited entry loses its original spacing.
                        colorData.Styles[colorData.StyleIndex] = $"{colorData.StyleName}:{colorString}";
                        var attributeValue = $"{String.Join(Constants.AttributeSeparator, colorData.Styles)}{Constants.AttributeSeparator}";
                        colorData.Element.SetAttributeValue(Constants.StyleAttributeName, attributeValue);
                        continue;
                    }

                    if (ColorElementType.StaticStyleTag == colorData.ElementType)
                    {
                        // Each match rewrites the text of every style element in the document, not
                        // only the one it came from. The full matched text is swapped for
                        // name:color, so identical declarations elsewhere change too.
                        foreach (var descendant in this.svgImage.Descendants().Where(x => x.Name.LocalName.EqualsNoCase(Constants.StyleTagName)))
                        {            
                            var elementValue = descendant?.Value;

                            var attributeValuePair = $"{colorData.AttributeName}:{colorString}";
                            if (String.IsNullOrEmpty(elementValue))
                            {
                                continue;
                            }
                            descendant.Value = elementValue.Replace(colorData.AttributeNameValuePair, attributeValuePair);
                        }
                        continue;
                    }

                    return false;
                }
                return true;
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, "ReplaceImageColor fails");
            }
            return false;
        }

        private Boolean ForceImageColor(BitmapColor bitmapColor)
        {
            try
            {
                var colorString = ToColorString(bitmapColor);
                // Sets a single root attribute named by ForegroundAttributeName, adding it or
                // overwriting any existing value.
                this.svgImage.Root.SetAttributeValue(Constants.ForegroundAttributeName, colorString);
                return true; ;
            }
            catch (Exception exc)
            {
                Tracer.Error(exc, "ForceImageColor fails");
            }
            return false;
        }

        /// <summary>
        /// Only the RGB part is written, padded to at least six uppercase hex digits; for example,
        /// RGB 0x00FF80 gives "#00FF80".
        /// </summary>
        public static String ToColorString(BitmapColor color) => $"#{color.RGB:X6}";

        private IEnumerable<String> EnumerateColors()
        {
            // Keeps only the color text, so callers that just compare colors use the same lazy
            // sequence.
            foreach (var colorData in this.EnumerateColorData())
            {
                yield return colorData.ColorString;
            }
        }

        private IEnumerable<ColorData> EnumerateColorData()
        {
            // Source order is fixed: every attribute name, then every inline style name, then
            // style elements. Each pass rescans all descendants, so one element can be yielded
            // once per name.
            foreach (var attributeName in AttributeNames)
            {
                foreach (var colorData in this.EnumerateAttributeColorData(attributeName))
                {
                    yield return colorData;
                }
            }

            foreach (var styleName in StyleNames)
            {
                foreach (var colorData in this.EnumerateInlineStyleColorData(styleName))
                {
                    yield return colorData;
                }
            }

            foreach (var colorData in this.EnumerateStyleTagColorData())
            {
                yield return colorData;
            }
        }

        private IEnumerable<ColorData> EnumerateAttributeColorData(String attributeName)
        {
            var elements = Enumerable.Where(this.svgImage.Descendants(), x => x.Attribute(attributeName) != null);
            foreach (var element in elements)
            {
                var attribute = element.Attribute(attributeName);
                if (attribute == null)
                {
                    continue;
                }
                // Values are trimmed, and the NoneValue marker is skipped case-insensitively. Any
                // other value is yielded whether or not it parses, and callers filter it.
                var value = attribute.Value.Trim();
                if (value.EqualsNoCase(Constants.NoneValue))
                {
                    continue;
                }
                var colorData = new ColorData(value, element, attributeName);
                yield return colorData;
            }
        }

        private IEnumerable<ColorData> EnumerateInlineStyleColorData(String styleName)
        {
            var elements = this.svgImage
                .Descendants()
                .Where(x => x.Attribute(Constants.StyleAttributeName) != null);

            foreach (var element in elements)
            {
                var attribute = element.Attribute(Constants.StyleAttributeName);
                if (attribute == null)
                {
                    continue;
                }
                // Empty entries are removed, so a trailing separator adds no entry.
                var styles = attribute.Value.Split(Constants.AttributeSeparatorCharacter, StringSplitOptions.RemoveEmptyEntries);
                for (var styleIndex = 0; styleIndex < styles.Length; styleIndex++)
                {
                    var styleArray = styles[styleIndex].Split(':');
                    // Only entries with exactly one colon qualify: "name:value" splits into two
                    // parts, while "a:b:c" splits into three and is skipped.
                    if (styleArray.Length != 2)
                    {
                        continue;
                    }
                    var name = styleArray[0].Trim();
                    if (!name.EqualsNoCase(styleName))
                    {
                        continue;
                    }
                    if (styleArray[1].Trim().EqualsNoCase(Constants.NoneValue))
                    {
                        continue;
                    }
                    // The whole split array and this entry's index are handed over so that
                    // ReplaceImageColor can rebuild the attribute.
                    var colorData = new ColorData(styleArray[1].Trim(), element, styles, styleIndex, styleName);
                    yield return colorData;
                }
            }
        }

        private IEnumerable<ColorData> EnumerateStyleTagColorData()
        {
            // Style elements are matched by local name, case-insensitively.
            var elements = this.svgImage.Descendants().Where(x => x.Name.LocalName.EqualsNoCase(Constants.StyleTagName));
            foreach (var element in elements)
            {
                var styleText = element?.Value;
                if (string.IsNullOrEmpty(styleText))
                {
                    continue;
                }
                // Group 1 must be the property name and group 2 its value. Group 0, the whole
                // match, is kept as the exact text to replace later.
                var matches = Regex.Matches(styleText, Constants.StyleTagMatchRegexPattern, RegexOptions.Multiline);
                foreach (Match match in matches)
                {
                    // The group count depends only on the pattern, so a pattern with any other
                    // number of groups yields nothing.
                    if (match.Groups.Count != 3)
                    {
                        continue;
                    }
                    if (!ArrayExtensions.ContainsNoCase(StyleTagAttributeNames, match.Groups[1].Value.Trim()))
                    {
                        continue;
                    }

                    var colorString = match.Groups[2].Value.Trim();
                    if (colorString.EqualsNoCase(Constants.NoneValue))
                    {
                        continue;
                    }
                    // No element is stored, because the replacement rewrites the text of every
                    // style element.
                    yield return new ColorData(colorString, match.Groups[1].Value.Trim(), match.Groups[0].Value);
                }
            }
        }

        /// <summary>
        /// Readonly record of one color occurrence. The constructor that ran sets ElementType, and
        /// only the fields for that kind are filled; the others stay null or zero.
        /// </summary>
        private class ColorData
        {
            private readonly String colorString;
            private readonly XElement element;
            private readonly ColorElementType elementType;
            private readonly String attributeName;
            private readonly String[] styles;
            private readonly Int32 styleIndex;
            private readonly String styleName;
            private readonly String attributeNameValuePair;

            public String ColorString => this.colorString;
            public XElement Element => this.element;
            public ColorElementType ElementType => this.elementType;
            public String AttributeName => this.attributeName;
            public String[] Styles => this.styles;
            public Int32 StyleIndex => this.styleIndex;
            public String StyleName => this.styleName;
            public String AttributeNameValuePair => this.attributeNameValuePair;

            /// <summary>
            /// Direct attribute case: the element and attribute name are enough to overwrite the
            /// value.
            /// </summary>
            public ColorData(String colorString, XElement element, String attributeName)
            {
                this.elementType= ColorElementType.AttributeValue;
                this.colorString = colorString;
                this.element = element;
                this.attributeName = attributeName;
            }

            /// <summary>
            /// Inline style case: the shared split array and index let the caller replace one entry
            /// and re-join the rest.
            /// </summary>
            public ColorData(String colorString, XElement element, String[] styles, Int32 styleIndex, String styleName)
            {
                this.elementType = ColorElementType.InlineStyle;
                this.element = element;
                this.styles = styles;
                this.styleIndex = styleIndex;
                this.styleName = styleName;
                this.colorString = colorString;
            }

            /// <summary>
            /// Style element case: it stores the property name and the full matched text, which the
            /// caller later replaces as a substring.
            /// </summary>
            public ColorData(String colorString, String attributeName, String attributeNameValuePair)
            {
                this.elementType = ColorElementType.StaticStyleTag;
                this.colorString = colorString;
                this.attributeName = attributeName;
                this.attributeNameValuePair = attributeNameValuePair;
            }
        }
    }
}
