namespace Zalbevan
{
    /// <summary>
    /// Rotation, clockwise in degrees, applied when a bitmap is drawn or exported.
    /// </summary>
    public enum BitmapRotation
    {
        None = 0,
        Deg0 = None,
        Rotation0 = None,
        Rotate90 = 90,
        Rotate180 = 180,
        Rotate270 = 270,
    }
}
