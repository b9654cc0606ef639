namespace Zalbevan
{
    using System;
    using System.Runtime.InteropServices;
    using SkiaSharp;

#region Public Methods

    public static partial class BitmapImageExtensions
    {
        #region Public Methods

        /// <summary>
        /// Wraps the encoded bytes without checking them; see VerifyBitmapImage for validation.
        /// </summary>
        public static BitmapImage ToImage(this Byte[] imageBytes) => BitmapImage.FromArray(imageBytes);

        /// <summary>
        /// True only when the image exists and yields a byte array. The bytes are not decoded, so
        /// undecodable data still counts as valid.
        /// </summary>
        public static Boolean IsValid(this BitmapImageBase bitmapImage) => bitmapImage?.ToArray() != null;

        public static Boolean Resize(this BitmapImageBase bitmapImage, PluginImageSize imageSize) =>
            Resize(bitmapImage, imageSize.GetHeight(), imageSize.GetWidth());

        /// <summary>
        /// The frame's size is set only when the base resize reports success, so a failed resize
        /// leaves the frame's recorded size alone.
        /// </summary>
        public static Boolean Resize(this BitmapImageFrame frame, Int32 newWidth, Int32 newHeight)
        {
            var resized = ((BitmapImageBase)frame).Resize(
                newWidth,
                newHeight);

            if (resized)
            {
                frame.SetSize(newWidth, newHeight);
            }

            return resized;
        }

        /// <summary>
        /// Returns false only for a null image. Otherwise the bytes are replaced by a PNG at the
        /// new size, and the stored size is updated to match.
        /// </summary>
        public static Boolean Resize(this BitmapImageBase image, Int32 newWidth, Int32 newHeight)
        {
            if (image == null)
            {
                return false;
            }

            // Only a raster BitmapImage already at the target size is skipped. Frames and other
            // image types are always re-encoded, even at the same size.
            if (image is BitmapImage && image.Height == newHeight && image.Width == newWidth)
            {
                return true;
            }

            // Vector images are rendered directly at the new size instead of scaling a raster, so
            // they stay sharp.
            using (var resizedBitmap = image.ToSkiaBitmap(newWidth, newHeight))
            {
                // The default encoding is PNG, so the original format is replaced.
                var resizedBytes = resizedBitmap.ToArray();

                image.SetBytes(resizedBytes);
                image.SetSize(newWidth, newHeight);

                return true;
            }
        }

        /// <summary>
        /// Leaves the source untouched. Returns null for a null source or when encoding produces no
        /// bytes.
        /// </summary>
        public static BitmapImage ResizeCopy(this BitmapImage image, Int32 newWidth, Int32 newHeight)
        {
            if (image == null)
            {
                return null;
            }

            if (image.Width == newWidth && image.Height == newHeight)
            {
                return image.Copy();
            }

            using (var resizedBitmap = image.ToSkiaBitmap(newWidth, newHeight))
            {
                var resizedBytes = resizedBitmap.ToArray();

                return resizedBytes == null ? null : BitmapImage.FromArray(resizedBytes);
            }
        }

        /// <summary>
        /// Rotates in place. None succeeds without touching anything, even for a null image. A null
        /// image or undecodable bytes give false and leave the image unchanged.
        /// </summary>
        public static Boolean Rotate(this BitmapImageBase image, BitmapRotation bitmapRotation)
        {
            if (bitmapRotation == BitmapRotation.None)
            {
                // No rotation necessary, do nothing
                return true;
            }

            if (TryRotate(image?.ToArray(), bitmapRotation, out var rotatedBytes))
            {
                image.SetBytes(rotatedBytes);

                return true;
            }

            return false;
        }

        /// <summary>
        /// rotatedBytes stays null on every false return.
        /// </summary>
        private static Boolean TryRotate(Byte[] bytes, BitmapRotation bitmapRotation, out Byte[] rotatedBytes)
        {
            rotatedBytes = null;

            if (bytes == null)
            {
                Tracer.Warning("No Bitmap Found");

                return false;
            }

            // Decoded as RGBA8888 through ToSkiaBitmap, so the rotation works on 32-bit pixels.
            using var bitmap = bytes.ToSkiaBitmap();
            
            if (bitmap == null)
            {
                Tracer.Warning("Could not create Skia bitmap");

                return false;
            }

            using var rotatedBitmap = bitmap.Rotate(bitmapRotation);

            // The result is always re-encoded as PNG, whatever the input format was.
            rotatedBytes = rotatedBitmap.ToArray();

            return true;
        }

        /// <summary>
        /// Crops in place, replacing the bytes with a PNG of the selected area. A null image, an
        /// out-of-range area or a Skia error gives false.
        /// </summary>
        public static Boolean Crop(this BitmapImageBase originalBitmap, Int32 x, Int32 y, Int32 width, Int32 height)
        {
            if (originalBitmap == null)
            {
                Tracer.Warning("No BitmapImage found");

                return false;
            }

            using var skBitmap = originalBitmap.ToSkiaBitmap();

            if (skBitmap.TryCrop(x, y, width, height, out var croppedBytes))
            {
                originalBitmap.SetBytes(croppedBytes);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The output defaults to PNG.
        /// </summary>
        public static Boolean TryCrop(
            this SKBitmap originalBitmap,
            Int32 x,
            Int32 y,
            Int32 width,
            Int32 height,
            out Byte[] croppedBytes) =>
                TryCrop(originalBitmap, x, y, width, height, BitmapImageFormat.Png, out croppedBytes);

        public static Boolean TryCrop(
            this SKBitmap originalBitmap,
            Int32 x,
            Int32 y,
            Int32 width,
            Int32 height,
            BitmapImageFormat imageFormat,
            out Byte[] croppedBytes)
        {
            croppedBytes = null;

            if (originalBitmap == null)
            {
                Tracer.Warning("Could not create Skia bitmap");

                return false;
            }

            // The area must end inside the bitmap. On a 100×100 bitmap, x = 60 with width = 50
            // reaches 110 and is rejected, while x = 50 with width = 50 fits exactly.
            if (x + width > originalBitmap.Width || y + height > originalBitmap.Height)
            {
                Tracer.Warning("Crop area is larger than original image");

                return false;
            }

            try
            {
                // Created non-opaque, so transparent source pixels stay transparent in the crop.
                using var croppedBitmap = new SKBitmap(width, height, false);
                using var croppedCanvas = new SKCanvas(croppedBitmap);
                using var croppedImage = SKImage.FromBitmap(originalBitmap);

                // SKRect takes left, top, right and bottom, so the source rectangle ends at x +
                // width and y + height. It is drawn unscaled into the whole new bitmap.
                croppedCanvas.DrawImage(
                    croppedImage,     // The image to draw
                    new SKRect(x, y, width + x, height + y),   // The section of the image to draw (first 2 values) and its size (last 2 values)
                    new SKRect(0, 0, width, height),           // The area of the canvas to draw the image to (first 2 values) and its size (last 2 values)
                    null);    // SKPaint options (can be set to 'null' to use defaults

                croppedBytes = croppedBitmap.ToArray(imageFormat);

                return true;
            }
            catch (Exception e)
            {
                Tracer.Error(e, "Problem cropping bitmap");

                return false;
            }
        }

        /// <summary>
        /// Converts a BitmapImage to bytes in ABGR or ARGB format
        /// </summary>
        /// <param name="image">BitmapImage to convert</param>
        /// <returns>32bit byte arrays in ABGR or ARGB format</returns>
        public static Byte[] GetArgbBytes(this BitmapImageBase image)
        {
            if (image == null)
            {
                return null;
            }

            return image.ToArray().GetArgbBytes();
        }

        /// <summary>
        /// Converts encoded image bytes to bytes in ABGR or ARGB format
        /// </summary>
        /// <param name="bytes">Encoded image bytes to convert</param>
        /// <returns>32bit byte arrays in ABGR or ARGB format</returns>
        public static Byte[] GetArgbBytes(this Byte[] bytes)
        {
            if (bytes == null)
            {
                Tracer.Warning("No image bytes found");

                return null;
            }

            // Decoding forces RGBA8888 (see ToSkiaBitmap), so every pixel is exactly four bytes
            // and the copy is a raw dump of the pixel buffer.
            using (var skBitmap = bytes.ToSkiaBitmap())
            {
                // Example: a 72×72 image has 5,184 pixels, giving a 20,736-byte buffer.
                var argbBytes = new Byte[skBitmap.Pixels.Length * 4]; // 4 bytes for each color
                Marshal.Copy(skBitmap.GetPixels(), argbBytes, 0, argbBytes.Length);

                return argbBytes;
            }
        }

        /// <summary>
        /// Reads only the codec header, not the pixels. Returns null for a null image, an
        /// unrecognised format or any exception.
        /// </summary>
        public static BitmapImageInfo GetImageInfo(this BitmapImageBase image)
        {
            if (image == null)
            {
                Tracer.Warning("No BitmapImageBase found");

                return null;
            }

            try
            {
                using (var data = image.ToStream())
                using (var codec = SKCodec.Create(data))
                {
                    if (codec == null)
                    {
                        Tracer.Warning("Decoded image contains no images");

                        return null;
                    }

                    var info = codec.Info;

                    return new BitmapImageInfo(info.Width, info.Height, codec.FrameCount);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "GetImageFrames");

                return null;
            }
        }

        /// <summary>
        /// Gets the troweled down image frames as an array
        /// </summary>
        /// <remarks>
        /// Useful original gif spec : https://www.w3.org/Graphics/GIF/spec-gif89a.txt
        /// </remarks>
        public static BitmapImageFrame[] GetImageFrames(
            this BitmapImageBase image,
            BitmapImageFormat imageFormat,
            Int32 width, Int32 height)
        {
            if (image == null)
            {
                Tracer.Warning("No BitmapImageBase found");

                return null;
            }

            try
            {
                using (var imageStream = image.ToStream())
                using (var codec = SKCodec.Create(imageStream))
                {
                    // Null for an unrecognised format or zero frames, so callers never receive an
                    // empty array.
                    if (codec == null)
                    {
                        Tracer.Warning("Decoded image contains no images");

                        return null;
                    }

                    if (codec.FrameCount == 0)
                    {
                        return null;
                    }

                    // One entry per codec frame. Every entry is rendered at the requested width ×
                    // height, whatever the source size.
                    var frames = new BitmapImageFrame[codec.FrameCount];

                    SKImageInfo imageInfo;

                    // One builder is shared by all frames, which is why it is cleared before each
                    // draw.
                    using (var bitmapBuilder = new BitmapBuilder(width, height))
                    {
                        for (var i = 0; i < codec.FrameCount; i++)
                        {
                            var curFrameInfo = codec.FrameInfo[i];

                            // Each frame is decoded at the source's native size in RGBA8888 before
                            // being sized down.
                            imageInfo = new SKImageInfo(codec.Info.Width, codec.Info.Height)
                            {
                                ColorType = SKColorType.Rgba8888
                            };

                            using (var bitmap = new SKBitmap(imageInfo))
                            {
                                var ptr = bitmap.GetPixels();
                                // The frame index selects which frame the codec writes into the
                                // buffer.
                                var skCodecOptions = new SKCodecOptions(i);

                                codec.GetPixels(imageInfo, ptr, skCodecOptions);
                                // Sized one pixel short and drawn at (1, 1) on black, so each
                                // frame keeps a one-pixel black strip along its top and left. For
                                // 80×80, the picture covers 79×79 starting at (1, 1).
                                var imageBytes = bitmap.Resize(width - 1, height - 1);
                                // Clearing first stops the previous frame from showing through
                                // transparent pixels.
                                bitmapBuilder.Clear(BitmapColor.Black);
                                bitmapBuilder.DrawImage(imageBytes, 1, 1);

                                // The duration is passed on as the codec reports it. The bytes are
                                // encoded in the requested format at the target size.
                                frames[i] = new BitmapImageFrame(i, curFrameInfo.Duration, bitmapBuilder.ToArray(imageFormat), width, height);
                            }
                        }
                    }

                    Tracer.Trace($"{frames.Length} decoded frames");

                    return frames;
                }
            }
            catch (Exception ex)
            {
                // Any decoding error yields null rather than a partial frame list.
                Tracer.Error(ex, "GetImageFrames");

                return null;
            }
        }

        /// <summary>
        /// Rotate a SKBitmap in steps of 90 degrees clockwise
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="rotation"></param>
        /// <returns>A SKBitmap of the rotated image</returns>
        internal static SKBitmap Rotate(this SKBitmap bitmap, BitmapRotation rotation)
        {
            // 90 and 270 swap width and height: a 100×50 bitmap becomes 50×100. Any value other
            // than the three turns draws the source without rotation.
            var rotatedBitmap = rotation.SwapSides()
                ? new SKBitmap(bitmap.Height, bitmap.Width, false)
                : new SKBitmap(bitmap.Width, bitmap.Height, false);

            using (var surface = new SKCanvas(rotatedBitmap))
            {   
                // Starts transparent, so pixels the draw does not cover have a defined value.
                surface.Clear();

                switch (rotation)
                {
                    case BitmapRotation.Rotate90:
                        // The canvas turns about the new bitmap's centre, and the source is then
                        // drawn centred on that same point.
                        surface.RotateDegrees(90, rotatedBitmap.Width / 2f, rotatedBitmap.Height / 2f);
                        break;
                    case BitmapRotation.Rotate180:
                        surface.RotateDegrees(180, rotatedBitmap.Width / 2f, rotatedBitmap.Height / 2f);
                        break;
                    case BitmapRotation.Rotate270:
                        surface.RotateDegrees(270, rotatedBitmap.Width / 2f, rotatedBitmap.Height / 2f);
                        break;
                }

                // For 100×50 turned 90 degrees, the target is 50×100. The source is drawn at (−25,
                // 25) with centre (25, 50), and the turn maps it onto 0..50 by 0..100.
                surface.DrawBitmap(bitmap, (rotatedBitmap.Width - bitmap.Width) / 2f, (rotatedBitmap.Height - bitmap.Height) / 2f);
            }

            return rotatedBitmap;
        }

        /// <summary>
        /// Returns null when no grayscale bytes are produced.
        /// </summary>
        public static BitmapImage MakeGrayscale(this BitmapImage originalBitmap)
        {
            var grayscaleBytes = originalBitmap.MakeGrayscaleBytes();
            if (grayscaleBytes == null)
            {
                return null;
            }

            return grayscaleBytes.ToImage();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// PNG is the default encoding for every helper that does not name a format.
        /// </summary>
        internal static Byte[] ToArray(this SKBitmap bitmap) => bitmap.ToArray(BitmapImageFormat.Png);

        internal static Byte[] ToArray(this SKBitmap bitmap, BitmapImageFormat format)
        {
            // Skia hasn't implemented an encoder for BMP, RGB565 or RGB888, so we'll convert the input file into 32 bit bytes first
            if (format != BitmapImageFormat.Png)
            {
                // The bitmap is encoded as PNG and decoded back to 32-bit pixels, then packed by
                // ConvertToRgb using the bitmap's own width and height.
                var pixelBytes = bitmap.ToArray().GetArgbBytes();
                return BitmapImageBytes.ConvertToRgb(pixelBytes, bitmap.Width, bitmap.Height, format);
            }

            // Returns null when the encoder produces no data.
            using (var imageEncodedData = bitmap.Encode(SkiaSupportedFormatConverter.ConvertToSKEncodedImageFormat(format), Zalbevan.BitmapImage.LossyQualityMax))
            {
                return imageEncodedData?.ToArray();
            }
        }

        /// <summary>
        /// Scales with high-quality filtering and returns the result as PNG bytes; the scaled
        /// bitmap itself is released here.
        /// </summary>
        internal static Byte[] Resize(this SKBitmap bitmap, Int32 newWidth, Int32 newHeight)
        {
            using (var resizedBitmap = bitmap.Resize(new SKImageInfo(newWidth, newHeight), SKFilterQuality.High))
            {
                return resizedBitmap?.ToArray();
            }
        }

        internal static Boolean SaveTo(this SKBitmap bitmap, String savePath) => bitmap.SaveTo(savePath, BitmapImageFormat.Png);

        /// <summary>
        /// Creates the directory if needed and overwrites any existing file. Every failure is
        /// logged and reported as false rather than thrown.
        /// </summary>
        internal static Boolean SaveTo(this SKBitmap bitmap, String savePath, BitmapImageFormat format)
        {
            try
            {
                IoHelpers.EnsureFileDirectoryExists(savePath);

                using (var fileStream = System.IO.File.Open(savePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                using (var data = bitmap.Encode(
                    SkiaSupportedFormatConverter.ConvertToSKEncodedImageFormat(format), 100))
                {
                    data.SaveTo(fileStream);

                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning($"BitmapImageExtensions>>SaveTo>>Error saving to file {(Int32)format} {savePath}");
                Tracer.Warning($"Exception: {ex.Message}");

                return false;
            }
        }

        /// <summary>
        /// Vector images are rendered at the requested size. Raster images are decoded at full
        /// size, then scaled with high-quality filtering.
        /// </summary>
        internal static SKBitmap ToSkiaBitmap(this BitmapImageBase image, Int32 newWidth, Int32 newHeight)
        {
            // The bytes are tested, not IsVectorImage: a resized vector image holds PNG bytes.
            if (image.ToArray().IsVectorImage())
            {
                return image.VectorToBitmap(newWidth, newHeight).ToSkiaBitmap();
            }

            using (var fullBitmap = image.ToSkiaBitmap())
            {
                return fullBitmap
                    .Resize(new SKImageInfo(newWidth, newHeight), SKFilterQuality.High);
            }
        }

        internal static SKBitmap ToSkiaBitmap(this BitmapImageBase image) => image.ToArray().ToSkiaBitmap();

        /// <summary>
        /// The codec is used only to learn the size; decoding then forces RGBA8888, so later byte
        /// copies always see four bytes per pixel. Returns null when Skia does not recognise the
        /// format.
        /// </summary>
        internal static SKBitmap ToSkiaBitmap(this Byte[] imageBytes)
        {
            using (var memoryStream = new System.IO.MemoryStream(imageBytes))
            using (var codec = SKCodec.Create(memoryStream))
            {
                if (codec == null)
                {
                    Tracer.Warning("Image format is not supported");

                    return null;
                }

                var info = codec.Info;

                info.ColorType = SKColorType.Rgba8888;

                return SKBitmap.Decode(imageBytes, info);
            }
        }

        /// <summary>
        /// Null bytes give null. Raster input goes through a temporary BitmapImage that is resized
        /// (re-encoded as PNG), decoded again, and then disposed.
        /// </summary>
        internal static SKBitmap ToSkiaBitmap(this byte[] bytes, Int32 width, Int32 height)
        {
            if (bytes == null)
            {
                return null;
            }

            if (bytes.IsVectorImage())
            {
                return bytes.VectorToBitmap(width, height).ToSkiaBitmap();
            }

            using (var vectorImage = BitmapImage.FromArray(bytes))
            {
                vectorImage.Resize(width, height);
                return vectorImage.ToSkiaBitmap();
            }
        }

        internal static SKColor ToSkiaColor(this BitmapColor color) => new(color.ARGB);

        /// <summary>
        /// A null colour falls back to the given default.
        /// </summary>
        internal static SKColor ToSkiaColor(this BitmapColor? color, SKColor defaultColor) =>
            color == null ? defaultColor : new SKColor(color.Value.ARGB);
        #endregion

        #region Vector Image Conversion

        /// <summary>
        /// Verifies if the Source is a vector image.
        /// </summary>
        /// <param name="imageBytes">The image input as a byte array.</param>
        /// <returns>
        /// <see langword="true"/> if it is a vector image, otherwise <see langword="false"/>.
        /// </returns>
        public static Boolean IsVectorImage(this Byte[] imageBytes) =>
            !imageBytes.IsNullOrEmpty() && imageBytes[0] == MagicCodesForSvg.StartedLessThan;

        /// <summary>
        /// Converts a vector image to a <see cref="BitmapImage"/> 
        /// </summary>
        /// <param name="bitmapImage">The image input.</param>
        /// <param name="imageSize">The size of the resulting <see cref="BitmapImage"/>.</param>
        /// <returns>
        /// The image, after conversion; otherwise <see langword="null"/>.
        /// </returns>
        public static BitmapImage VectorToBitmap(this BitmapImageBase bitmapImage, PluginImageSize imageSize) =>
            VectorToBitmap(bitmapImage, imageSize, BitmapColor.Transparent);

        /// <summary>
        /// Converts a vector image to a <see cref="BitmapImage"/> 
        /// </summary>
        /// <param name="bitmapImage">The image input.</param>
        /// <param name="imageSize">The size of the resulting <see cref="BitmapImage"/>.</param>
        /// <param name="bitmapColor">The background for the resulting <see cref="BitmapImage"/></param>
        /// <returns>
        /// The image, after conversion; otherwise <see langword="null"/>.
        /// </returns>
        public static BitmapImage VectorToBitmap(this BitmapImageBase bitmapImage, PluginImageSize imageSize, BitmapColor bitmapColor) =>
            VectorToBitmap(bitmapImage, imageSize.GetSize(), imageSize.GetSize(), bitmapColor);
        /// <summary>
        /// Converts a vector image to a <see cref="BitmapImage"/> 
        /// </summary>
        /// <param name="bitmapImage">The image input.</param>
        /// <param name="width">The <see cref="Int32"/> of the resulting <see cref="BitmapImage"/>.</param>
        /// <param name="height">The <see cref="Int32"/> of the resulting <see cref="BitmapImage"/>.</param>
        /// <returns>
        /// The image, after conversion; otherwise <see langword="null"/>.
        /// </returns>
        public static BitmapImage VectorToBitmap(this BitmapImageBase bitmapImage, Int32 width, Int32 height) =>
            VectorToBitmap(bitmapImage, width, height, BitmapColor.Transparent);

        /// <summary>
        /// Converts a vector image to a <see cref="BitmapImage"/> 
        /// </summary>
        /// <param name="bitmapImage">The image input.</param>
        /// <param name="width">The <see cref="Int32"/> of the resulting <see cref="BitmapImage"/>.</param>
        /// <param name="height">The <see cref="Int32"/> of the resulting <see cref="BitmapImage"/>.</param>
        /// <param name="bitmapColor">The background for the resulting <see cref="BitmapImage"/></param>
        /// <returns>
        /// The image, after conversion; otherwise <see langword="null"/>.
        /// </returns>
        public static BitmapImage VectorToBitmap(this BitmapImageBase bitmapImage, Int32 width, Int32 height, BitmapColor bitmapColor)
        {
            if (bitmapImage == null)
            {
                return null;
            }

            return VectorToBitmap(bitmapImage.ToArray(), width, height, bitmapColor);
        }

        /// <summary>
        /// Converts a vector image to a <see cref="BitmapImage"/> 
        /// </summary>
        /// <param name="imageBytes">The image input.</param>
        /// <param name="width">The <see cref="Int32"/> of the resulting <see cref="BitmapImage"/>.</param>
        /// <param name="height">The <see cref="Int32"/> of the resulting <see cref="BitmapImage"/>.</param>
        /// <returns>
        /// The image, after conversion; otherwise <see langword="null"/>.
        /// </returns>
        public static BitmapImage VectorToBitmap(this Byte[] imageBytes, Int32 width, Int32 height) =>
            VectorToBitmap(imageBytes, width, height, BitmapColor.Transparent);

        public static BitmapImage VectorToBitmap(this Byte[] imageBytes, Int32 width, Int32 height,
            BitmapColor bitmapColor)
        {
            // Non-vector bytes come back as a raster image as they are; width, height and
            // background are ignored.
            if (!imageBytes.IsVectorImage()) return BitmapImage.FromArray(imageBytes);

            // Read as UTF-8 and trimmed so surrounding whitespace does not reach the parser.
            // Markup that fails to load gives null.
            var svgInput = System.Text.Encoding.UTF8.GetString(imageBytes).Trim();

            VectorImage vectorImage = new();

            return vectorImage.Load(svgInput) ? vectorImage.ToBitmap(width, height, bitmapColor) : null;
        }

        #endregion

    }
#endregion
}
