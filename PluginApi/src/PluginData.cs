/*
 * Parses a plugin's single XML description into actions, image aliases, layouts, modes and plugin
 * info, and then records which modes each action appears in. Read is the only entry point, and it
 * runs the readers in a fixed order because each stage uses state left by an earlier one. Layouts
 * resolve image names through the aliases and look up actions for their reset items, modes look
 * layouts up by name, and AssignActionModes walks the finished modes. Each reader opens its own
 * XmlReader over the text and often passes an element's outer XML to a narrower reader. Most
 * fields are cleared or replaced on each Read, but PluginInfo is only set when an info element
 * exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Zalbevan
{
    partial class PluginData
    {
        /// <summary>
        /// Owner name handed to every PluginMode and to PluginInfo; it is set at the start of Read
        /// so the later readers can use it.
        /// </summary>
        private String _pluginName;
        private PluginMode[] _pluginModes;
        private PluginInfo _pluginInfo;
        /// <summary>
        /// The same list instance is returned by PluginActions, so callers see the clearing and
        /// re-filling done by each Read.
        /// </summary>
        private readonly List<PluginAction> _pluginActions = new List<PluginAction>();
        /// <summary>
        /// Maps an alias name to its replacement text, which may itself hold several
        /// comma-separated items; filled by ReadAliases and consulted by ResolveAliases while
        /// layouts are read.
        /// </summary>
        private Dictionary<String, String> _aliases = new Dictionary<String, String>();
        /// <summary>
        /// Holds layouts by name; a later layout can copy an earlier one through its customizables
        /// attribute, and modes pick their layout from here.
        /// </summary>
        private Dictionary<String, PluginModeLayout> _layouts = new Dictionary<String, PluginModeLayout>();

        /// <summary>
        /// Runs last in Read because it needs both the actions and the finished mode tree. With
        /// zero or one top-level mode it returns early, and SetSupportedModes is never called on
        /// any action.
        /// </summary>
        private void AssignActionModes()
        {
            if (this.PluginModes.Length <= 1)
            {
                return;
            }
            // Maps a mode name to the action names placed on its layout. Only top-level modes and
            // their direct sub-modes are visited, and a later mode with the same name replaces an
            // earlier entry.
            var modesToActionNames = new Dictionary<String, List<String>>();
            foreach (var pluginMode in this.PluginModes)
            {
                PluginData.ExtractModeInfo(pluginMode, ref modesToActionNames);
                var pluginSubModes = pluginMode.GetSubModes();
                for (var i = 0; i < pluginSubModes.Length; i++)
                {
                    PluginData.ExtractModeInfo(pluginSubModes[i], ref modesToActionNames);
                }
            }

            foreach (var action in this.PluginActions)
            {
                // An action gets every mode whose list contains its name; for example, an action
                // placed on the layouts of modes A and B gets A and B, while an action on no
                // layout gets an empty set.
                var actionModes = modesToActionNames.Where(x => x.Value.ContainsNoCase(action.Name)).Select(x => x.Key);

                action.SetSupportedModes(actionModes);
            }
        }

        /// <summary>
        /// Non-customizable modes, and modes whose layout lists no actions, leave the map
        /// untouched. Names are de-duplicated per control type only, so an action on both a key and
        /// a dial appears twice in the list.
        /// </summary>
        private static void ExtractModeInfo(PluginMode pluginMode, ref Dictionary<String, List<String>> modesToActions)
        {
            if (pluginMode.IsCustomizable)
            {
                var actions = new List<String>();

                actions.AddRange(pluginMode.GetLayoutItems(DeviceControlType.KeypadOrButton).Select(x => x.ActionName).Distinct());

                actions.AddRange(pluginMode.GetLayoutItems(DeviceControlType.Dial).Select(x => x.ActionName).Distinct());

                if (actions.Count > 0)
                {
                    modesToActions[pluginMode.Name] = actions;
                }
            }
        }

        public List<PluginAction> PluginActions
        {
            get
            {
                return this._pluginActions;
            }
        }

        /// <summary>
        /// Rebuilds the action list from every button element: commands first, then adjustments,
        /// then double actions. Each parse runs on the button's outer XML, so it only sees that
        /// button's children. A document without any button element is rejected, while buttons that
        /// yield no actions only trigger a warning.
        /// </summary>
        private void ReadActions(String content)
        {
            String pluginFunctionContent = null;

            this.PluginActions.Clear();
            using (var reader = XmlReader.Create(new StringReader(content)))
            {
                if (!reader.ReadToFollowing("button"))
                {
                    throw new InvalidOperationException("No button elements found in the actions file");
                }
                do
                {
                    // A missing type falls back to the empty string, which becomes the group of
                    // every action under this button.
                    var type = reader.GetAttribute("type") ?? "";

                    // ReadOuterXml also moves the reader past the whole button, so the next
                    // ReadToFollowing continues at the following button rather than inside this
                    // one.
                    pluginFunctionContent = reader.ReadOuterXml();
                    this.ReadActions(type, pluginFunctionContent, true);
                    this.ReadActions(type, pluginFunctionContent, false);
                    this.ReadDoubleActions(type, pluginFunctionContent);
                }
                while (reader.ReadToFollowing("button"));

                if (this.PluginActions.Count == 0)
                {
                    Tracer.Warning("The action list is empty. Make sure the actions.xml file contains a <Action> tag");
                }

                // Sorting by Name with String.CompareTo compares by the current culture, so reset
                // actions no longer necessarily sit next to their parent.
                this.PluginActions.Sort((a, b) => a.Name.CompareTo(b.Name));
            }
        }

        /// <summary>
        /// Each command element (isCommand) or adjustment element yields one PluginAction grouped
        /// under the button's type. An adjustment with hasReset="true" also yields its reset
        /// command, named by GetResetActionName and labelled by the resetName attribute or the
        /// action's reset display name. The metaKey and key attributes give the keyboard shortcut.
        /// </summary>
        private void ReadActions(String type, String content, Boolean isCommand)
        {
            using (var reader = XmlReader.Create(new StringReader(content)))
            {
                while (reader.ReadToFollowing(isCommand ? "command" : "adjustment"))
                {
                    var name = reader.GetAttribute("name");
                    // Without displayName, the name is turned into a display name by
                    // MakeDisplayName; a missing name leaves both null.
                    var displayName = reader.GetAttribute("displayName") ?? name?.MakeDisplayName();
                    var desc = reader.GetAttribute("description") ?? "";
                    // UInt32.MaxValue is passed as the fallback for a missing deviceType before
                    // the cast to DeviceType.
                    var deviceType = (DeviceType)reader.GetAttribute("deviceType", UInt32.MaxValue);
                    var hasParameter = reader.GetAttribute("hasParameter", false);
                    // Commands never get a reset, whatever their hasReset attribute says.
                    var hasReset = !isCommand && reader.GetAttribute("hasReset", false);
                    var keyboardShortcut = MakeKeyboardShortcut(reader.GetAttribute("metaKey"), reader.GetAttribute("key"));

                    var action = new PluginAction(isCommand, name, displayName, desc, type, hasParameter, hasReset, keyboardShortcut, null, deviceType);
                    this.PluginActions.Add(action);
                    if (action.HasReset)
                    {
                        var resetDisplayName = reader.GetAttribute("resetName") ?? action.GetResetDisplayName();
                        // The reset entry is added straight after its parent. It is a command
                        // sharing the parent's description, group, parameter flag and device type,
                        // with no keyboard shortcut and no reset of its own.
                        this.PluginActions.Add(new PluginAction(true, action.GetResetActionName(), resetDisplayName, desc, type, hasParameter, false, null, null, deviceType));
                    }
                }
            }
        }

        /// <summary>
        /// Each action element becomes a PluginDoubleAction, and PluginDoubleAction itself decides
        /// whether it has a reset. If it does, a second object with true as its first argument and
        /// the reset name and label follows it. The type1 attributes fall back to supportedDevices,
        /// while type2ActionName, type2ResetAction and parameters fall back to type2; for example,
        /// type2="X" alone fills all three with X.
        /// </summary>
        private void ReadDoubleActions(String type, String content)
        {
            PluginDoubleAction lastAction = null;
            String lastActionResetName = null;

            using (var reader = XmlReader.Create(new StringReader(content)))
            {
                while (reader.ReadToFollowing("action"))
                {
                    var name = reader.GetAttribute("name");
                    var displayName = reader.GetAttribute("displayName") ?? name?.MakeDisplayName();
                    var desc = reader.GetAttribute("description") ?? "";
                    var deviceType = (DeviceType)reader.GetAttribute("deviceType", UInt32.MaxValue);
                    var closeDialogOnExecute = reader.GetAttribute("closeDialogOnExecute", false);
                    var supportedDevices = reader.GetAttribute("supportedDevices") ?? null;
                    var type1 = reader.GetAttribute("type1") ?? supportedDevices;
                    var type1ActionName = reader.GetAttribute("type1ActionName") ?? supportedDevices;
                    var type1ResetAction = reader.GetAttribute("type1ResetAction") ?? supportedDevices;
                    var type2 = reader.GetAttribute("type2");
                    var type2ActionName = reader.GetAttribute("type2ActionName") ?? type2;
                    var type2ResetAction = reader.GetAttribute("type2ResetAction") ?? type2;
                    var parameters = reader.GetAttribute("parameters") ?? type2;
                    lastAction = new PluginDoubleAction(false, name, displayName, desc, type, closeDialogOnExecute, deviceType,
                                                        type1, type2ActionName, type1ActionName, type2ResetAction, type1ResetAction, parameters);

                    this.PluginActions.Add(lastAction);
                    if (lastAction.HasReset)
                    {
                        lastActionResetName = lastAction.GetResetActionName();
                        // An explicit resetName takes precedence over the display name the action
                        // derives.
                        var resetName = reader.GetAttribute("resetName");
                        if (resetName == null)
                        {
                            resetName = lastAction.GetResetDisplayName();
                        }
                        var resetAction = new PluginDoubleAction(true, lastActionResetName, resetName, desc, type, closeDialogOnExecute, deviceType,
                                                           type1, type2ActionName, type1ActionName, type2ResetAction, type1ResetAction, parameters);
                        this.PluginActions.Add(resetAction);
                    }
                }
            }
        }

        /// <summary>
        /// A document without alias elements is allowed and leaves the map empty. When two aliases
        /// share a name, the later images value wins.
        /// </summary>
        private void ReadAliases(String content)
        {
            using (var reader = XmlReader.Create(new StringReader(content)))
            {
                this._aliases.Clear();
                if (!reader.ReadToFollowing("alias"))
                {
                    return;
                }
                do
                {
                    var name = reader.GetAttribute("name");
                    var images = reader.GetAttribute("images");

                    this._aliases[name] = images;
                }
                while (reader.ReadToFollowing("alias"));
            }
        }

        /// <summary>
        /// ReadLayouts needs the aliases for image names and the actions for dial resets, ReadModes
        /// needs the layouts, and AssignActionModes needs the modes. An exception from any reader
        /// leaves the state partly rebuilt.
        /// </summary>
        public void Read(String pluginName, String content)
        {
            this._pluginName = pluginName;

            this.ReadPluginInfo(content);
            this.ReadActions(content);
            this.ReadAliases(content);
            this.ReadLayouts(content);
            this.ReadModes(content);

            this.AssignActionModes();
        }

        /// <summary>
        /// At least one layout element is required. Each layout first copies the items of every
        /// layout named in its customizables attribute, which must already have been read earlier
        /// in the document, and then appends its own items. For example, if A has two keypad items
        /// and B lists customizables="A" plus one kb item, B ends up with three keypad items, A's
        /// first.
        /// </summary>
        private void ReadLayouts(String content)
        {
            this._layouts.Clear();
            using (var reader = XmlReader.Create(new StringReader(content)))
            {
                if (!reader.ReadToFollowing("layout"))
                {
                    throw new InvalidOperationException("Missing layout XML");
                }
                do
                {
                    var name = reader.GetAttribute("name");
                    // RemoveEmptyEntries drops blanks such as those in "A,,B" or after a trailing
                    // comma; entries are not trimmed, so "A, B" looks up " B".
                    var customizables = reader.GetAttribute("customizables")?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? new String[0];
                    var kbItems = new List<PluginModeLayoutItem>();
                    var dialItems = new List<PluginModeLayoutItem>();

                    foreach (var customizableName in customizables)
                    {
                        if (!this._layouts.ContainsKey(customizableName))
                        {
                            throw new InvalidOperationException($"Unknown customizable {name} referenced in {customizableName} customizables attribute");
                        }
                        var customizableLayout = this._layouts[customizableName];

                        kbItems.AddRange(customizableLayout.GetItems(DeviceControlType.KeypadOrButton));
                        dialItems.AddRange(customizableLayout.GetItems(DeviceControlType.Dial));
                    }

                    // Reading the outer XML after the attributes moves the reader past this
                    // layout, so its nested elements are only parsed by ReadLayoutItems.
                    var layoutItemsText = reader.ReadOuterXml();

                    // The keypad pass must come first; the dial pass then appends reset items to
                    // the same keypad list after the layout's own keys.
                    this.ReadLayoutItems(layoutItemsText, true, kbItems, null);
                    this.ReadLayoutItems(layoutItemsText, false, kbItems, dialItems);

                    var layout = new PluginModeLayout(name, kbItems.ToArray(), dialItems.ToArray());
                    // A later layout with the same name replaces the earlier one.
                    this._layouts[name] = layout;
                }
                while (reader.ReadToFollowing("layout"));

                if (this._layouts.Count == 0)
                {
                    throw new InvalidOperationException("No layouts defined for this plugin. Each plugin must contain at least on layout.");
                }
            }
        }

        /// <summary>
        /// Reads kb elements into the keypad list, or dial elements into the dial list. In the dial
        /// pass, a dial whose action has a reset also yields a keypad item for the reset action,
        /// using the dial's text and its images resolved as keypad controls.
        /// </summary>
        private void ReadLayoutItems(String content, bool keypad, List<PluginModeLayoutItem> kbLayoutItems, List<PluginModeLayoutItem> dialLayoutItems)
        {
            using (var reader = XmlReader.Create(new StringReader(content)))
            {
                var itemList = keypad ? kbLayoutItems : dialLayoutItems;
                var type = keypad ? DeviceControlType.KeypadOrButton : DeviceControlType.Dial;
                var readAttributeName = keypad ? "kb" : "dial";

                while(reader.ReadToFollowing(readAttributeName))
                {
                    var actionName = reader.GetAttribute("actionName");
                    var displayText = reader.GetAttribute("displayName");
                    // Aliases are expanded here and again inside ResolveDeviceControlKeys, so an
                    // alias whose value names another alias is followed one more step: with X
                    // mapped to "Y" and Y to "up", images="X" becomes "Y" and then "up".
                    var imageAliasesText = this.ResolveAliases(reader.GetAttribute("images"));
                    var pressImageAliasesText = this.ResolveAliases(reader.GetAttribute("pressImages")) ;

                    itemList.Add(new PluginModeLayoutItem(actionName, displayText,
                                                          this.ResolveDeviceControlKeys(imageAliasesText, type),
                                                          this.ResolveDeviceControlKeys(pressImageAliasesText, type)));

                    // Keypad items never produce extra entries.
                    if (keypad)
                    {
                        continue;
                    }

                    // A dial that names an unknown action is still kept above; it just gets no
                    // reset key.
                    var action = this.PluginActions.FirstOrDefault(a => a.HasName(actionName));

                    if (action == null)
                    {
                        continue;
                    }

                    if (action.HasReset)
                    {
                        var resetAction = action.GetResetActionName();

                        // The reset action must already be in the list, as ReadActions adds it for
                        // adjustments with a reset; otherwise a warning is logged and no keypad
                        // item is added.
                        if (this.PluginActions.FirstOrDefault(a => a.HasName(resetAction)) == null)
                        {
                            Tracer.Warning($"Missing action name in layout item {actionName}");
                            continue;
                        }

                        kbLayoutItems.Add(new PluginModeLayoutItem(
                                              resetAction, displayText,
                                              this.ResolveDeviceControlKeys(imageAliasesText, DeviceControlType.KeypadOrButton),
                                              this.ResolveDeviceControlKeys(pressImageAliasesText, DeviceControlType.KeypadOrButton)));
                    }
                }
            }
        }

        /// <summary>
        /// Null until the first Read reaches ReadModes. Holds only top-level modes; sub-modes are
        /// reached through each mode.
        /// </summary>
        public PluginMode[] PluginModes
        {
            get { return this._pluginModes; }
            private set { this._pluginModes = value; }
        }

        private void ReadModes(String content)
        {
            var modes = this.ReadModes(content, null);

            this.PluginModes = modes.ToArray();
        }

        /// <summary>
        /// The top-level call requires a modes element and at least one mode that survives the
        /// platform filter, while a recursive call for a mode's XML may return an empty list. Each
        /// mode's outer XML is parsed again for its children, so the tree is built depth first.
        /// </summary>
        private List<PluginMode> ReadModes(String content, String parentMode)
        {
            String subContents = null;
            PluginMode[] subModes;
            var result = new List<PluginMode>();

            using (var reader = XmlReader.Create(new StringReader(content)))
            {
                if (parentMode == null)
                {
                    if (!reader.ReadToFollowing("modes"))
                    {
                        throw new InvalidOperationException("No modes element found in modes.xml");
                    }
                }
                else
                {
                    //Sub modes don't have the full XML structure, it starts from the mode element
                    reader.ReadToFollowing("mode");
                }

                // In the nested call the reader already sits on the enclosing mode, so this loop
                // only finds its descendants. After ReadOuterXml or Skip the reader is past each
                // mode, so grandchildren are left to the deeper call.
                while (reader.ReadToFollowing("mode"))
                {
                    var platform = reader.GetAttribute("platform");
                    if (!String.IsNullOrEmpty(platform))
                    {
                        // Only the values macos and windows, in any letter case, are filtered;
                        // other values and a missing attribute keep the mode on every platform.
                        if ((String.Equals(platform, "macos", StringComparison.InvariantCultureIgnoreCase) && !Helpers.IsMacintosh())
                            || (String.Equals(platform, "windows", StringComparison.InvariantCultureIgnoreCase) && !Helpers.IsWindows()))
                        {
                            // Skip moves past the whole element, dropping its sub-modes as well.
                            reader.Skip();
                            continue;
                        }
                    }

                    var name = reader.GetAttribute("name");
                    // The id and the layout name default to the mode name, so a mode named Edit
                    // without a layout attribute uses the layout named Edit.
                    var id = reader.GetAttribute("id") ?? name;
                    var desc = reader.GetAttribute("description") ?? "";
                    var customizable = reader.GetAttribute("customizable", true);
                    var layoutName = reader.GetAttribute("layout") ?? name;

                    subContents = reader.ReadOuterXml();

                    subModes = this.ReadModes(subContents, name).ToArray();

                    // A mode with sub-modes gets no layout of its own; its sub-modes carry the
                    // layouts.
                    if (subModes.Length != 0)
                    {
                        layoutName = null;
                    }

                    // The Dictionary indexer throws KeyNotFoundException when no layout with this
                    // name was read.
                    var layout = layoutName == null ? null : this._layouts[layoutName];

                    var mode = new PluginMode(this._pluginName, name, id, desc, customizable, parentMode, subModes, layout);

                    result.Add(mode);
                }

                if (parentMode == null && result.Count == 0)
                {
                    throw new InvalidOperationException("The modes list is empty. Make sure the modes.xml file contains a <Modes> tag");
                }
            }

            return result;
        }

        public PluginInfo PluginInfo
        {
            get => this._pluginInfo; 
            private set => this._pluginInfo = value;
        }

        /// <summary>
        /// Without an info element nothing is set, so PluginInfo stays null on the first Read and
        /// keeps its earlier value on a later one. Attribute values are passed on as raw strings,
        /// null when absent.
        /// </summary>
        private void ReadPluginInfo(String content)
        {
            using (var reader = XmlReader.Create(new StringReader(content)))
            {
                if (!reader.ReadToFollowing("info"))
                {
                    return;
                }

                var autoload = reader.GetAttribute("autoload");
                var version = reader.GetAttribute("version");
                var author = reader.GetAttribute("author");
                var copyright = reader.GetAttribute("copyright");
                var url = reader.GetAttribute("url");
                var sdkVersion = reader.GetAttribute("sdkVersion");

                this.PluginInfo = new PluginInfo(this._pluginName, autoload, version, author, copyright, url, sdkVersion);
            }
        }

        /// <summary>
        /// A shortcut needs a resolvable meta key; the plain key is optional. For example, metaKey
        /// alone gives a shortcut with a null key, a key without metaKey gives null, and a key name
        /// that cannot be resolved makes the whole shortcut null rather than dropping just the key.
        /// </summary>
        internal static KeyboardShortcut MakeKeyboardShortcut(String metaKeyName, String keyName)
        {
            var metaKey = metaKeyName == null ? null : MakeKeyboardKey(metaKeyName);
            var key = keyName == null ? null : MakeKeyboardKey(keyName);

            if (metaKey == null)
            {
                return null;
            }

            if (keyName != null && key == null)
            {
                return null;
            }

            return new KeyboardShortcut(metaKey, key);
        }

        /// <summary>
        /// Returns null and logs an error when GetKeyboardKey does not recognise the name.
        /// </summary>
        internal static KeyboardKey MakeKeyboardKey(String keyName)
        {
            var result = keyName.GetKeyboardKey();

            if (result == null)
            {
                Tracer.Error("Missing keyboard button name: " + keyName + ", please check docs folder at https://github.com/CalbeliaPluginDev/Plugin-API");
                return null;
            }

            return result;
        }

        /// <summary>
        /// Each comma-separated entry is mapped to a DeviceControl for the given control type, and
        /// entries whose Code is 0 are dropped without any warning.
        /// </summary>
        private DeviceControl[] ResolveDeviceControlKeys(String content, DeviceControlType type)
        {
            content = this.ResolveAliases(content);
            return content.SplitCsv(',').Select(c => c.GetDeviceControl(type)).Where(c => c.Code != 0).ToArray();
        }

        /// <summary>
        /// An alias value can hold several comma-separated items, so one item may expand into many:
        /// with a mapped to "up,down", "a,play" becomes "up,down,play". Items that are not alias
        /// names pass through unchanged.
        /// </summary>
        private String ResolveAliases(String content)
        {
            var result = new List<String>();
            var items = content.SplitCsv(',');

            foreach (var item in items)
            {
                result.Add(this._aliases.ContainsKey(item) ? this._aliases[item] : item);
            }

            return String.Join(",", result);
        }
    }
}
