namespace Zalbevan
{
    /// <summary>
    /// Operation of a plugin-setting request that the plugin sends to its host.
    /// </summary>
    public enum PluginSettingRequestType
    {
        Get,
        Set,
        Delete,
        List,
    }
}
