namespace Zalbevan
{
    using System;

    /// <summary>
    /// Questions BitmapBuilder and the bitmap helpers ask of a rotation before they turn an image.
    /// </summary>
    public static class BitmapRotationExtensions
    {
        /// <summary>
        /// True when the image is drawn as it is; Deg0 is the same value as None.
        /// </summary>
        public static Boolean IsNone(this BitmapRotation bitmapRotation) => bitmapRotation == BitmapRotation.None;

        /// <summary>
        /// True for a quarter turn either way, 90 or 270 degrees, after which width and height
        /// change places.
        /// </summary>
        public static Boolean SwapSides(this BitmapRotation bitmapRotation)
            => bitmapRotation == BitmapRotation.Rotate90 || bitmapRotation == BitmapRotation.Rotate270;
    }
}
