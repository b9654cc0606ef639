namespace Zalbevan
{
    using System;
    using System.Linq;

    public static partial class BitmapImageVerificationExtensions
    {
        #region Constants

        /// <summary>
        /// A <see cref="Int32"/> value that represents the maximum byte size of a bitmap.
        /// </summary>
        public const int MaxImageSize = 10485760;

        #endregion

        #region Fields

        /// <summary>
        /// Sorted by length so shorter signatures are tried first. None is a prefix of another, so
        /// the order never changes which extension matches.
        /// </summary>
        private static readonly (Byte[] signature, String extension)[] ImageSignatures =
        new (Byte[] signature, String extension)[]
        {
            (new Byte[] { 0x47, 0x49, 0x46, 0x38, 0x37, 0x61 }, ".gif"),      // GIF
            (new Byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61 }, ".gif"),      // GIF
            (new Byte[] { 0x42, 0x4D }, ".bmp"),                              // BMP
            (new Byte[] { 0x49, 0x49, 0x2A, 0x00 }, ".tif"),                  // TIFF
            (new Byte[] { 0x4D, 0x4D, 0x00, 0x2A }, ".tif"),                  // TIFF
            (new Byte[] { 0x00, 0x00, 0x01, 0x00 }, ".ico"),                  // ICO
            (new Byte[] { 0x00, 0x00, 0x02, 0x00 }, ".cur"),                  // CUR
            (new Byte[] { 0x52, 0x49, 0x46, 0x46 }, ".webp"),                 // WEBP
            (new Byte[] { 0xFF, 0xD8 }, ".jpg"),                              // JPG
            (new Byte[] { 0x89, 0x50, 0x4E, 0x47 }, ".png"),                  // PNG
        }.OrderBy(a => a.signature.Length)
         .ToArray();


        /// <summary>
        /// Equals the shortest signature, 2 bytes; anything shorter cannot match any entry.
        /// </summary>
        public static readonly int MinImageSize = ImageSignatures.Min(x => x.signature.Length);

        /// <summary>
        /// Searched anywhere in the data, not only at the start, so an archive placed after a valid
        /// image is still caught.
        /// </summary>
        private static readonly Byte[][] ArchiveSignatures =
        {
            new Byte[] { 0x50, 0x4B, 0x03, 0x04 }, // ZIP file signature
            new Byte[] { 0x50, 0x4B, 0x05, 0x06 }  // Another ZIP file signature
        };

        #endregion

        /// <summary>
        /// Checks run cheapest first: presence, then the size limits (10,485,760 bytes is 10 × 1024
        /// × 1024), then the vector or raster checks. The first failure is logged and returns
        /// false.
        /// </summary>
        public static Boolean VerifyBitmapImage(this BitmapImage image)
        {
            Byte[] bytes;
            String fileExtension;

            bytes = image?.ToArray();

            switch (bytes)
            {
                case null:
                    Tracer.Warning(@"BitmapImage contains no byte array.");

                    return false;

                case { } when bytes.Length < MinImageSize:
                    Tracer.Warning($@"BitmapImage is smaller than {MinImageSize} bytes.");

                    return false;

                case { Length: > MaxImageSize }:
                {
                    Tracer.Warning(
                        @"Verification failed: The image exceeds the maximum allowed size." +
                        Environment.NewLine +
                        $@"Actual size: {bytes.Length} bytes (Maximum allowed: {MaxImageSize} bytes)."
                    );

                    return false;
                }
            }

            // Special case for vector files
            if (image.IsVectorImage)
            {
                // Double-check before we send whatever the hell is thrown at us to
                // text parsing logic
                if (bytes.Any(IsBinaryByte) || !HasSvgRootElement(bytes))
                {
                    Tracer.Warning(@"Verification failed: Invalid vector image.");
                    return false;
                }

                return true;
            }

            // Let's always check for signatures whether the supported format specifies or not
            fileExtension = GetFileExtensionFromSignature(bytes);

            if (fileExtension == null)
            {
                // If there is no file extension, then that means that this is unknown too
                Tracer.Warning(@"Verification failed: Unknown image signature.");

                return false;
            }

            // A matching signature alone is not enough: the format must be supported, and Skia
            // must be able to read its header.
            if (!image.IsSupportedFormat ||
                image.GetImageInfo() == null)
            {
                Tracer.Warning(@"Verification failed: Unsupported image.");

                return false;
            }

            // Runs last because it scans the whole array, up to the 10 MiB limit.
            if (ContainsArchiveSignature(bytes))
            {
                Tracer.Warning(@"Verification failed: Possibly malicious.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Try to get associated file extension with the image. 
        /// Only supports vector images & image formats that is supported by the API.
        /// </summary>
        /// <param name="image">The image to verify.</param>
        /// <param name="fileExtension">The value to return</param>
        /// <returns>
        /// The corresponding file extension.
        /// </returns>
        public static Boolean TryGetFileExtension(this BitmapImage image, out String fileExtension)
        {
            // For vector images, ".svg" comes from the first-byte test alone, with none of the
            // checks VerifyBitmapImage applies.
            var bytes = image?.ToArray();

            fileExtension = bytes == null
                ? null
                : image.IsVectorImage
                    ? ".svg"
                    : GetFileExtensionFromSignature(bytes);

            return fileExtension != null;
        }
        
        /// <summary>
        /// A miss yields the default tuple, whose extension is null.
        /// </summary>
        private static String GetFileExtensionFromSignature(Byte[] bytes) =>
            ImageSignatures.FirstOrDefault(x => bytes.AsSpan().StartsWith(x.signature)).extension;

        // Ref: https://gitlab.gnome.org/GNOME/glib/-/blob/7a4eb89e7a5fa21ea67f33cbf8e907c9fd33b6fe/glib/gutils.c
        private static Boolean IsBinaryByte(Byte b) => 
            b is < 0x08 or 0x0E or 0x7F;
        
        private static Boolean ContainsArchiveSignature(Byte[] bytes) =>
            ArchiveSignatures.Any(x => bytes.AsSpan().IndexOf(x) >= 0);
    }
}
