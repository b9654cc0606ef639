namespace Zalbevan
{
    /// <summary>
    /// A layout that displays round buttons for the encoders.
    /// </summary>
    public class PluginLayout2RoundPage : PluginLayout2FnPage
    {
        /// <summary>
        /// Create a <see cref="PluginLayout2RoundPage"/> instance.
        /// </summary>
        public PluginLayout2RoundPage(PluginConfiguration2 pluginConfiguration)
            // One button per encoder (Encoder1 to Encoder6), in both the default and the FN set.
            : base("touchEncoderPage.RoundEncoders", 6, pluginConfiguration)
        {
        }
    }
}
