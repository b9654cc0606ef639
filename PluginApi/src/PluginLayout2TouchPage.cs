namespace Zalbevan;


/// <summary>
/// Page that holds command assignments for the device touch buttons.
/// </summary>
public class PluginLayout2TouchPage : PluginLayout2Page
{
    /// <summary>
    /// Touch page constructor.
    /// </summary>
    /// <param name="name">Name of the page.</param>
    /// <param name="displayName">Display name of the page.</param>
    public PluginLayout2TouchPage(string name, string displayName)
        : base("TouchPage", 27, name, displayName)
    { }
}
