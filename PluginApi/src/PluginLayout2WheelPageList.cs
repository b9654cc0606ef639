namespace Zalbevan;

using System;
using System.Collections.Generic;

/// <summary>
/// List of wheel pages.<br/>
/// Manages the loading and saving of wheel page definitions in the plugin's configuration.
/// </summary>
public class PluginLayout2WheelPageList : PluginLayout2ItemList<PluginLayout2WheelPage>
{
    /// <summary>
    /// Wheel page list constructor.
    /// </summary>
    /// <param name="pluginLayout">Plugin layout that contains the wheel pages.</param>
    public PluginLayout2WheelPageList(PluginLayout2 pluginLayout)
        : base("ReferencedWheelPages", pluginLayout)
    { }

    /// <summary>
    /// Create a wheel page using a layout template and add it to the collection.
    /// </summary>
    /// <param name="templateName">Name of the used template.</param>
    /// <param name="parameters">Values for the template parameters.</param>
    /// <returns>The new wheel page.</returns>
    public PluginLayout2WheelPage CreateItem(String templateName, Dictionary<String, String> parameters)
    {
        // Wheel pages are built from a template instead of through the generic factory, so
        // AddMissingItems is not called. The name is a new GUID and the display name is numbered
        // like other items. AddItem then adds the page and saves the layout.
        var page = new PluginLayout2WheelPage(Helpers.NewGuid(), this.GenerateDisplayName(), templateName, parameters);

        return this.AddItem(page);
    }
}
