/*
 * Turns a bitmap image or a raw buffer of four bytes per pixel into packed 16-bit RGB565 bytes, or
 * 24-bit RGB888 bytes. The 565 output can optionally put the high byte first. The BitmapImage
 * extensions read the width, height and pixel bytes, then pass them to the format switch, which
 * calls the raw-buffer converters.
 */
namespace Zalbevan
{
    using System;

    public static class BitmapImageBytes
    {
        public static Byte[] ConvertToRgb565(this BitmapImage bitmapImage, Boolean swapBytes)
            => bitmapImage.ConvertToRgb(swapBytes ? BitmapImageFormat.Rgb565SwappedBytes : BitmapImageFormat.Rgb565);

        public static Byte[] ConvertToRgb888(this BitmapImage bitmapImage)
            => bitmapImage.ConvertToRgb(BitmapImageFormat.Rgb888);

        /// <summary>
        /// Width and height come from the image info rather than the byte array, so a mismatch
        /// between them is caught by the length checks below.
        /// </summary>
        public static Byte[] ConvertToRgb(this BitmapImage bitmapImage, BitmapImageFormat imageFormat)
        {
            var info = bitmapImage.GetImageInfo();
            var width = info.Width;
            var height = info.Height;

            return ConvertToRgb(bitmapImage.GetArgbBytes(), width, height, imageFormat);
        }

        public static Byte[] ConvertToRgb565(Byte[] argbBytes, Int32 width, Int32 height, Boolean swapBytes)
        {
            argbBytes.CheckNullArgument(nameof(argbBytes));

            var area = width * height;

            // The input must hold exactly width times height pixels of four bytes each; for
            // example, 2 x 2 needs 16 bytes.
            if (argbBytes.Length != area * 4)
            {
                Tracer.Error($"Image {width} x {height}: byte array length {argbBytes.Length} does not match the expected length {area * 4}");

                // A wrong-sized input yields a zero-filled array of the output size instead of an
                // exception.
                return new Byte[area * 2];
            }

            var bytes = new Byte[area * 2];
            var argbPosition = 0;
            var bytePosition = 0;

            for (var pixelNum = 0; pixelNum < area; pixelNum++)
            {
                // Byte 0 fills the low five bits, byte 1 the middle six and byte 2 the top five,
                // keeping each byte's high bits. So 0xFF,0x00,0x00 gives 0x001F and 0x00,0x00,0xFF
                // gives 0xF800.
                var val = (argbBytes[argbPosition] & 0xF8) >> 3;

                argbPosition++;

                val |= (argbBytes[argbPosition] & 0xFC) << 3;

                argbPosition++;

                val |= (argbBytes[argbPosition] & 0xF8) << 8;

                argbPosition++;
                // The fourth byte of each pixel is skipped and never reaches the output.
                argbPosition++;

                // Swapped output writes the high byte first, so 0xF800 becomes F8 00; otherwise it
                // is written low byte first, as 00 F8.
                if (swapBytes)
                {
                    bytes[bytePosition] = (Byte)(val >> 8);

                    bytePosition++;

                    bytes[bytePosition] = (Byte)(val & 0xFF);

                    bytePosition++;

                    continue;
                }

                bytes[bytePosition] = (Byte)(val & 0xFF);

                bytePosition++;

                bytes[bytePosition] = (Byte)(val >> 8);

                bytePosition++;
            }

            return bytes;
        }

        public static Byte[] ConvertToRgb888(Byte[] argbBytes, Int32 width, Int32 height)
        {
            argbBytes.CheckNullArgument(nameof(argbBytes));

            var area = width * height;

            if (argbBytes.Length != area * 4)
            {
                Tracer.Error($"Image {width} x {height}: byte array length {argbBytes.Length} does not match the expected length {area * 4}");

                return new Byte[area * 3];
            }

            var bytes = new Byte[area * 3];
            var argbPosition = 0;
            var bytePosition = 0;

            for (var pixelNum = 0; pixelNum < area; pixelNum += 1)
            {
                // The first three input bytes are written in reverse order and the fourth is
                // dropped, so b0,b1,b2,b3 becomes b2,b1,b0.
                bytes[bytePosition] = argbBytes[argbPosition + 2];
                bytePosition++;
                bytes[bytePosition] = argbBytes[argbPosition + 1];
                bytePosition++;
                bytes[bytePosition] = argbBytes[argbPosition];
                bytePosition++;
                argbPosition += 4;
            }

            return bytes;
        }

        public static Byte[] ConvertToRgb(Byte[] argbBytes, Int32 width, Int32 height, BitmapImageFormat imageFormat)
        {
            switch (imageFormat)
            {
                case BitmapImageFormat.Rgb565:

                    return ConvertToRgb565(argbBytes, width, height, false);

                case BitmapImageFormat.Rgb888:

                    return ConvertToRgb888(argbBytes, width, height);

                case BitmapImageFormat.Rgb565SwappedBytes:

                    return ConvertToRgb565(argbBytes, width, height, true);
            }
            // Any other value, including an undefined cast integer, ends here.
            throw new NotSupportedException($"Conversion to {imageFormat} is not supported.");
        }
    }
}
