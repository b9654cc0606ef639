/*
 * Wraps a SkiaSharp bitmap and the canvas that draws into it. Callers paint images, shapes and
 * wrapped, centred text onto a fixed-size plugin image, then encode the result as bytes or a
 * BitmapImage. Every drawing call goes through the shared Canvas, whose translate and scale state
 * carries over between calls until ResetMatrix; the export methods flush that canvas before
 * reading the Bitmap's pixels. The image overloads turn their input into bytes and then into a
 * temporary SKBitmap, and Int32.MinValue as a coordinate means centre on that axis. Text drawing
 * takes metrics from the static default tables keyed by width, wraps with SplitLines and stacks
 * the lines vertically centred, and CreateActionImage combines an icon area with a caption below
 * it.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SkiaSharp;

    // Responsible for drawing a bitmap.
    public class BitmapBuilder : IDisposable
    {
        /// <summary>
        /// Pixel store that all drawing ends up in; created as RGBA 8888 premultiplied, and
        /// replaced by Crop with a new bitmap of the cropped size.
        /// </summary>
        private SKBitmap Bitmap;
        /// <summary>
        /// Canvas bound to Bitmap. Its matrix persists across calls, and Crop binds a fresh canvas,
        /// so earlier Translate or Scale calls no longer apply after a successful crop.
        /// </summary>
        private SKCanvas Canvas;

        /// <summary>
        /// Used by CreateActionImage as the top and bottom margin around the icon and caption.
        /// </summary>
        private const Int32 VerticalGap = 10;
        private const Int32 HorizontalGap = 9;

        /// <summary>
        /// Metrics for the 60, 70, 85 and 90 sizes; the line and space values are also the
        /// per-60-pixel base that unlisted sizes scale from.
        /// </summary>
        private const Int32 DefaultSmallFontSize = 15;
        private const Int32 DefaultSmallLineHeight = 13;
        private const Int32 DefaultSmallSpaceHeight = 3;

        /// <summary>
        /// Metrics for the 240 and 256 sizes; only the font size differs from the small set.
        /// </summary>
        private const Int32 DefaultLargeFontSize = 17;
        private const Int32 DefaultLargeLineHeight = 13;
        private const Int32 DefaultLargeSpaceHeight = 3;

        /// <summary>
        /// Font size base for unlisted sizes, multiplied by width / 60.
        /// </summary>
        private const Int32 DefaultOtherFontSize = 15;

        /// <summary>
        /// Set once Dispose has run, so later calls do nothing.
        /// </summary>
        private Boolean disposedValue;

        /// <summary>
        /// Set only by the constructor, so after Crop these still report the original size, while
        /// TranslateToCenter reads the bitmap's own dimensions.
        /// </summary>
        public Int32 Width { get; }

        public Int32 Height { get; }

        public BitmapBuilder(Int32 width, Int32 height)
        {
            this.Width = width;
            this.Height = height;
            this.Bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            this.Canvas = new SKCanvas(this.Bitmap);

            // Starts fully transparent, so anything left undrawn stays see-through in the exported
            // image.
            this.Clear(BitmapColor.Transparent);
        }

        /// <summary>
        /// Uses the pixel width and height that the size value reports.
        /// </summary>
        public BitmapBuilder(PluginImageSize imageSize)
            : this(imageSize.GetWidth(), imageSize.GetHeight())
        {
        }

        public Byte[] ToArray() => this.ToArray(BitmapImageFormat.Bmp);

        public Byte[] ToArray(BitmapImageFormat imageFormat) => this.ToArray(imageFormat, BitmapRotation.None);

        public Byte[] ToArray(BitmapRotation bitmapRotation) => this.ToArray(BitmapImageFormat.Bmp, bitmapRotation);

        public Byte[] ToArray(BitmapImageFormat imageFormat, BitmapRotation bitmapRotation)
        {
            // Flush so pending drawing is written into Bitmap before its pixels are encoded.
            this.Canvas.Flush();

            if (bitmapRotation == BitmapRotation.None)
            {
                return this.Bitmap.ToArray(imageFormat);
            }
            else
            {
                // The rotated copy is encoded and then disposed; Bitmap itself keeps its
                // orientation.
                using (var bitmap = this.Bitmap.Rotate(bitmapRotation))
                {
                    return bitmap.ToArray(imageFormat);
                }
            }
        }

        public Byte[] ToArray(BitmapImageFormat imageFormat, Int32 x, Int32 y, Int32 width, Int32 height)
        {
            this.Canvas.Flush();

            // Encodes only the given rectangle and returns null, rather than throwing, when
            // TryCrop rejects the region.
            return this.Bitmap.TryCrop(x, y, width, height, imageFormat, out var bytes)
                ? bytes
                : null;
        }

        /// <summary>
        /// Encodes as BMP, the default format, and wraps the bytes in a BitmapImage.
        /// </summary>
        public BitmapImage ToImage() => this.ToArray().ToImage();

        public void Clear(BitmapColor backgroundColor) => this.Clear(backgroundColor.ARGB);

        /// <summary>
        /// The UInt32 is read as an ARGB colour; Clear replaces every pixel, alpha included,
        /// instead of blending over it.
        /// </summary>
        public void Clear(UInt32 backgroundColor) => this.Canvas.Clear(backgroundColor);

        public void SetBackgroundImage(BitmapImage bitmapImage) => this.SetBackgroundImage(bitmapImage, false);

        public void SetBackgroundImage(BitmapImage bitmapImage, Boolean resize)
        {
            // A null image is logged and ignored rather than thrown.
            if (bitmapImage == null)
            {
                Tracer.Warning("SetBackgroundImage() bitmapImage parameter is null");
                return;
            }

            var imageInfo = bitmapImage.GetImageInfo();
            // Only the width is compared; when widths match, DrawImage's default coordinates still
            // centre the image vertically.
            if (this.Width != imageInfo.Width)
            {
                if (resize)
                {
                    // Stretches to the full builder size on both axes, so differing proportions
                    // are not preserved; the copy is disposed after drawing.
                    using (var resizedImage = bitmapImage.ResizeCopy(this.Width, this.Height))
                    {
                        this.DrawImage(resizedImage);
                        return;
                    }
                }

                // Centres without scaling. Example: a 60x60 image on an 80x80 builder lands at
                // (10, 10); a 100x100 one lands at (-10, -10) and its edges are clipped.
                this.DrawImage(bitmapImage, (this.Width - imageInfo.Width) / 2, (this.Height - imageInfo.Height) / 2);
            }
            else
            {
                this.DrawImage(bitmapImage);
            }
        }

        public void Crop(Int32 x, Int32 y, Int32 width, Int32 height)
        {
            this.Canvas.Flush();

            // The region is round-tripped through encoded bytes into a new SKBitmap with a new
            // canvas bound to it; if TryCrop fails, both stay as they were.
            if (this.Bitmap.TryCrop(x, y, width, height, out var bytes))
            {
                this.Bitmap = bytes.ToSkiaBitmap();
                this.Canvas = new SKCanvas(this.Bitmap);
            }
        }

        public void Translate(Single dx, Single dy)
        {
            // Shifts the origin for all later drawing; successive calls add up until ResetMatrix.
            this.Canvas.Translate(dx, dy);
        }

        public void TranslateToCenter()
        {
            // Uses the bitmap's current size. Example: on 80x80 the origin moves to (40, 40), so
            // drawing at (0, 0) lands in the middle.
            this.Translate(this.Bitmap.Width / 2f, this.Bitmap.Height / 2f);
        }

        public void Scale(Single scaleX, Single scaleY)
        {
            // Multiplies into the current matrix, scaling both the positions and the sizes of
            // later drawing.
            this.Canvas.Scale(scaleX, scaleY);
        }

        public void ResetMatrix()
        {
            // Back to the identity matrix, undoing every Translate and Scale.
            this.Canvas.ResetMatrix();
        }

        /// <summary>
        /// Looks the image up with no style; if the library returns no bytes, nothing is drawn and
        /// nothing is logged.
        /// </summary>
        public void DrawLibraryImage(String imageName, PluginImageSize imageSize, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue) => this.DrawLibraryImage(imageName, null, imageSize, x, y);
        private void DrawLibraryImage(String imageName, String style, PluginImageSize imageSize, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue)
        {
            var bytes = PluginImages.Instance.GetImageBytes(imageName, style, imageSize);
            if (bytes != null)
            {
                this.DrawImage(bytes, x, y);
            }
        }

        public void DrawEmbeddedImage(String resourceName, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue)
        {
            // If the read yields null, DrawImage logs a warning and skips drawing.
            var bytes = EmbeddedResources.ReadBinaryFile(resourceName);
            this.DrawImage(bytes, x, y);
        }

        /// <summary>
        /// A null image becomes null bytes through ?. and ends in the warning branch of the byte
        /// overload.
        /// </summary>
        public void DrawImage(BitmapImage image, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue, BitmapRotation bitmapRotation = BitmapRotation.None) => this.DrawImage(image?.ToArray(), x, y, bitmapRotation);

        public void DrawImage(BitmapImageBase image, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue, BitmapRotation bitmapRotation = BitmapRotation.None) => this.DrawImage(image?.ToArray(), x, y, bitmapRotation);

        public void DrawImage(Byte[] bytes, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue, BitmapRotation bitmapRotation = BitmapRotation.None)
        {
            if (bytes == null)
            {
                Tracer.Warning("DrawImage() bytes parameter is null");
                return;
            }

            // Decoded into a temporary SKBitmap that is disposed once drawn.
            using (var bitmap = bytes.ToSkiaBitmap())
            {
                this.DrawImage(bitmap, x, y, bitmapRotation);
            }
        }

        private void DrawImage(SKBitmap bitmap, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue, BitmapRotation bitmapRotation = BitmapRotation.None)
        {
            // Int32.MinValue is the centring sentinel, whether defaulted or passed explicitly.
            // Example: builder width 80 and bitmap width 60 give x = 10; a wider bitmap gives a
            // negative x and is clipped evenly on both sides.
            if (Int32.MinValue == x)
            {
                x = (this.Width - bitmap.Width) / 2;
            }
            if (Int32.MinValue == y)
            {
                y = (this.Height - bitmap.Height) / 2;
            }

            if (bitmapRotation.IsNone())
            {
                this.Canvas.DrawBitmap(bitmap, x, y);
            }
            else
            {
                // The rotated copy is disposed right after drawing.
                using (var rotatedBitmap = bitmap.Rotate(bitmapRotation))
                {
                    this.Canvas.DrawBitmap(rotatedBitmap, x, y);
                }
            }
        }

        public void DrawImage(BitmapImageBase image, Int32 x, Int32 y, Int32 width, Int32 height, BitmapRotation bitmapRotation = BitmapRotation.None) => this.DrawImage(image?.ToArray(), x, y, width, height, bitmapRotation);

        public void DrawImage(Byte[] bytes, Int32 x, Int32 y, Int32 width, Int32 height, BitmapRotation bitmapRotation = BitmapRotation.None)
        {
            if (bytes == null)
            {
                Tracer.Warning("DrawImage() bytes parameter is null");
                return;
            }

            // Decoded at the requested size, then drawn into the destination rectangle, which
            // scales it to fill exactly that area; no centring sentinel applies to this overload.
            using (var bitmap = bytes.ToSkiaBitmap(width, height))
            {
                var dest = new SKRect(x, y, x + width, y + height);
                if (bitmapRotation.IsNone())
                {
                    this.Canvas.DrawBitmap(bitmap, dest);
                }
                else
                {
                    // The rotated bitmap is fitted into the same rectangle, so it is stretched to
                    // width by height whatever its orientation.
                    using (var rotatedBitmap = bitmap.Rotate(bitmapRotation))
                    {
                        this.Canvas.DrawBitmap(rotatedBitmap, dest);
                    }
                }
            }
        }

        public void DrawRectangle(Int32 x, Int32 y, Int32 width, Int32 height, BitmapColor color) => this.DrawRectangle(x, y, width, height, color, true);

        public void FillRectangle(Int32 x, Int32 y, Int32 width, Int32 height, BitmapColor color) => this.DrawRectangle(x, y, width, height, color, false);

        private void DrawRectangle(Int32 x, Int32 y, Int32 width, Int32 height, BitmapColor color, Boolean stroke)
        {
            // stroke true paints only the outline, at the paint's default hairline width; false
            // fills the area.
            using (var paint = new SKPaint()
            {
                Color = color.ToSkiaColor(),
                Style = stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill,
            })
            {
                // Takes position plus size, not two corners.
                this.Canvas.DrawRect(x, y, width, height, paint);
            }
        }

        public void DrawCircle(Single centerX, Single centerY, Single radius, BitmapColor color) => this.DrawCircle(centerX, centerY, radius, color, true);

        public void FillCircle(Single centerX, Single centerY, Single radius, BitmapColor color) => this.DrawCircle(centerX, centerY, radius, color, false);

        private void DrawCircle(Single centerX, Single centerY, Single radius, BitmapColor color, Boolean stroke)
        {
            // Shared by DrawCircle for the outline and FillCircle for the fill; the centre and
            // radius pass through the current matrix.
            using (var paint = new SKPaint()
            {
                Color = color.ToSkiaColor(),
                Style = stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill,
            })
            {
                this.Canvas.DrawCircle(centerX, centerY, radius, paint);
            }
        }

        public void DrawLine(Single x1, Single y1, Single x2, Single y2, BitmapColor color, Single strokeWidth)
        {
            // strokeWidth sets the thickness in canvas units, so a prior Scale also scales it.
            using (var paint = new SKPaint()
            {
                Color = color.ToSkiaColor(),
                StrokeWidth = strokeWidth,
                StrokeJoin = SKStrokeJoin.Miter,
                StrokeMiter = 4f
            })
            {
                this.Canvas.DrawLine(x1, y1, x2, y2, paint);
            }
        }

        public void DrawArc(Int32 centerX, Int32 centerY, Int32 radius, Single startAngle, Single sweepAngle, BitmapColor color, Single strokeWidth)
        {
            using (var path = new SKPath())
            {
                // Bounding square of the full circle the arc lies on; centre (40, 40) with radius
                // 30 gives (10, 10, 70, 70).
                var arcBounds = new SKRect(
                    centerX - radius,
                    centerY - radius,
                    centerX + radius,
                    centerY + radius
                );
                // Angles are in degrees with 0 along +x; since y grows downward, positive sweeps
                // run clockwise. Example: start -90 with sweep 180 traces the right half, top to
                // bottom.
                path.AddArc(arcBounds, startAngle, sweepAngle);

                // Stroke style, so only the arc line is painted and not the segment it bounds.
                using (var paint = new SKPaint()
                {
                    Color = color.ToSkiaColor(),
                    StrokeWidth = strokeWidth,
                    Style = SKPaintStyle.Stroke
                })
                {
                    this.Canvas.DrawPath(path, paint);
                }
            }
        }

        public void DrawText(String text, String fontName, BitmapColor? color = null, Int32 fontSize = -1, Int32 lineHeight = -1, Int32 spaceHeight = -1)
        {
            // The whole bitmap is the text area, using the named font.
            this.DrawText(text, 0, 0, this.Width, this.Height, color, fontSize, lineHeight, spaceHeight, fontName);
        }

        public void DrawText(String text, BitmapColor? color = null, Int32 fontSize = -1, Int32 lineHeight = -1, Int32 spaceHeight = -1)
        {
            // The whole bitmap is the text area, using the default font.
            this.DrawText(text, 0, 0, this.Width, this.Height, color, fontSize, lineHeight, spaceHeight);
        }

        public void DrawText(String text, Int32 x, Int32 y, Int32 width, Int32 height, BitmapColor? color = null, Int32 fontSize = -1, Int32 lineHeight = -1, Int32 spaceHeight = -1, String fontName = null)
        {
            // Null or empty text draws nothing.
            if (String.IsNullOrEmpty(text))
            {
                return;
            }

            // Non-positive arguments take defaults keyed by the area's width cast to
            // PluginImageSize: a 60-wide area gets font 15, line height 13 and gap 3, and unlisted
            // widths scale by width / 60.
            fontSize = fontSize > 0 ? fontSize : GetDefaultFontSize((PluginImageSize)width);
            lineHeight = lineHeight > 0 ? lineHeight : GetDefaultLineHeight((PluginImageSize)width);
            spaceHeight = spaceHeight > 0 ? spaceHeight : GetDefaultSpaceHeight((PluginImageSize)width);

            using (var paint = new SKPaint())
            {
                paint.IsAntialias = true;
                // Synthetic bold and centre alignment apply to every line; colour falls back to
                // white when none is given.
                paint.FakeBoldText = true;
                paint.TextSize = fontSize;
                paint.TextAlign = SKTextAlign.Center;
                paint.Color = color.ToSkiaColor(SKColors.White);
                // The typeface is resolved against the text itself, starting from the named font
                // or the default when fontName is null.
                paint.Typeface = BitmapFonts.ResolveTypeface(text, BitmapFonts.GetTypeface(fontName));

                // Wraps against the full area width, measured with this same paint.
                var lines = SplitLines(text, paint, width);
                // Text that yields no lines, such as only line breaks, draws nothing.
                if (lines.Length == 0)
                {
                    return;
                }

                // Reached only when the default line height came out as zero or less; it then uses
                // the first line's measured ink height.
                if (lineHeight <= 0)
                {
                    var textBounds = default(SKRect);
                    paint.MeasureText(lines[0], ref textBounds);

                    lineHeight = (Int32)Math.Ceiling(textBounds.Height);
                }

                // The same fallback for the gap is half the line height rounded up, so 13 gives 7.
                if (spaceHeight <= 0)
                {
                    spaceHeight = (Int32)Math.Ceiling(lineHeight / 2f);
                }

                // Block height and vertical centring. Example: two lines with line height 13 and
                // gap 3 give 29; in an 80-high area, y moves down by (80 - 29) / 2 = 25.
                var totalHeight = (lineHeight * lines.Length) + (spaceHeight * (lines.Length - 1));
                y += (height - totalHeight) / 2;

                // Lines are centred on the area's middle column. The first baseline sits one line
                // height below the block top, so in the example the baselines fall at 38 and 54.
                var lineX = x + width / 2;
                var lineY = y + lineHeight;
                foreach (var line in lines)
                {
                    this.Canvas.DrawText(line, lineX, lineY, paint);

                    lineY += lineHeight + spaceHeight;
                }
            }
        }

        /// <summary>
        /// Hard breaks split first, then words split at space, hyphen or slash and are packed
        /// greedily into the width. The separators are dropped and words are rejoined with single
        /// spaces, so "A-B" renders as "A B". Blank input lines produce no output line.
        /// </summary>
        private static String[] SplitLines(String text, SKPaint paint, Single width)
        {
            var lines = new List<String>();

            // Measured once; each join between words is charged this width.
            var singleSpaceWidth = paint.MeasureText(" ");

            var lineBuilder = new StringBuilder();
            var inputLines = text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            foreach (var inputLine in inputLines)
            {
                var parts = inputLine.Split(new[] { ' ', '-', '/' });
                if (parts.Length == 0)
                {
                    continue;
                }

                Single lineWidth = default;
                Single partWidth;

                // Each hard line starts a new display line.
                lineBuilder = new StringBuilder();
                foreach (var lineWord in parts)
                {
                    partWidth = paint.MeasureText(lineWord);

                    // Width if this word were appended, plus a joining space when the line already
                    // has content.
                    Single possibleWidth = lineWidth + partWidth;

                    if (lineBuilder.Length > 0)
                    {
                        possibleWidth += singleSpaceWidth;
                    }

                    if (possibleWidth > width)
                    {
                        // A word wider than the area on an empty line is emitted alone and
                        // overflows; the next word is then measured against a width of zero.
                        if (lineBuilder.Length == 0)
                        {
                            lines.Add(lineWord);
                        }
                        else
                        {
                            // Otherwise the current line is closed and the word starts the next
                            // one. Example: width 50, space 5 and words of 20 each: 20, then 45,
                            // then 70 > 50 closes "w1 w2" and starts "w3".
                            lines.Add(lineBuilder.ToString());
                            lineBuilder.Clear();
                            lineBuilder.Append(lineWord);
                            lineWidth = partWidth;
                        }

                        continue;
                    }

                    if (lineBuilder.Length > 0)
                    {
                        lineBuilder.Append(' ');
                        lineWidth += singleSpaceWidth;
                    }

                    lineBuilder.Append(lineWord);
                    lineWidth += partWidth;
                }
                // Flushes the last display line of this hard line.
                if (lineBuilder.Length > 0)
                {
                    lines.Add(lineBuilder.ToString());
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// For unlisted widths the font size, line and space heights scale the small-key values by
        /// width / 60. At width 50 this gives (12, 10, 2), at width 120 (30, 26, 6).
        /// </summary>
        public static (Int32 fontSize, Int32 lineHeight, Int32 spaceHeight) GetDefaultFontMetrics(PluginImageSize pluginImageSize)
        {
            // For unlisted sizes, each value is truncated toward zero after scaling.
            return pluginImageSize switch
            {
                PluginImageSize.Width60 or PluginImageSize.Width70 or PluginImageSize.Width85 or PluginImageSize.Width90
                    => (DefaultSmallFontSize, DefaultSmallLineHeight, DefaultSmallSpaceHeight),
                PluginImageSize.Width240 or PluginImageSize.Width256
                    => (DefaultLargeFontSize, DefaultLargeLineHeight, DefaultLargeSpaceHeight),
                _ =>
                    (
                        (Int32)(DefaultOtherFontSize * ((Double)pluginImageSize.GetWidth() / 60)),
                        (Int32)(DefaultSmallLineHeight * ((Double)pluginImageSize.GetWidth() / 60)),
                        (Int32)(DefaultSmallSpaceHeight * ((Double)pluginImageSize.GetWidth() / 60))
                    )
            };
        }

        public static Int32 GetDefaultFontSize(PluginImageSize pluginImageSize)
        {
            // For unlisted sizes, width 100 gives 15 * 100 / 60 = 25.
            return pluginImageSize switch
            {
                PluginImageSize.Width60 or PluginImageSize.Width70 or PluginImageSize.Width85 or PluginImageSize.Width90
                    => DefaultSmallFontSize,
                PluginImageSize.Width240 or PluginImageSize.Width256
                    => DefaultLargeFontSize,

                _ =>
                    (Int32)(DefaultOtherFontSize * pluginImageSize.GetWidth() / 60.0)
            };
        }

        public static Int32 GetDefaultLineHeight(PluginImageSize pluginImageSize)
        {
            // For unlisted sizes, width 100 gives 13 * 100 / 60 = 21.67, truncated to 21.
            return pluginImageSize switch
            {
                PluginImageSize.Width60 or PluginImageSize.Width70 or PluginImageSize.Width85 or PluginImageSize.Width90
                    => DefaultSmallLineHeight,
                PluginImageSize.Width240 or PluginImageSize.Width256
                    => DefaultLargeLineHeight,

                _ =>
                    (Int32)(DefaultSmallLineHeight * pluginImageSize.GetWidth() / 60.0)
            };
        }

        public static Int32 GetDefaultSpaceHeight(PluginImageSize pluginImageSize)
        {
            // For unlisted sizes, width 100 gives 3 * 100 / 60 = 5.
            return pluginImageSize switch
            {
                PluginImageSize.Width60 or PluginImageSize.Width70 or PluginImageSize.Width85 or PluginImageSize.Width90
                    => DefaultSmallSpaceHeight,
                PluginImageSize.Width240 or PluginImageSize.Width256
                    => DefaultLargeSpaceHeight,

                _ =>
                    (Int32)(DefaultSmallSpaceHeight * pluginImageSize.GetWidth() / 60.0)
            };
        }

        public static BitmapImage CreateActionImage(PluginImageSize imageSize, Byte[] imageBytes, String text)
        {

            // The decoded image is temporary and is disposed once the composed result exists.
            using (var loadedBitmapImage = BitmapImage.FromArray(imageBytes))
            {
                return CreateActionImage(imageSize, loadedBitmapImage, text);
            }
        }

        public static BitmapImage CreateActionImage(PluginImageSize imageSize, BitmapImage bitmapImage, String text)
        {
            // Both arguments must be non-null; empty text is allowed and then draws no caption.
            bitmapImage.CheckNullArgument(nameof(bitmapImage));
            text.CheckNullArgument(nameof(text));

            using (var imageBuilder = new BitmapBuilder(imageSize))
            {

                var margin = VerticalGap;
                // The icon area is two thirds of the height left after the top and bottom margins.
                // Example: 80 high gives (80 - 20) * 2 / 3 = 40.
                var imageHeight = (imageBuilder.Height - margin * 2) * 2 / 3;
                var imageTop = margin;

                var bitmapInfo = bitmapImage.GetImageInfo();
                var bitmapHeight = bitmapInfo.Height;
                // Taller icons are resized to exactly that height, with the width scaled by the
                // same factor; a 64x50 icon becomes 51x40 (51.2 rounded).
                if (bitmapHeight > imageHeight)
                {
                    var scaleFactor = (float)imageHeight / bitmapHeight;
                    bitmapImage.Resize(Convert.ToInt32(Math.Round(bitmapInfo.Width * scaleFactor)), imageHeight);
                }
                else
                {
                    // Shorter icons are centred in the area; a 30-high icon sits at 10 + (40 - 30)
                    // / 2 = 15.
                    imageTop += (imageHeight - bitmapHeight) / 2;
                }

                // Int32.MinValue centres horizontally.
                imageBuilder.DrawImage(bitmapImage, Int32.MinValue, imageTop);

                // The caption box starts at y = imageHeight and ends at the bottom margin; in the
                // 80 example that is y 40 with height 30, and DrawText centres the lines inside
                // it.
                imageBuilder.DrawText(text: text, x: 0, y: imageHeight, imageBuilder.Width, imageBuilder.Height - imageHeight - margin);

                // Encoded before the builder is disposed at the end of the using block.
                return imageBuilder.ToImage();
            }
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // With disposing false, nothing is released but the object is still marked disposed.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // The canvas is released before the bitmap it draws into.
                    if (this.Canvas != null)
                    {
                        this.Canvas.Dispose();
                        this.Canvas = null;
                    }

                    if (this.Bitmap != null)
                    {
                        this.Bitmap.Dispose();
                        this.Bitmap = null;
                    }
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: true);
            // Tells the garbage collector no finalization is needed for this instance.
            GC.SuppressFinalize(this);
        }
    }
}
