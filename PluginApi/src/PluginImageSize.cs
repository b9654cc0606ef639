namespace Zalbevan
{
    /// <summary>
    /// Size of a button or dial image the host asks for; a WidthNN value is NN pixels (BitmapBuilder casts a
    /// pixel width to it, GetSize returns the number).
    /// </summary>
    public enum PluginImageSize
    {
        None = 0,
        Width50 = 50,
        Width60 = 60,
        PluginImageSize60 = Width60,
        Width70 = 70,
        Width85 = 85,
        Width90 = 90,
        Width90px = Width90,
        Width240 = 240,
        Width256 = 256,
    }
}
