namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// A mode of a plugin with an optional parent name, sub-modes and a layout of items per device
    /// control type. IsSameAs requires both the mode name and the plugin name to match, so equal
    /// mode names from different plugins are different modes.
    /// </summary>
    [DebuggerDisplay("Name '{Name}' ParentName '{ParentName}' LayoutName '{_layout.Name}' SubModes '{SubModes.Length}'")]
    public class PluginMode
    {
        /// <summary>
        /// Every constructor ends in the full one, which assigns all these fields, so the
        /// empty-string initializers never survive. A null argument is stored as null.
        /// </summary>
        private readonly String _pluginName = String.Empty;

        private readonly String _name = String.Empty;

        private readonly String _displayName = String.Empty;

        private readonly String _description = String.Empty;

        private readonly String _parentName = String.Empty;

        private readonly Boolean _isCustomizable = false;

        /// <summary>
        /// Not readonly because AddSubMode reassigns it. It is kept non-null by the constructor.
        /// </summary>
        private PluginMode[] _subModes = Array.Empty<PluginMode>();

        /// <summary>
        /// The short constructor always builds a layout named after the mode. The full one accepts
        /// null, and the layout members then return an empty array or do nothing.
        /// </summary>
        private readonly PluginModeLayout _layout;

        /// <summary>
        /// Gets the plugin name.
        /// </summary>
        /// <value>The <see cref="String" />.</value>
        public String PluginName => this._pluginName;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The <see cref="String" />.</value>
        public String Name => this._name;

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The <see cref="String" />.</value>
        public String DisplayName => this._displayName;

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The <see cref="String" />.</value>
        public String Description => this._description;

        /// <summary>
        /// Gets the name of the parent.
        /// </summary>
        /// <value>The <see cref="String" />.</value>
        public String ParentName => this._parentName;

        /// <summary>
        /// Gets a value indicating whether this instance is customizable.
        /// </summary>
        /// <value>The <see cref="Boolean" />.</value>
        public Boolean IsCustomizable => this._isCustomizable;

        /// <summary>
        /// Gets a value indicating whether this instance has sub modes.
        /// </summary>
        /// <value>The <see cref="Boolean" />.</value>
        public Boolean HasSubModes => this._subModes.Length > 0;

        /// <summary>Initializes a new instance of the <see cref="PluginMode" /> class.</summary>
        /// <param name="pluginName">Name of the plugin.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description.</param>
        /// <param name="isCustomizable">if set to <c>true</c> [is customizable].</param>
        /// <param name="parentName">The parent name.</param>
        /// <param name="subModes">The sub modes.</param>
        public PluginMode(String pluginName, String name, String displayName, String description = "", Boolean isCustomizable = true, String parentName = null, PluginMode[] subModes = null)
            : this(pluginName, name, displayName, description, isCustomizable, parentName, subModes, new PluginModeLayout(name))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginMode"/> class.
        /// </summary>
        /// <param name="pluginName">The name of the plugin.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name of the mode.</param>
        /// <param name="description">The description of the mode.</param>
        /// <param name="isCustomizable">Indicates whether the mode is customizable or not.</param>
        /// <param name="parentName">The name of the parent mode, or empty if no parent is specified.</param>
        /// <param name="subModes">The sub-modes of this mode.</param>
        /// <param name="layout">The layout of the mode.</param>
        public PluginMode(String pluginName, String name, String displayName, String description, Boolean isCustomizable, String parentName, PluginMode[] subModes, PluginModeLayout layout)
        {
            this._pluginName = pluginName;
            this._name = name;
            this._displayName = displayName;
            this._description = description;
            this._isCustomizable = isCustomizable;
            // The short constructor defaults parentName to null, so a mode built without a parent
            // reports a null ParentName, not an empty one.
            this._parentName = parentName;
            // HasSubModes, GetSubModes and GetSubMode use the array without a null check, so null
            // must become an empty array here.
            this._subModes = subModes ?? Array.Empty<PluginMode>();

            this._layout = layout;
        }

        /// <summary>
        /// Gets the sub modes.
        /// </summary>
        /// <returns>Returns <see cref="PluginMode[]" /></returns>
        public PluginMode[] GetSubModes() => this._subModes;

        /// <summary>
        /// Gets the sub mode by name.
        /// </summary>
        /// <param name="subModeName">Name of the sub mode.</param>
        /// <returns>Returns <see cref="PluginMode" /></returns>
        public PluginMode GetSubMode(String subModeName) => this._subModes.ByName(subModeName);

        /// <summary>
        /// Adds the sub mode.
        /// </summary>
        /// <param name="subMode">The sub mode.</param>
        public void AddSubMode(PluginMode subMode) => this._subModes = this._subModes.Add(subMode);

        /// <summary>
        /// Determines whether this instance has name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        public Boolean HasName(String name) => this.Name.EqualsNoCase(name);

        /// <summary>
        /// Determines whether this instance is the same mode as another one.
        /// </summary>
        /// <param name="that">The other mode.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        public Boolean IsSameAs(PluginMode that) => this.HasName(that?.Name) && this.PluginName.EqualsNoCase(that?.PluginName);

        /// <summary>
        /// Gets the layout items.
        /// </summary>
        /// <param name="controlType">Type of the control.</param>
        /// <returns>Returns <see cref="PluginModeLayoutItem[]" /></returns>
        public PluginModeLayoutItem[] GetLayoutItems(DeviceControlType controlType) => this._layout?.GetItems(controlType) ?? Array.Empty<PluginModeLayoutItem>();

        /// <summary>
        /// Adds the layout items.
        /// </summary>
        /// <param name="controlType">Type of the control.</param>
        /// <param name="layoutItems">The layout items.</param>
        public void AddLayoutItems(DeviceControlType controlType, System.Collections.Generic.List<PluginModeLayoutItem> layoutItems) => this._layout?.AddItems(controlType, layoutItems);

        /// <summary>
        /// Removes the layout item.
        /// </summary>
        /// <param name="controlType">Type of the control.</param>
        /// <param name="actionName">Name of the action.</param>
        public void RemoveLayoutItem(DeviceControlType controlType, String actionName) => this._layout?.RemoveItem(controlType, actionName);
    }
}
