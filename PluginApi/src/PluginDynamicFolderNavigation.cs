namespace Zalbevan
{
    /// <summary>
    /// Where the host draws a dynamic folder's navigation buttons.
    /// </summary>
    public enum PluginDynamicFolderNavigation
    {
        /// <summary>The host adds no navigation buttons.</summary>
        None = 0,
        /// <summary>The host puts its navigation buttons (back, previous and next page) on the button area.</summary>
        ButtonArea,
        /// <summary>The host puts its navigation buttons on the encoder area.</summary>
        EncoderArea,
    }
}
