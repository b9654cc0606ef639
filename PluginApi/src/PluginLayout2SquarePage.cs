namespace Zalbevan
{
    /// <summary>
    /// A layout that displays square buttons for the encoders.
    /// </summary>
    public class PluginLayout2SquarePage : PluginLayout2FnPage
    {
        /// <summary>
        /// Create a <see cref="PluginLayout2SquarePage"/> instance.
        /// </summary>
        public PluginLayout2SquarePage(PluginConfiguration2 pluginConfiguration)
            // One button per encoder (Encoder1 to Encoder6), in both the default and the FN set.
            : base("touchEncoderPage.SquareEncoders", 6, pluginConfiguration)
        {
        }
    }
}
