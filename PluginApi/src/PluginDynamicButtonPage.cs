namespace Zalbevan
{
    /// <summary>
    /// A page of buttons whose commands the plugin defines in code; the plugin keeps its button
    /// pages in Plugin.DynamicButtonPages.
    /// </summary>
    public abstract class PluginDynamicButtonPage : PluginDynamicPageBase
    {
    }
}
