namespace Zalbevan
{
    /// <summary>
    /// Output encoding for ToArray: file formats and raw device pixel formats.
    /// </summary>
    public enum BitmapImageFormat
    {
        Bmp,
        Png,
        /// <summary>16-bit 5-6-5 pixels, little-endian.</summary>
        Rgb565,
        /// <summary>16-bit 5-6-5 pixels with the two bytes of each pixel swapped (big-endian).</summary>
        Rgb565SwappedBytes,
        Rgb565Flip = Rgb565SwappedBytes,
        /// <summary>24-bit pixels, red, green, blue.</summary>
        Rgb888,
    }
}
