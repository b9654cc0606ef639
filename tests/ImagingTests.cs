/*
 * Checks how the host turns action images into pixels: command images drawn as BMP and re-encoded,
 * SVG icons rasterized and resized, images from an installed image library, unreadable files, raw
 * RGB565 packing, rotation, CSS colour parsing and the size tables. Most tests start an
 * ExampleHost and ask its plugin for an image through a proxy call, then decode the result with
 * GetArgbBytes and sample single pixels with Pixel. The rest call the static helpers directly,
 * with no plugin running.
 */
namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Linq;

    using Xunit;

    public class ImagingTests
    {
        /// <summary>
        /// Builds an action string for the example plugin, so a short class name such as
        /// "CounterCommand" becomes the full action name under the plugin name "Example".
        /// </summary>
        private static ActionString Action(String className, String parameter = null) => new ActionString("Example", "Zalbevan.Example." + className, parameter);

        /// <summary>
        /// Reads the four bytes of one pixel at offset ((y * width) + x) * 4. For the 60-wide icon
        /// at (10, 30) that is (30 * 60 + 10) * 4 = 7240. As the checks read it, byte 3 is alpha.
        /// </summary>
        internal static Byte[] Pixel(Byte[] rgbaBytes, Int32 width, Int32 x, Int32 y) => rgbaBytes.Skip(((y * width) + x) * 4).Take(4).ToArray();

        [Fact]
        public void CommandImageIsDrawnWithTextAndEncoded()
        {
            using var example = new ExampleHost();
            Assert.True(example.Plugin.TryGetActionImageProxy(Action("CounterCommand", "a"), PluginImageSize.Width50, out var image));

            // BitmapBuilder's own format is BMP; the host turns it into PNG and the device's RGB565.
            Assert.Equal(new Byte[] { (Byte)'B', (Byte)'M' }, image.ToArray().Take(2));
            Assert.Equal((50, 50), (image.Width, image.Height));
            var png = image.ToArray(BitmapImageFormat.Png);
            // Every PNG starts with the byte 0x89, so this confirms the re-encoding happened
            // rather than the BMP bytes being passed through.
            Assert.Equal(0x89, png[0]);
            // RGB565 takes two bytes per pixel and RGB888 three, with no header, so for 50 × 50
            // the lengths are 5000 and 7500.
            Assert.Equal(50 * 50 * 2, image.ToArray(BitmapImageFormat.Rgb565).Length);
            Assert.Equal(50 * 50 * 3, image.ToArray(BitmapImageFormat.Rgb888).Length);

            // The count is drawn in white, in the default font, over the blue circle on black.
            var pixels = png.GetArgbBytes();
            // The corner lies outside the circle, so it keeps the opaque black background.
            Assert.Equal(new Byte[] { 0, 0, 0, 255 }, Pixel(pixels, 50, 0, 0));
            // Counts pixels whose first three channels are all above 200. More than ten such
            // near-white pixels means some text was drawn.
            Assert.True(Enumerable.Range(0, 50 * 50).Count(i => pixels[i * 4] > 200 && pixels[(i * 4) + 1] > 200 && pixels[(i * 4) + 2] > 200) > 10);
        }

        [Fact]
        public void SvgImageIsDrawnAtTheSizeAskedFor()
        {
            using var example = new ExampleHost();
            Assert.True(example.Plugin.TryGetActionImageProxy(Action("LogoCommand"), PluginImageSize.Width60, out var image));
            // The logo comes back as a vector image. It still passes bitmap verification before it
            // has been rasterized.
            Assert.True(image.IsVectorImage);
            Assert.True(image.VerifyBitmapImage());

            using (var bitmap = image.VectorToBitmap(PluginImageSize.Width60))
            {
                Assert.Equal((60, 60), (bitmap.Width, bitmap.Height));
                var pixels = bitmap.GetArgbBytes();
                // Two colours, so the icon keeps them: the green circle, transparent corners.
                Assert.Equal(new Byte[] { 0x2E, 0x7D, 0x32, 255 }, Pixel(pixels, 60, 10, 30));
                // Only alpha is checked at the corner, because a fully transparent pixel's colour
                // bytes carry no meaning.
                Assert.Equal(0, Pixel(pixels, 60, 0, 0)[3]);
            }

            // Resized twice, it is drawn at the second size.
            Assert.True(image.Resize(40, 40) && image.Resize(30, 30));
            // Re-reading the stored bytes as a new image shows that the second Resize replaced the
            // first instead of scaling an already scaled picture.
            var resized = BitmapImage.FromArray(image.ToArray());
            Assert.Equal((30, 30), (resized.Width, resized.Height));
        }

        [Fact]
        public void LibraryImageComesFromTheInstalledLibrary()
        {
            using var example = new ExampleHost();
            Assert.True(example.Plugin.TryGetActionLibraryImageProxy(Action("StarCommand"), out var imageName, out var libraryName));
            // The proxy gives only names: the image name and the library file it lives in. The
            // pixels come from PluginImages, which looks them up by those two names.
            Assert.Equal(("Star.png", "Example.Images.ldi"), (imageName, libraryName));

            foreach (var size in new[] { PluginImageSize.Width50, PluginImageSize.Width60, PluginImageSize.Width90 })
            {
                using (var image = PluginImages.Instance.GetImage(imageName, libraryName, size))
                {
                    // The same library image is produced at each requested size. GetSize gives the
                    // side in pixels, so the image is square.
                    Assert.Equal((size.GetSize(), size.GetSize()), (image.Width, image.Height));
                }
            }
        }

        [Fact]
        public void CorruptImageFileFailsVerification()
        {
            using var example = new ExampleHost();
            var filePath = Path.Combine(TestPaths.NewTemporaryDirectory(), "corrupt.png");
            // Sixteen bytes that the plugin cannot read as a picture, written to a fresh temporary
            // folder so that no other test sees the file.
            File.WriteAllBytes(filePath, new Byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4, 5, 6, 7, 8 });

            // The proxy call still succeeds; the failure shows up only in the format and
            // verification checks below.
            Assert.True(example.Plugin.TryGetActionImageProxy(Action("PictureCommand", filePath), PluginImageSize.Width60, out var image));

            // The unreadable bytes are swapped for the notification picture, which verification refuses.
            Assert.False(image.IsSupportedFormat);
            Assert.False(image.VerifyBitmapImage());
        }

        [Fact]
        public void Rgb565PacksTheTopBitsAndSwapsBytesOnRequest()
        {
            // Four pixels of four bytes: the first byte fills bits 0-4, the second bits 5-10, the third bits 11-15.
            var pixels = new Byte[] { 0xFF, 0x00, 0x00, 0xFF, 0x00, 0xFF, 0x00, 0xFF, 0x00, 0x00, 0xFF, 0x00, 0x07, 0x03, 0x07, 0xFF };

            // A worked trace of the packing. Pixel 0 (FF,00,00) gives 0x001F, stored low byte
            // first as 1F 00. Pixel 1 (00,FF,00) gives 0x3F << 5 = 0x07E0, stored as E0 07. Pixel
            // 2 (00,00,FF) gives 0x1F << 11 = 0xF800, stored as 00 F8. Pixel 3 (07,03,07) loses
            // every bit to the shifts, so it becomes 0000.
            Assert.Equal(new Byte[] { 0x1F, 0x00, 0xE0, 0x07, 0x00, 0xF8, 0x00, 0x00 }, BitmapImageBytes.ConvertToRgb(pixels, 2, 2, BitmapImageFormat.Rgb565));
            // Rgb565Flip writes each 16-bit value high byte first, so each pair from the line
            // above appears swapped.
            Assert.Equal(new Byte[] { 0x00, 0x1F, 0x07, 0xE0, 0xF8, 0x00, 0x00, 0x00 }, BitmapImageBytes.ConvertToRgb(pixels, 2, 2, BitmapImageFormat.Rgb565Flip));
            
            // Pixel bytes that don't match the size give zeros of the output's length.
            Assert.Equal(new Byte[6], BitmapImageBytes.ConvertToRgb(pixels, 3, 1, BitmapImageFormat.Rgb565));
        }

        [Fact]
        public void RotationTurnsClockwiseAndSwapsTheSides()
        {
            using (var builder = new BitmapBuilder(4, 2))
            {
                // Red on the left half, transparent on the right.
                builder.FillRectangle(0, 0, 2, 2, BitmapColor.Red);

                // Turning clockwise sends (x, y) to (1 - y, x) in the 2 × 4 result. Red source
                // pixels at x 0–1 land in rows 0–1, and transparent ones at x 2–3 land in rows
                // 2–3.
                var quarter = builder.ToArray(BitmapImageFormat.Bmp, BitmapRotation.Rotate90).ToImage();
                Assert.Equal((2, 4), (quarter.Width, quarter.Height));
                var pixels = quarter.GetArgbBytes();
                Assert.Equal(new Byte[] { 255, 0, 0, 255 }, Pixel(pixels, 2, 0, 0));
                Assert.Equal(0, Pixel(pixels, 2, 1, 3)[3]);

                // A half turn sends (x, y) to (3 - x, 1 - y), so the top-left result pixel comes
                // from the transparent bottom-right and (3, 1) comes from the red (0, 0).
                var half = builder.ToArray(BitmapImageFormat.Png, BitmapRotation.Rotate180).GetArgbBytes();
                Assert.Equal(0, Pixel(half, 4, 0, 0)[3]);
                Assert.Equal(new Byte[] { 255, 0, 0, 255 }, Pixel(half, 4, 3, 1));
            }

            // An odd side keeps every row and column.
            using (var odd = new BitmapBuilder(3, 3))
            {
                odd.Clear(BitmapColor.Red);
                var turned = odd.ToArray(BitmapImageFormat.Png, BitmapRotation.Rotate90).GetArgbBytes();
                // Every one of the nine rotated pixels is opaque, so no row or column was lost or
                // shifted in when the side is odd.
                Assert.All(Enumerable.Range(0, 9), i => Assert.Equal(255, turned[(i * 4) + 3]));
            }
        }

        [Fact]
        public void ColoursParseAsCssWritesThem()
        {
            (String Text, UInt32 Argb)[] colours =
            {
                ("#F80", 0xFFFF8800), ("#11223344", 0x44112233), ("rgb(255 0 0 / 50%)", 0x80FF0000),
                ("rgba(0, 0, 255, 0.5)", 0x800000FF), ("hsl(120, 100%, 25%)", 0xFF008000), ("hwb(0 0% 0%)", 0xFFFF0000), ("hwb(0 60% 60%)", 0xFF808080), ("Green", 0xFF008000),
            };
            // The eight-digit hex form lists alpha last, so "#11223344" becomes ARGB 0x44112233.
            // In "hwb(0 60% 60%)" whiteness and blackness add up to over 100%, which gives the
            // grey 0x80.
            foreach (var (text, argb) in colours)
            {
                Assert.True(BitmapColor.TryParse(text, out var colour), text);
                Assert.Equal(argb, colour.ARGB);
            }

            // Rejected inputs include a five-digit hex, an rgb() with two components, the empty
            // string, and the SVG words "none" and "url(...)".
            Assert.All(new[] { "none", "url(#a)", "#12345", "rgb(1,2)", "" }, text => Assert.False(BitmapColor.TryParse(text, out _), text));
        }

        [Fact]
        public void SizesMapToPixelsFoldersButtonsAndFonts()
        {
            Assert.Equal(new[] { 50, 60, 90 }, new[] { PluginImageSize.Width50, PluginImageSize.Width60, PluginImageSize.Width90 }.Select(s => s.GetSize()));
            // A size of None still falls back to the "90x90" folder.
            Assert.Equal(new[] { "50x50", "60x60", "90x90", "90x90" }, new[] { PluginImageSize.Width50, PluginImageSize.Width60, PluginImageSize.Width90, PluginImageSize.None }.Select(s => s.GetFolderName()));
            // Button sizes are not always square: Width60 gives a 60 × 52 button.
            Assert.Equal((52, 52), (PluginImageSize.Width50.GetButtonWidth(), PluginImageSize.Width50.GetButtonHeight()));
            Assert.Equal((60, 52), (PluginImageSize.Width60.GetButtonWidth(), PluginImageSize.Width60.GetButtonHeight()));
            Assert.Equal(PluginImageSize.Width60, "Width60".GetImageSize());
            // A name that is not a size enum member parses as None.
            Assert.Equal(PluginImageSize.None, "Large".GetImageSize());
            Assert.Equal(PluginImageSize.Width90, DeviceType.MuteBox.GetDefaultPluginImageSize());
            // A device without a default image size, such as the DialPad, reports None.
            Assert.Equal(PluginImageSize.None, DeviceType.DialPad.GetDefaultPluginImageSize());
            Assert.Equal(PluginImageSize.Width50, DeviceType.Zalbevan1.GetDefaultPluginImageSize());
            Assert.Equal((15, 13, 3), BitmapBuilder.GetDefaultFontMetrics(PluginImageSize.Width90));
            Assert.Equal((12, 10, 2), BitmapBuilder.GetDefaultFontMetrics(PluginImageSize.Width50));
            Assert.Equal(12, BitmapBuilder.GetDefaultFontSize(PluginImageSize.Width50));
        }

        [Fact]
        public void LibraryWithWrongChecksumOrLengthIsRefused()
        {
            using var example = new ExampleHost();
            var directory = TestPaths.NewTemporaryDirectory();
            var filePath = Path.Combine(directory, "Images", "Example.Images.ldi");
            example.Plugin.Assembly.ExtractFile(example.Plugin.Assembly.FindFile("Images.ldi"), filePath);
            // The library is first pulled out of the plugin assembly into a fresh folder, so that
            // the untouched copy is shown to read correctly before it is damaged.
            Assert.True(new PluginImageLibraryReader().Read(filePath));

            var bytes = File.ReadAllBytes(filePath);
            // Flipping the lowest bit of the last byte breaks the content without changing the
            // length. Test, Read and AddImageLibrary each refuse the file.
            bytes[^1] ^= 0x01;
            File.WriteAllBytes(filePath, bytes);
            Assert.False(PluginImageLibraryReader.Test(filePath));
            Assert.False(new PluginImageLibraryReader().Read(filePath));
            Assert.False(new PluginImages().AddImageLibrary("Example.Images.ldi", directory));

            bytes[^1] ^= 0x01;
            // The flipped bit is restored first and one zero byte is appended, so only the length
            // is wrong this time.
            File.WriteAllBytes(filePath, bytes.Concat(new Byte[1]).ToArray());
            Assert.False(PluginImageLibraryReader.Test(filePath));
        }
    }
}
