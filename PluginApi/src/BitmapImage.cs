/*
 * Wraps image bytes and records whether they decode, their size and their frame count. Every
 * factory turns its input into a byte array and hands it to TryCreateFromArray, whose constructor
 * passes the bytes to the base class. The base constructor calls the overridden SetBytes, which
 * runs UpdateImageInfo before this class's constructor body. Raster bytes that cannot be read are
 * swapped for a default notification picture from embedded resources. File, Base64, resource and
 * SVG failures are logged through Tracer and reported as false with a null image.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Zalbevan
{
    using System.Diagnostics;

    using SkiaSharp;

    [Serializable]
    [DebuggerDisplay(@"{this._bytes.Length.ToString(""N0"")} bytes, size {this.Width}x{this.Height}, vector {this.IsVectorImage}, frames {this.FrameCount}")]
    public sealed class BitmapImage : BitmapImageBase
    {
        public Int32 FrameCount { get; private set; } = 0;

        public Boolean IsSupportedFormat { get; private set; } = false;

        /// <summary>
        /// Highest quality the encoders take (0–100); lossless formats ignore it.
        /// </summary>
        public const Int32 LossyQualityMax = 100;

        private BitmapImage(Byte[] bytes) : base(bytes)
        {
        }

        /// <summary>
        /// Also reached from the base constructor, so each new image is measured as soon as its
        /// bytes are set.
        /// </summary>
        internal override void SetBytes(Byte[] bytes)
        {
            base.SetBytes(bytes);
            this.UpdateImageInfo();
        }

        public void UpdateImageInfo()
        {
            this.IsSupportedFormat = true;

            // Vector images are not measured, so Width and Height keep -1 and FrameCount keeps 0.
            if (this.IsVectorImage)
            {
                return;
            }

            var imageInfo = this.GetImageInfo();

            if (imageInfo == null)
            {
                Tracer.Warning("UpdateImageInfo(): IsSupportedFormat false, imageInfo null");
                this.IsSupportedFormat = false;

                // base.SetBytes is called rather than the override so the replacement does not run
                // UpdateImageInfo again.
                var imageBytes = EmbeddedResources.ReadBinaryFile("PluginApi.DefaultResources.Graphics.Notification64x64.png");
                base.SetBytes(imageBytes);

                imageInfo = this.GetImageInfo();

                // If even the default picture cannot be read, size and frame count are left
                // unchanged.
                if (imageInfo == null)
                {
                    Tracer.Warning("UpdateImageInfo(): Replace UnknownImage with DefaultResources.Notification64x64.png");
                    return;
                }
            }

            this.SetSize(imageInfo.Width, imageInfo.Height);
            this.FrameCount = imageInfo.FrameCount;
        }

        public BitmapImage Copy() => new BitmapImage((Byte[])this.ToArray().Clone());

        /// <summary>
        /// A grey copy of the image as PNG bytes, for the state of a two-state command that has no
        /// image of its own. Each pixel takes the Rec. 709 luma of its colour and keeps its alpha;
        /// a vector image is first rendered at the largest button size, 90×90. Returns null when the
        /// bytes cannot be decoded.
        /// </summary>
        public Byte[] MakeGrayscaleBytes()
        {
            using (var bitmap = this.IsVectorImage ? this.VectorToBitmap(PluginImageSize.Width90)?.ToSkiaBitmap() : this.ToSkiaBitmap())
            {
                if (bitmap == null)
                {
                    Tracer.Warning("MakeGrayscaleBytes(): image cannot be decoded");
                    return null;
                }

                using (var grayscaleBitmap = new SKBitmap(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Premul))
                using (var canvas = new SKCanvas(grayscaleBitmap))
                using (var paint = new SKPaint())
                {
                    paint.ColorFilter = SKColorFilter.CreateColorMatrix(new Single[]
                    {
                        0.2126f, 0.7152f, 0.0722f, 0, 0,
                        0.2126f, 0.7152f, 0.0722f, 0, 0,
                        0.2126f, 0.7152f, 0.0722f, 0, 0,
                        0,       0,       0,       1, 0,
                    });
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawBitmap(bitmap, 0, 0, paint);
                    canvas.Flush();

                    return grayscaleBitmap.ToArray();
                }
            }
        }

        public static BitmapImage FromImageBase(BitmapImageBase bitmapImageBase) => TryCreateFromArray(bitmapImageBase?.ToArray(), out var bitmapImage) ? bitmapImage : null;
        public static BitmapImage FromArray(Byte[] bytes) => TryCreateFromArray(bytes, out var bitmapImage) ? bitmapImage : null;

        public static Boolean TryCreateFromArray(Byte[] bytes, out BitmapImage bitmapImage)
        {
            bitmapImage = bytes == null ? null : new BitmapImage(bytes);
            return bitmapImage.IsValid();
        }

        public static BitmapImage FromFile(String filePath) => TryCreateFromFile(filePath, out var bitmapImage) ? bitmapImage : null;

        public static Boolean TryCreateFromFile(String filePath, out BitmapImage bitmapImage)
        {
            if (!File.Exists(filePath))
            {
                bitmapImage = null;
                return false;
            }

            // Files larger than 8,388,608 bytes (8 MiB) are refused before anything is read.
            if (IoHelpers.GetFileSize(filePath) > 8388608)
            {
                Tracer.Warning($"Decompressed image size is bigger than 8388608; {filePath}");
                bitmapImage = null;
                return false;
            }

            return BitmapImage.TryCreateFromArray(IoHelpers.ReadBinaryFile(filePath), out bitmapImage);
        }

        public static BitmapImage FromBase64String(String base64String) => TryCreateFromBase64String(base64String, out var bitmapImage) ? bitmapImage : null;

        public static Boolean TryCreateFromBase64String(String base64String, out BitmapImage bitmapImage)
        {
            var success = default(Boolean);

            try
            {
                // Convert.FromBase64String throws on null or malformed text, which lands in the
                // catch below.
                var bytes = Convert.FromBase64String(base64String);
                success = BitmapImage.TryCreateFromArray(bytes, out bitmapImage);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Base64 string length {base64String?.Length} ends with 'AA'");

                bitmapImage = null;
                success = false;
            }

            return success;
        }

        public static BitmapImage FromResource(Assembly assembly, String filePath) => TryCreateFromResource(assembly, filePath, out var bitmapImage) ? bitmapImage : null;

        public static Boolean TryCreateFromResource(Assembly assembly, String filePath, out BitmapImage bitmapImage)
        {
            var success = default(Boolean);

            try
            {
                // FindFile resolves the given name within the assembly before its bytes are read;
                // a failure in either step is caught.
                filePath = assembly.FindFile(filePath);
                success = TryCreateFromArray(assembly.ReadBinaryFile(filePath), out bitmapImage);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Assembly.ReadBinaryFile() failed to read file {filePath}");

                bitmapImage = null;
                success = false;
            }

            return success;
        }

        public static BitmapImage FromSvg(String xml) => TryCreateFromSvg(xml, out var bitmapImage) ? bitmapImage : null;

        public static Boolean TryCreateFromSvg(String xml, out BitmapImage bitmapImage)
        {
            var success = default(Boolean);

            try
            {
                // The SVG text becomes UTF-8 bytes, and the base class decides from those bytes
                // whether the image is vector; null text throws and is caught.
                var bitmapBytes = Encoding.UTF8.GetBytes(xml);
                success = TryCreateFromArray(bitmapBytes, out bitmapImage);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Failed to create a BitmapImage from SVG");

                bitmapImage = null;
                success = false;
            }

            return success;
        }
    }
}
