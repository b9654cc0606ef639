namespace Zalbevan
{
    using System;

    using SkiaSharp;

    /// <summary>
    /// Maps the file formats of BitmapImageFormat to the encoder formats the graphics library can
    /// write. The raw pixel formats (RGB565, RGB888) have no encoder; BitmapImageBytes packs them.
    /// </summary>
    public static class SkiaSupportedFormatConverter
    {
        /// <summary>
        /// Png maps to Png. The library has no BMP encoder (encoding to Bmp yields no data), so Bmp
        /// is written as PNG, which is lossless as well and which every reader of these bytes
        /// decodes. A raw pixel format throws NotSupportedException.
        /// </summary>
        public static SKEncodedImageFormat ConvertToSKEncodedImageFormat(BitmapImageFormat format)
        {
            switch (format)
            {
                case BitmapImageFormat.Png:
                case BitmapImageFormat.Bmp:
                    return SKEncodedImageFormat.Png;
            }

            throw new NotSupportedException($"{format} is a raw pixel format and has no encoder.");
        }
    }
}
