/*
 * Turns a bitmap image or a raw buffer of four bytes per pixel into packed 16-bit RGB565 bytes,
 * 24-bit RGB888 bytes or a 32-bit BMP file. The 565 output can optionally put the high byte first.
 * The BitmapImage extensions read the width, height and pixel bytes, then pass them to the format
 * switch, which calls the raw-buffer converters.
 */
namespace Zalbevan
{
    using System;
    using System.IO;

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
                var pixel = (argbBytes[argbPosition] & 0xF8) >> 3;

                argbPosition++;

                pixel |= (argbBytes[argbPosition] & 0xFC) << 3;

                argbPosition++;

                pixel |= (argbBytes[argbPosition] & 0xF8) << 8;

                argbPosition++;
                // The fourth byte of each pixel is skipped and never reaches the output.
                argbPosition++;

                // Swapped output writes the high byte first, so 0xF800 becomes F8 00; otherwise it
                // is written low byte first, as 00 F8.
                if (swapBytes)
                {
                    bytes[bytePosition] = (Byte)(pixel >> 8);

                    bytePosition++;

                    bytes[bytePosition] = (Byte)(pixel & 0xFF);

                    bytePosition++;

                    continue;
                }

                bytes[bytePosition] = (Byte)(pixel & 0xFF);

                bytePosition++;

                bytes[bytePosition] = (Byte)(pixel >> 8);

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

        /// <summary>
        /// A BMP file of the pixels: the 14-byte file header, a 108-byte version 4 info header whose
        /// bit masks keep the alpha channel (the 40-byte header has none), then the rows from the
        /// bottom up, each pixel as the third, second, first and fourth input byte (blue, green, red,
        /// alpha for the red-first pixels the decoder gives).
        /// </summary>
        public static Byte[] ConvertToBmp(Byte[] argbBytes, Int32 width, Int32 height)
        {
            argbBytes.CheckNullArgument(nameof(argbBytes));

            const Int32 HeadersSize = 14 + 108;
            var rowSize = width * 4;

            using (var stream = new MemoryStream(HeadersSize + (rowSize * height)))
            using (var writer = new BinaryWriter(stream))
            {
                // File header: "BM", the file size, two reserved words, where the pixels start.
                writer.Write((UInt16)0x4D42);
                writer.Write(HeadersSize + (rowSize * height));
                writer.Write(0);
                writer.Write(HeadersSize);

                // Info header: its size, width, height (positive, so the rows run bottom-up), one
                // plane, 32 bits per pixel, bit-field compression, the pixel bytes, 72 dpi, no
                // palette; then the red, green, blue and alpha masks, the sRGB colour space and the
                // 48 bytes of end points and gamma that sRGB leaves unused.
                writer.Write(108);
                writer.Write(width);
                writer.Write(height);
                writer.Write((UInt16)1);
                writer.Write((UInt16)32);
                writer.Write(3);
                writer.Write(rowSize * height);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0L);
                writer.Write(0x00FF0000);
                writer.Write(0x0000FF00);
                writer.Write(0x000000FF);
                writer.Write(0xFF000000);
                writer.Write(0x73524742);
                writer.Write(new Byte[48]);

                for (var row = height - 1; row >= 0; row--)
                {
                    for (var position = row * rowSize; position < (row + 1) * rowSize; position += 4)
                    {
                        writer.Write(new[] { argbBytes[position + 2], argbBytes[position + 1], argbBytes[position], argbBytes[position + 3] });
                    }
                }

                writer.Flush();
                return stream.ToArray();
            }
        }

        public static Byte[] ConvertToRgb(Byte[] argbBytes, Int32 width, Int32 height, BitmapImageFormat imageFormat)
        {
            switch (imageFormat)
            {
                case BitmapImageFormat.Bmp:

                    return ConvertToBmp(argbBytes, width, height);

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
