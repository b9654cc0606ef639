namespace Zalbevan
{
    using System;

    using SkiaSharp;

    /// <summary>
    /// Maps the file formats of BitmapImageFormat to the encoder formats the graphics library can
    /// write. BMP and the raw pixel formats (RGB565, RGB888) have no encoder; BitmapImageBytes
    /// writes them.
    /// </summary>
    public static class SkiaSupportedFormatConverter
    {
        /// <summary>
        /// Png maps to Png. The library has no BMP encoder (encoding to Bmp yields no data), so Bmp
        /// throws NotSupportedException, as a raw pixel format does.
        /// </summary>
        public static SKEncodedImageFormat ConvertToSKEncodedImageFormat(BitmapImageFormat format)
        {
            switch (format)
            {
                case BitmapImageFormat.Png:
                    return SKEncodedImageFormat.Png;
            }

            throw new NotSupportedException($"{format} has no encoder in the graphics library.");
        }
    }
}
