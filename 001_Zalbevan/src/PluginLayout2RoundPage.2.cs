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
        public PluginLayout2RoundPage(PluginConfiguration2 pluginCollection)
            : base("touchEncoderPage", "touchEncoderPage.RoundEncoders", pluginCollection)
        {
        }
    }
}
