/*
 * Turns a buffer of four bytes per pixel, taken from a bitmap image or passed in directly, into
 * packed 16-bit or three-byte pixels. The extension overloads read the image size and bytes and
 * pass them to the array-based ConvertToRgb, which picks the 565 or 888 routine by format. The
 * fourth byte of each pixel is dropped by both routines.
 */
namespace Zalbevan
{
    using System;

    public static class BitmapImageBytes
    {
        /// <summary>
        /// A true swapBytes selects big-endian output, which puts the high byte of each 16-bit
        /// pixel first.
        /// </summary>
        public static Byte[] ConvertToRgb565(this BitmapImage bitmapImage, Boolean swapBytes) => ConvertToRgb(bitmapImage, swapBytes ? BitmapImageFormat.Rgb565BE : BitmapImageFormat.Rgb565LE);

        public static Byte[] ConvertToRgb888(this BitmapImage bitmapImage) => ConvertToRgb(bitmapImage, BitmapImageFormat.Rgb888);

        public static Byte[] ConvertToRgb(this BitmapImage bitmapImage, BitmapImageFormat imageFormat)
        {
            var info = bitmapImage.GetImageInfo();

            var width  = info.Width;
            var height = info.Height;

            return ConvertToRgb(bitmapImage.GetArgbBytes(), width, height, imageFormat);
        }

        public static Byte[] ConvertToRgb565(Byte[] argbBytes, Int32 width, Int32 height, Boolean swapBytes)
        {
            argbBytes.CheckNullArgument(nameof(argbBytes));

            var pixelCount = width * height;

            // On a size mismatch the error is logged and an all-zero buffer of the expected output
            // size is returned instead of throwing.
            if (argbBytes.Length != pixelCount * 4)
            {
                Tracer.Error($"Image {width} x {height} doesn't match {nameof(argbBytes)} length {argbBytes.Length} (length should be {pixelCount * 4})");
                return new Byte[pixelCount * 2];
            }

            var bitmap = new Byte[pixelCount * 2];

            var r = 0;
            var w = 0;

            for (var i = 0; i < pixelCount; i++)
            {
                // Keeps the top 5, 6 and 5 bits of the first three bytes, placing byte 0 in bits
                // 0-4, byte 1 in bits 5-10 and byte 2 in bits 11-15, then skips the fourth byte.
                // For input bytes FF 00 00 the pixel is 0x001F.
                var p = (argbBytes[r] & 0b11111000) >> 3;
                r += 1;
                p |= (argbBytes[r] & 0b11111100) << 3;
                r += 1;
                p |= (argbBytes[r] & 0b11111000) << 8;
                r += 1;
                r += 1;

                // Big-endian order writes 0x001F as 00 1F, while the default branch below writes
                // 1F 00.
                if (swapBytes)
                {
                    bitmap[w] = (Byte)(p >> 8);
                    w += 1;
                    bitmap[w] = (Byte)(p & 0xFF);
                    w += 1;
                    continue;
                }

                bitmap[w] = (Byte)(p & 0xFF);
                w += 1;
                bitmap[w] = (Byte)(p >> 8);
                w += 1;
            }

            return bitmap;
        }

        public static Byte[] ConvertToRgb888(Byte[] argbBytes, Int32 width, Int32 height)
        {
            argbBytes.CheckNullArgument(nameof(argbBytes));

            var pixelCount = width * height;

            if (argbBytes.Length != pixelCount * 4)
            {
                Tracer.Error($"Image {width} x {height} doesn't match {nameof(argbBytes)} length {argbBytes.Length} (length should be {pixelCount * 4})");
                return new Byte[pixelCount * 3];
            }

            var bitmap = new Byte[pixelCount * 3];

            var r = 0;
            var w = 0;

            for (var i = 0; i < pixelCount; i++)
            {
                // Writes the first three input bytes in reverse order, so input B0 B1 B2 A becomes
                // B2 B1 B0, and then r skips all four input bytes.
                bitmap[w] = argbBytes[r + 2];
                w++;

                bitmap[w] = argbBytes[r + 1];
                w++;

                bitmap[w] = argbBytes[r];
                w++;

                r += 4;
            }

            return bitmap;
        }

        public static Byte[] ConvertToRgb(Byte[] argbBytes, Int32 width, Int32 height, BitmapImageFormat imageFormat)
        {
            switch (imageFormat)
            {
                case BitmapImageFormat.Rgb565LE:
                case BitmapImageFormat.Rgb565BE:
                    return ConvertToRgb565(argbBytes, width, height, imageFormat == BitmapImageFormat.Rgb565BE);

                case BitmapImageFormat.Rgb888:
                    return ConvertToRgb888(argbBytes, width, height);

                // Only the two 565 formats and Rgb888 are handled, and any other value throws.
                default:
                    throw new NotSupportedException($"{nameof(ConvertToRgb)} does not support imageFormat {imageFormat}");
            }
        }
    }
}
