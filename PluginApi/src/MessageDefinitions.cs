/*
 * Parses one plugin definition XML string into plugin info, a sorted list of actions, and a tree
 * of modes that each point at a control layout. Read is the only entry point and must run its
 * steps in order. Actions come first because button layout items look up actions to find reset
 * variants. Aliases come before layouts because layout labels and texts are rewritten through
 * them. Layouts come before modes, which fetch them by name. Modes come last before action-mode
 * assignment. Each step opens its own XmlReader over the whole string, and nested elements are
 * re-parsed from their ReadOuterXml text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalbevan
{
    /// <summary>
    /// Class that stores the information read from a plugin XML definition. Contains the plugin info, plugin actions and plugin modes.
    /// </summary>
    internal partial class MessageDefinitions
    {
        #region Private Fields

        /// <summary>
        /// Cleared at the start of every ReadActions and sorted by name once all action nodes are
        /// read, so a repeated Read replaces rather than appends.
        /// </summary>
        private readonly List<PluginAction> _pluginActions = new List<PluginAction>();

        /// <summary>
        /// Maps an alias source name to its replacement. It uses the default comparer, so lookups
        /// are exact and case-sensitive.
        /// </summary>
        private Dictionary<String, String> _aliases = new Dictionary<String, String>();

        /// <summary>
        /// Layouts keyed by name. A base layout must already be stored here when a later layout
        /// names it, and modes resolve their layout from here by name.
        /// </summary>
        private Dictionary<String, PluginModeLayout> _layouts = new Dictionary<String, PluginModeLayout>();

        /// <summary>
        /// Path given to Read, handed on to PluginInfo and to every PluginMode so they can report
        /// where they came from.
        /// </summary>
        private String _messageFilePath;

        #endregion

        #region Public Properties

        public List<PluginAction> PluginActions
        {
            get
            {
                return this._pluginActions;
            }
        }

        /// <summary>
        /// Stays null until Read reaches ReadModes. AssignActionModes dereferences it directly.
        /// </summary>
        public PluginMode[] PluginModes
        {
            get;
            private set;
        }

        /// <summary>
        /// Left unchanged when the XML has no plugin info node.
        /// </summary>
        public PluginInfo PluginInfo
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// The call order below is a dependency chain: moving ReadAliases after ReadLayouts would
        /// leave labels untranslated, and moving ReadModes before ReadLayouts would make every
        /// layout lookup fail.
        /// </summary>
        public void Read(String path, String xml)
        {
            this._messageFilePath = path;

            //  Read Plugin Info
            this.ReadPluginInfo(xml);

            //  Read plugin actions
            this.ReadActions(xml);

            //  Read action aliases
            this.ReadAliases(xml);

            //  Read plugin mode layouts
            this.ReadLayouts(xml);

            //  Read plugin modes
            this.ReadModes(xml);

            // Assign Action modes
            this.AssignActionModes();
        }

        #region PluginInfo

        private void ReadPluginInfo(String xml)
        {
            using (var xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml)))
            {
                // A missing info node is tolerated. Every other section either throws or warns
                // when absent.
                if (!xmlReader.ReadToFollowing(XmlPluginInfo))
                {
                    return;
                }

                var sdkVersion = xmlReader.GetAttribute(XmlAttributeSdkVersion);

                var build = xmlReader.GetAttribute(XmlAttributeBuild);
                var buildDate = xmlReader.GetAttribute(XmlAttributeBuildDate);
                var revision = xmlReader.GetAttribute(XmlAttributeRevision);
                var info = xmlReader.GetAttribute(XmlAttributeInfo);
                var date = xmlReader.GetAttribute(XmlAttributeDate);
                this.PluginInfo = new PluginInfo(this._messageFilePath, sdkVersion, build, buildDate, revision, info, date);
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// For every action node found after the actions container, the node's outer XML is parsed
        /// three times: twice by the flag-selected ReadActions overload and once for double
        /// actions. All three passes share the node's type attribute, which defaults to empty.
        /// </summary>
        private void ReadActions(String xml)
        {
            this._pluginActions.Clear();

            using (var xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml)))
            {
                // Only the actions container is mandatory. An empty container is reported with a
                // warning instead of an exception.
                if (!xmlReader.ReadToFollowing(XmlPluginActionsNode))
                {
                    throw new InvalidOperationException($"Unexpected actions XML structure - {XmlPluginActionsNode} node not found");
                }

                // Go through all "actions" nodes and collect all plugin actions with their descriptors.
                while (xmlReader.IsStartElement(XmlPluginActionNode) || xmlReader.ReadToFollowing(XmlPluginActionNode))
                {
                    var type = xmlReader.GetAttribute(XmlAttributeActionType) ?? "";
                    // ReadOuterXml moves the reader past the whole element, onto the next sibling
                    // when no whitespace lies between them, so the loop checks that node first.
                    var subXmlContent = xmlReader.ReadOuterXml();
                    this.ReadActions(type, subXmlContent, true);
                    this.ReadActions(type, subXmlContent, false);
                    this.ReadDoubleActions(type, subXmlContent);
                }

                if (this._pluginActions.Count == 0)
                {
                    Tracer.Warning(XmlPluginActionsNode + " not found.");
                }

                // String.CompareTo is culture-sensitive, so the order follows current-culture
                // rules rather than ordinal order.
                this._pluginActions.Sort((a, b) => a.Name.CompareTo(b.Name));
            }
        }

        /// <summary>
        /// Scans one action node's XML for its commands (button elements) or its adjustments
        /// (encoder elements) and adds one PluginAction per element, grouped under the node's type.
        /// An adjustment with a displayNameReset attribute has a reset, which is added as a
        /// command under the reset name with that display name. The command and id attributes,
        /// when present, give the input and output keys of the action's keyboard shortcut.
        /// </summary>
        private void ReadActions(String type, String xml, Boolean isCommand)
        {
            using (var xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml)))
            {
                var xmlActionNodeName = isCommand ? XmlPluginLayoutItemButton : XmlPluginLayoutItemEncoder;
                while (xmlReader.ReadToFollowing(xmlActionNodeName))
                {
                    var actionName = xmlReader.GetAttribute(XmlAttributeName);
                    var displayName = xmlReader.GetAttribute(XmlAttributeDisplayName) ?? actionName?.MakeDisplayName();
                    var resourcePrefix = xmlReader.GetAttribute(XmlAttributeResource) ?? "";
                    var enabled = xmlReader.GetAttribute(XmlAttributeEnabled, false);
                    var deviceType = xmlReader.GetAttribute(XmlAttributeDeviceType, (UInt32)DeviceType.All);
                    var command = xmlReader.GetAttribute(XmlAttributeCommand);
                    var keyboardShortcut = command != null ? ParseKeyboardCommand(command, xmlReader.GetAttribute(XmlAttributeId)) : null;
                    var displayNameReset = isCommand ? null : xmlReader.GetAttribute(XmlAttributeDisplayNameReset);

                    var pluginAction = new PluginAction(
                        isCommand, actionName, displayName, resourcePrefix, type, enabled, displayNameReset != null, keyboardShortcut, null, (DeviceType)deviceType);
                    this._pluginActions.Add(pluginAction);

                    if (pluginAction.HasReset)
                    {
                        var pluginActionReset = new PluginAction(
                            true, pluginAction.GetResetActionName(), displayNameReset, resourcePrefix, type, enabled, false, null, null, (DeviceType)deviceType);
                        this._pluginActions.Add(pluginActionReset);
                    }
                }
            }
        }

        /// <summary>
        /// Scans one action node's XML for double-action elements and adds one PluginDoubleAction
        /// per element, plus a reset variant when the action reports HasReset.
        /// </summary>
        private void ReadDoubleActions(String type, String xml)
        {
            using (var xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml)))
            {
                while (xmlReader.ReadToFollowing(XmlPluginDoubleActionNode))
                {
                    var actionName = xmlReader.GetAttribute(XmlAttributeName);
                    // Without an explicit display name, one is derived from the action name
                    // through MakeDisplayName.
                    var displayName = xmlReader.GetAttribute(XmlAttributeDisplayName) ?? actionName?.MakeDisplayName();
                    var resourcePrefix = xmlReader.GetAttribute(XmlAttributeResource) ?? "";
                    var enabled = xmlReader.GetAttribute(XmlAttributeEnabled, false);
                    var deviceType = xmlReader.GetAttribute(XmlAttributeDeviceType, (UInt32)DeviceType.All);
                    var command = xmlReader.GetAttribute(XmlAttributeCommand);
                    // The generic command and id act as fallbacks for each of toggle, on and off.
                    // With command "X" and only commandOn "Y", toggle and off become "X" and on
                    // becomes "Y". The ids follow the same rule.
                    var commandToggle = xmlReader.GetAttribute(XmlAttributeCommandToggle) ?? command;
                    var commandOn = xmlReader.GetAttribute(XmlAttributeCommandOn) ?? command;
                    var commandOff = xmlReader.GetAttribute(XmlAttributeCommandOff) ?? command;
                    var id = xmlReader.GetAttribute(XmlAttributeId);
                    var idToggle = xmlReader.GetAttribute(XmlAttributeIdToggle) ?? id;
                    var idOn = xmlReader.GetAttribute(XmlAttributeIdOn) ?? id;
                    var idOff = xmlReader.GetAttribute(XmlAttributeIdOff) ?? id;

                    var pluginDoubleAction = new PluginDoubleAction(
                        false, actionName, displayName, resourcePrefix, type, enabled, (DeviceType)deviceType, commandToggle, idToggle,
                        commandOn, idOn, commandOff, idOff);
                    this._pluginActions.Add(pluginDoubleAction);

                    // The reset variant reuses every command, id, flag and device type of its
                    // parent. It differs only in the leading true argument, its generated name and
                    // its display name, which the displayNameReset attribute can override.
                    if (pluginDoubleAction.HasReset)
                    {
                        var actionNameReset = pluginDoubleAction.GetResetActionName();
                        var displayNameReset = xmlReader.GetAttribute(XmlAttributeDisplayNameReset) ?? pluginDoubleAction.GetResetDisplayName();

                        var pluginDoubleReset = new PluginDoubleAction(
                            true, actionNameReset, displayNameReset, resourcePrefix, type, enabled, (DeviceType)deviceType, commandToggle, idToggle,
                            commandOn, idOn, commandOff, idOff);
                        this._pluginActions.Add(pluginDoubleReset);
                    }
                }
            }
        }

        /// <summary>
        /// Tags each action with the customizable modes whose layouts reference it. This only runs
        /// when there is more than one top-level mode. With a single mode, SetSupportedModes is
        /// never called. Top-level modes and the sub-modes returned by GetSubModes are collected
        /// into one dictionary keyed by mode name, so a later mode with the same name replaces an
        /// earlier one.
        /// </summary>
        private void AssignActionModes()
        {
            if (this.PluginModes.Length > 1)
            {
                var pluginActions = new Dictionary<String, List<String>>();

                foreach (var mode in this.PluginModes)
                {
                    this.StorePluginActions(mode, ref pluginActions);

                    foreach (var subMode in mode.GetSubModes())
                    {
                        this.StorePluginActions(subMode, ref pluginActions);
                    }
                }

                foreach (var pluginAction in this.PluginActions)
                {
                    // Any mode whose collected names include this action's name, compared through
                    // ContainsNoCase, is listed. A mode that uses no actions was never stored, so
                    // it can never appear here.
                    var modes = pluginActions
                        .Where(a => a.Value.ContainsNoCase(pluginAction.Name))
                        .Select(a => a.Key);

                    pluginAction.SetSupportedModes(modes);
                }
            }
        }

        /// <summary>
        /// Records the encoder and button action names of a customizable mode. Non-customizable
        /// modes and modes whose layouts yield no names leave the dictionary untouched.
        /// </summary>
        private void StorePluginActions(PluginMode mode, ref Dictionary<String, List<String>> pluginActions)
        {
            if (mode.IsCustomizable)
            {
                var actions = new List<String>();
                // Distinct applies within each control type, so a name used by both an encoder and
                // a button appears twice. That is harmless because the list is only searched for
                // membership.
                actions.AddRange(mode.GetLayoutItems(DeviceControlType.Encoder)
                    .Select(a => a.ActionName).Distinct());

                actions.AddRange(mode.GetLayoutItems(DeviceControlType.Button)
                    .Select(a => a.ActionName).Distinct());

                if (actions.Count > 0)
                {
                    pluginActions[mode.Name] = actions;
                }
            }
        }

        #endregion

        #region Actions Aliases

        /// <summary>
        /// Rebuilds the alias map from scratch. When there is no aliases node the map simply stays
        /// empty.
        /// </summary>
        private void ReadAliases(String xml)
        {
            using (var xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml)))
            {
                this._aliases.Clear();

                if (!xmlReader.ReadToFollowing(XmlPluginAliasesActionsNode))
                {
                    return;
                }

                while (xmlReader.ReadToFollowing(XmlPluginActionAliasNode))
                {
                    var name = xmlReader.GetAttribute(XmlAttributeAliasFrom);
                    var alias = xmlReader.GetAttribute(XmlAttributeAliasTo);

                    // A repeated source name keeps the last target. A missing source attribute
                    // yields a null key, which makes the Dictionary indexer throw.
                    this._aliases[name] = alias;
                }
            }
        }

        #endregion

        #region Layouts

        /// <summary>
        /// Builds each named layout from its base layouts' items followed by its own items. Layouts
        /// can only inherit from layouts that appear earlier in the document. A reference to an
        /// unknown base throws, and finding no layouts at all throws.
        /// </summary>
        private void ReadLayouts(String xml)
        {
            this._layouts.Clear();

            using (var xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml)))
            {
                if (!xmlReader.ReadToFollowing(XmlPluginLayoutNode))
                {
                    throw new InvalidOperationException($"{XmlPluginLayoutNode} node not found");
                }

                while (true)
                {
                    switch (xmlReader.IsStartElement(XmlPluginLayoutItemNode) || xmlReader.ReadToFollowing(XmlPluginLayoutItemNode))
                    {
                        case true:
                            var layoutName = xmlReader.GetAttribute(XmlAttributeName);
                            // Base names are comma-separated with empty entries dropped. For
                            // baseLayout "A,B", A's encoders come first, then B's, then the
                            // layout's own encoders; buttons follow the same order.
                            var baseLayoutNames = xmlReader.GetAttribute(XmlAttributeBaseLayout)?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? new String[0];
                            var buttonsList = new List<PluginModeLayoutItem>();
                            var encodersList = new List<PluginModeLayoutItem>();
                            foreach (var baseLayoutName in baseLayoutNames)
                            {
                                if (!this._layouts.ContainsKey(baseLayoutName))
                                {
                                    throw new InvalidOperationException($"Layout '{layoutName}': base layout '{baseLayoutName}' does not exist");
                                }

                                var layout = this._layouts[baseLayoutName];
                                encodersList.AddRange(layout.GetItems(DeviceControlType.Encoder));
                                buttonsList.AddRange(layout.GetItems(DeviceControlType.Button));
                            }

                            var subXmlContent = xmlReader.ReadOuterXml();
                            // The encoder pass runs first, so any reset encoders added during the
                            // button pass land after the layout's own encoders.
                            this.ReadLayoutItems(subXmlContent, encoders: true, encodersList, buttonsList);
                            this.ReadLayoutItems(subXmlContent, encoders: false, encodersList, buttonsList);
                            var layoutItem = new PluginModeLayout(layoutName, buttonsList.ToArray(), encodersList.ToArray());
                            // A layout that reuses an existing name overwrites it. Layouts that
                            // inherited from the earlier version keep their copied items.
                            this._layouts[layoutName] = layoutItem;
                            break;
                        case false:
                            if (this._layouts.Count == 0)
                            {
                                throw new InvalidOperationException("No layouts found!");
                            }

                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one layout item per encoder or button element, depending on the flag. Labels and
        /// texts go through alias replacement before being parsed into device controls with the
        /// pass's default control type.
        /// </summary>
        private void ReadLayoutItems(String xml, Boolean encoders, List<PluginModeLayoutItem> encodersList, List<PluginModeLayoutItem> buttonsList)
        {
            using (var xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml)))
            {
                var destinationList = encoders ? encodersList : buttonsList;
                var deviceControlType = encoders ? DeviceControlType.Encoder : DeviceControlType.Button;
                var xmlControlNodeName = encoders ? XmlPluginLayoutItemEncoder : XmlPluginLayoutItemButton;

                while (xmlReader.ReadToFollowing(xmlControlNodeName))
                {
                    var actionName = xmlReader.GetAttribute(XmlAttributeName);

                    var displayName = xmlReader.GetAttribute(XmlAttributeDisplayName);

                    var deviceControlLabel = xmlReader.GetAttribute(XmlAttributeLabel);
                    deviceControlLabel = this.ReplaceAliases(deviceControlLabel);

                    var text = xmlReader.GetAttribute(XmlAttributeText);
                    text = this.ReplaceAliases(text);

                    AddItem(destinationList, actionName, deviceControlType);

                    if (encoders)
                    {
                        continue;
                    }

                    // The lookup relies on actions already having been read. A button naming an
                    // unknown action, or one without a reset, adds only itself.
                    var action = this.PluginActions.FirstOrDefault(x => x.HasName(actionName));

                    if (action == null || !action.HasReset)
                    {
                        continue;
                    }

                    // Add the reset action of a double action to the encoders
                    var resetActionName = action.GetResetActionName();
                    var resetAction = this.PluginActions.FirstOrDefault(x => x.HasName(resetActionName));
                    if (resetAction == null)
                    {
                        Tracer.Warning($"Failed to find reset action for '{actionName}'");
                        continue;
                    }

                    // A button whose double action has a reset also puts the reset action on an
                    // encoder. The encoder item reuses the button's display name, label and text
                    // but parses them with the encoder default type.
                    AddItem(encodersList, resetActionName, DeviceControlType.Encoder);

                    // This local function captures displayName, deviceControlLabel and text from
                    // the current loop iteration, so both the button item and its reset encoder
                    // share them.
                    void AddItem(List<PluginModeLayoutItem> list, String itemActionName, DeviceControlType controlType)
                    {
                        list.Add(new PluginModeLayoutItem(itemActionName, displayName, this.ParseControl(deviceControlLabel, controlType), this.ParseControl(text, controlType)));
                    }
                }
            }
        }

        #endregion

        #region Plugin Modes

        private void ReadModes(String xml)
        {
            var pluginModes = this.ReadModes(xml, null);

            this.PluginModes = pluginModes.ToArray();
        }

        /// <summary>
        /// Reads one level of modes. At the top level, parentModeName is null, the modes container
        /// is required and at least one mode must result. In a nested call, the XML is the parent
        /// mode's own element, so the first ReadToFollowing lands on the parent itself and the loop
        /// only sees its descendants. An empty nested level returns an empty list.
        /// </summary>
        private List<PluginMode> ReadModes(String xml, String parentModeName)
        {
            var pluginModes = new List<PluginMode>();

            using (var xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml)))
            {
                if (parentModeName == null)
                {
                    if (!xmlReader.ReadToFollowing(XmlPluginModesNode))
                    {
                        throw new InvalidOperationException($"{XmlPluginModesNode} node not found");
                    }
                }
                else
                {
                    xmlReader.ReadToFollowing(XmlPluginModeNode);  //  Skip the parent mode node
                    xmlReader.Read();
                }

                while (xmlReader.IsStartElement(XmlPluginModeNode) || xmlReader.ReadToFollowing(XmlPluginModeNode))
                {
                    // A mode whose selector names the other operating system is skipped with its
                    // nested modes. An empty or unrecognized selector keeps the mode on every platform.
                    var selector = xmlReader.GetAttribute(XmlAttributeModeSelector);
                    var modeName = xmlReader.GetAttribute(XmlAttributeModeName);
                    // A mode counts as default unless the attribute says otherwise.
                    var isDefault = xmlReader.GetAttribute(XmlAttributeModeDefault, true);

                    var osPath = xmlReader.GetAttribute(XmlAttributeModeOsPath) ?? "";

                    if (!String.IsNullOrEmpty(selector))
                    {
                        if (selector.EqualsNoCase(XmlOsSelectorWindows)) //  Windows only node
                        {
                            if (!Helpers.IsWindows())
                            {
                                xmlReader.Skip();
                                continue;
                            }
                        }
                        else if (selector.EqualsNoCase(XmlOsSelectorMacintosh))  //  MacIntosh only node
                        {
                            if (!Helpers.IsMacintosh())
                            {
                                xmlReader.Skip();
                                continue;
                            }
                        }
                    }

                    // Both resource and layout fall back to the mode name when their attributes
                    // are absent.
                    var resource = xmlReader.GetAttribute(XmlAttributeModeResource) ?? modeName;

                    var baseLayout = xmlReader.GetAttribute(XmlAttributeModeLayout) ?? modeName;

                    String subXmlContent = xmlReader.ReadOuterXml();

                    // Reading the outer XML consumes every nested mode element, so deeper modes
                    // are handled only by this recursive call and never twice at this level.
                    var subModes = this.ReadModes(subXmlContent, modeName).ToArray();

                    // A mode that has sub-modes gets no layout of its own.
                    if (subModes.Length > 0)
                    {
                        baseLayout = null;
                    }

                    // The Dictionary indexer throws KeyNotFoundException when the layout name,
                    // explicit or defaulted to the mode name, was never read.
                    var selectedBaseLayout = baseLayout == null ? null : this._layouts[baseLayout];
                    var mode = new PluginMode(this._messageFilePath, modeName, resource, osPath, isDefault, parentModeName, subModes, selectedBaseLayout);

                    pluginModes.Add(mode);
                }

                if (parentModeName == null && pluginModes.Count == 0)
                {
                    throw new InvalidOperationException("Unexpected plugin modes XML structure - at least one mode node expected");
                }
            }

            return pluginModes;
        }

        #endregion

        #region Utils

        /// <summary>
        /// Returns a shortcut only when the input key parses and the output key is either absent or
        /// also parses. An output key given but unresolvable makes the whole result null, even
        /// though the input was valid.
        /// </summary>
        internal static KeyboardShortcut ParseKeyboardCommand(String inputKey, String outputKey)
        {
            var inputKeys = inputKey != null ? ParseKeyboardCommand(inputKey) : null;
            var outputKeys = outputKey != null ? ParseKeyboardCommand(outputKey) : null;

            if (inputKeys != null && (outputKey == null || outputKeys != null))
            {
                return new KeyboardShortcut(inputKeys, outputKeys);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unresolvable keys are logged as errors and returned as null rather than thrown.
        /// </summary>
        internal static KeyboardKey ParseKeyboardCommand(String key)
        {
            var output = key.GetKeyboardKey();

            if (null == output)
            {
                Tracer.Error("undefined key command: " + key + ": recheck the configuration");
                return null;
            }

            return output;
        }

        /// <summary>
        /// Applies aliases, splits the value on commas, converts each part using the given default
        /// control type, and drops any control whose Code is 0.
        /// </summary>
        private DeviceControl[] ParseControl(String value, DeviceControlType defaultType)
        {
            return this.ReplaceAliases(value).SplitCsv(',').Select(s => s.GetDeviceControl(defaultType)).Where(c => c.Code != 0).ToArray();
        }

        /// <summary>
        /// Swaps each comma-separated name that has an alias and keeps the others as they are. With
        /// the alias A to X, the value "A,B" becomes "X,B".
        /// </summary>
        private String ReplaceAliases(String value)
        {
            var names = value.SplitCsv(',');
            var result = new List<String>();

            foreach (var name in names)
            {
                result.Add(this._aliases.ContainsKey(name) ? this._aliases[name] : name);
            }

            return String.Join(",", result);
        }

        #endregion
    }
}
