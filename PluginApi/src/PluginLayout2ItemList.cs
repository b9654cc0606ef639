namespace Zalbevan;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

/// <summary>
/// List of <see cref="PluginLayout2Item"/> objects
/// </summary>
public class PluginLayout2ItemList<T> : List<T> where T : PluginLayout2Item
{
    private readonly PluginLayout2 _pluginLayout;
    private readonly String        _tagName;

    /// <summary>
    /// tagName names the XML element that wraps the items when the list is saved. The layout is
    /// used for saving, and for cleaning workspaces and links when an item is deleted.
    /// </summary>
    public PluginLayout2ItemList(string tagName, PluginLayout2 pluginLayout)
    {
        this._tagName = tagName;
        this._pluginLayout = pluginLayout;
    }

    /// <summary>
    /// Create a new <see cref="PluginLayout2Item"/> object and add it to the collection
    /// </summary>
    /// <returns>Created object</returns>
    /// <exception cref="OutOfMemoryException"></exception>
    public T CreateItem() => this.CreateItem(Helpers.NewGuid(), this.GenerateDisplayName());

    /// <summary>
    /// Create a new <see cref="PluginLayout2Item"/> object and add it to the collection
    /// </summary>
    /// <param name="name">Item name</param>
    /// <param name="displayName">Item name</param>
    /// <returns>Created object</returns>
    /// <exception cref="OutOfMemoryException"></exception>
    internal T CreateItem(String name, String displayName)
    {
        // T must have a public constructor that takes (String name, String displayName), because
        // the two values are passed by position.
        var item = Activator.CreateInstance(typeof(T), name, displayName) as T;
        // The new item is padded to its full slot count before it is stored and saved.
        item.AddMissingItems();

        return this.AddItem(item);
    }

    /// <summary>
    /// Add the <see cref="PluginLayout2Item"/> object to the collection
    /// </summary>
    /// <param name="item">Added object</param>
    public T AddItem(T item)
    {
        this.Add(item);
        // Every addition writes the whole layout to the local file.
        this.SaveLocal();

        return item;
    }

    /// <summary>
    /// Delete an object with the given name.
    /// </summary>
    /// <param name="name">Name of the deleted object</param>
    /// <returns>true if the object was deleted.</returns>
    public Boolean DeleteItem(String name)
    {
        // Null or empty names are rejected before anything is changed or saved.
        if (String.IsNullOrEmpty(name))
        {
            Tracer.Warning("Item name is null.");
            return false;
        }

        // Remove from main list
        this.RemoveAll(name);

        // Remove from every workspace
        foreach (var workspace in this._pluginLayout.Workspaces)
        {
            // Workspace references are matched ignoring case, so "Page1" also removes "page1".
            workspace.TouchPages.RemoveAll(x => x.EqualsNoCase(name));
            workspace.EncoderPages.RemoveAll(x => x.EqualsNoCase(name));
            workspace.WheelPages.RemoveAll(x => x.EqualsNoCase(name));
        }

        // Remove from action graph
        this._pluginLayout.PluginConfiguration.RemoveOrphanLinks(name);

        // The layout is saved once, after the list, the workspaces and the action graph have all
        // been cleaned.
        this.SaveLocal();

        // Returns true when no item with the name remains. Deleting an unknown name still cleans
        // the workspaces, saves and returns true.
        return this.ItemExists(name) == false;
    }

    /// <summary>
    /// Move an item to a given position.<br/>
    /// Intended to be used for user reordering.
    /// </summary>
    /// <param name="name">Name of the object that will be moved.</param>
    /// <param name="newIndex">New item index.</param>
    public void MoveItem(String name, Int32 newIndex)
    {
        // Unknown names are ignored. newIndex counts positions after the item has been removed, so
        // it must lie between 0 and Count - 1 of the full list, or Insert throws. Every item with
        // the name is removed, but only the first one is put back.
        var item = this.GetItem(name);
        if (item is null)
        {
            return;
        }

        // Remove old object
        this.RemoveAll(name);

        // Insert at the new position
        this.Insert(newIndex, item);
    }

    /// <summary>
    /// Set the reading order of the objects.<br/>
    /// Intended to be used when the orders comes from the Options+ client.
    /// </summary>
    /// <param name="itemNames">Array of the names of objects in the collection.</param>
    /// <returns>true when the new order was accepted.</returns>
    public Boolean Reorder(String[] itemNames)
    {
        // With equal counts and every item's name present, itemNames must hold the item names in a
        // new order, ignoring case.
        if (itemNames.Length != this.Count)
        {
            Tracer.Warning($"The list of names has to have {this.Count} items.");
            return false;
        }

        if (this.Exists(item => itemNames.ContainsNoCase(item.Name) == false))
        {
            Tracer.Warning($"The list of names contains an unknown item.");
            return false;
        }

        // OrderBy is stable, and ToList runs it before Clear. A lazy query enumerated after Clear
        // would produce nothing.
        var ordered = this.OrderBy(item => itemNames.IndexOfNoCase(item.Name)).ToList();

        this.Clear();

        this.AddRange(ordered);

        return true;
    }

    /// <summary>
    /// Check if an object with the given name exists.
    /// </summary>
    /// <param name="name">Name of the object to check.</param>
    /// <returns>true when the object exists.</returns>
    public Boolean ItemExists(String name) => this.Exists(item => item.IsSame(name));

    /// <summary>
    /// Get the index of an object with the given name.<br />
    /// Case insensitive name search.
    /// </summary>
    /// <param name="name">Name of the object to find the index for.</param>
    /// <returns>Index of the first occurrence of an item with the given name, -1 otherwise.</returns>
    public Int32 GetIndex(String name) => this.FindIndex(x => x.IsSame(name));

    /// <summary>
    /// Find an object with the given name.
    /// </summary>
    /// <param name="name">Name of the object to find.</param>
    /// <returns>First instance of an object with the given name, null otherwise.</returns>
    public T GetItem(String name)
    {
        return this.Find(item => item.IsSame(name));
    }

    /// <summary>
    /// Remove all object with the given name.
    /// </summary>
    /// <param name="name">Name of objects to remove.</param>
    private void RemoveAll(String name) => _ = this.RemoveAll(item => item.IsSame(name));

    /// <summary>
    /// Generate an object name based on the type of the object
    /// </summary>
    /// <returns></returns>
    protected String GenerateDisplayName()
    {
        // The first 13 characters of the type name (its "PluginLayout2" prefix) are dropped, so T's
        // name must be at least that long or Substring throws.
        String baseName = $"{typeof(T).Name.Substring(13).SplitWords().Replace(" Layout 2", "")}";
        String displayName = baseName;

        // Numbering starts at 2: with "X" and "X 2" taken, the loop yields "X 3". The comparison
        // ignores case.
        Int32 no = 2;

        // Generate new name that does not exist yet.
        while (this.Exists(x => x.DisplayName.EqualsNoCase(displayName)) == true)
        {
            displayName = $"{baseName} {no}";

            no++;
        }

        return displayName;
    }

    /// <summary>
    /// Save the object collection to a local file
    /// </summary>
    private void SaveLocal()
    {
        this._pluginLayout.SaveLocal();
    }

    /// <summary>
    /// Save data to XML
    /// </summary>
    /// <param name="xmlWriter"></param>
    public void Save(XmlWriter xmlWriter)
    {
        // An empty list still writes an empty wrapper element.
        xmlWriter.WriteStartElement(this._tagName);

        foreach (var item in this)
        {
            item.Save(xmlWriter);
        }

        xmlWriter.WriteEndElement();
    }
}
