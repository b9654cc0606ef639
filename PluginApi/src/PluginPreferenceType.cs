namespace Zalbevan
{
    /// <summary>
    /// Kind of plugin preference.
    /// </summary>
    public enum PluginPreferenceType
    {
        None = 0,
        Account,
    }
}
