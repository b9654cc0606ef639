namespace Zalbevan;

using System;
using System.Xml;

/// <summary>
/// Page that holds command and adjustment aassignments of the device encoders.
/// </summary>
public class PluginLayout2EncoderPage : PluginLayout2Page
{
    private readonly PluginLayout2PageItems adjustments;

    /// <summary>
    /// Collection of adjustments.
    /// </summary>
    public PluginLayout2PageItems Adjustments => this.adjustments;


    /// <summary>
    /// Encoder page constructor.
    /// </summary>
    /// <param name="name">Name of the page.</param>
    /// <param name="displayName">Display name of the page.</param>
    public PluginLayout2EncoderPage(string name, string displayName)
        : base("EncoderPage", 38, name, displayName)
    {
        // Adjustments have the same 38 slots as the commands and are saved under "adjustments".
        this.adjustments = new PluginLayout2PageItems("adjustments", 38);
    }

    /// <summary>
    /// Clear the page.
    /// Remove all command and adjustment assignments.
    /// </summary>
    public override void Clear()
    {
        base.Clear();

        this.Adjustments.Clear();
        this.AddMissingItems(this.Adjustments);
    }

    /// <summary>
    /// Make sure that the page contains definitions for all commands and adjustments.
    /// </summary>
    /// <returns>True when any command or adjustment definition was added.</returns>
    public override Boolean AddMissingItems()
    {
        var notMissing = base.AddMissingItems();

        var notMissingCustomizations = this.AddMissingItems(this.Adjustments);

        // The non-short-circuit | makes sure both lists are padded. The result is true if either
        // list gained a slot.
        return notMissing | notMissingCustomizations;
    }

    protected override void SaveContent(XmlWriter xmlWriter)
    {
        base.SaveContent(xmlWriter);

        this.Adjustments.Save(xmlWriter);
    }

    /// <summary>
    /// Each list scans the whole XML for its own element. A missing element leaves that list empty
    /// and unpadded, without error.
    /// </summary>
    public void LoadContent(String xml)
    {
        this.Commands.Read(xml);
        this.Adjustments.Read(xml);
    }
}
