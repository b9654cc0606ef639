namespace Zalbevan
{
    using System;

    /// <summary>
    /// Leading bytes that mark image bytes as SVG text rather than an encoded raster image.
    /// </summary>
    public static class MagicCodesForSvg
    {
        /// <summary>
        /// SVG markup starts with '<' (an XML declaration, a comment or the svg element itself);
        /// no raster format the library reads starts with that byte.
        /// </summary>
        public const Byte StartedLessThan = (Byte)'<';
    }
}
