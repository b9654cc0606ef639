/*
 * Checks a plugin's XML definition for consistency and logs each problem through Tracer.Error,
 * counting errors rather than stopping at the first one. Verify makes four passes over the same
 * string, each with its own XmlReader: modes, then aliases, then actions, then layouts. It then
 * checks that every non-internal mode alias has a layout of the same name. The passes share their
 * results through the name lists, so their order matters: layouts look up command names that only
 * the action pass has registered.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zalbevan;

internal class PluginActionsVerifier
{
    /// <summary>
    /// Wraps the shared reader so IsInternalMode can take it by ref; reading through it moves the
    /// reader that the mode loop is using.
    /// </summary>
    private struct XmlInfo
    {
        public XmlReader ElementsReader;
    } // XmlInfo

    private readonly List<String> _modeNames = new List<String>();
    /// <summary>
    /// Holds the alias (or the name, when no alias is given) of each mode without a
    /// mode-information child; Verify requires a layout with each of these names.
    /// </summary>
    private readonly List<String> _modeOrAliasNames = new List<String>();
    private readonly List<String> _aliasNames = new List<String>();
    private readonly List<String> _actionNames = new List<String>();
    /// <summary>
    /// Starts with the SDK names from GetActionNames(true), then gains the commands of Command
    /// elements and '/'-prefixed internal names; layout action elements are checked against it.
    /// </summary>
    private readonly List<String> _allPluginActionNames = new List<String>();
    /// <summary>
    /// Starts with the SDK names from GetActionNames(false), then gains commands from adjustment
    /// and adjustment-value elements; layout adjustment elements are checked against it.
    /// </summary>
    private readonly List<String> _commandNames = new List<String>();

    private readonly List<String> _layoutNames = new List<String>();

    private Int32 _errorCount;

    public void Verify(String xml)
    {
        // Only the error count is reset here; the name lists are filled by the passes below.
        this._errorCount = 0;

        // Aliases must come before actions and layouts because VerifyControls accepts a device id
        // only if it is a known control code or an alias already read.
        this.VerifyModes(xml);
        this.VerifyAliases(xml);
        this.VerifyActions(xml);
        this.VerifyLayouts(xml);

        // Report the modes that have no layout.
        foreach (var modeName in this._modeOrAliasNames)
        { 
            if (!this._layoutNames.Contains(modeName))
            {
                this.AddError("Missing layout '" + modeName + "'");
            }
        }

        if (this._errorCount == 0)
        {
            Tracer.Trace("Everything is valid!");
        }
        else
        {
            Tracer.Error($"{this._errorCount} errors. Validation failed.");
        }
    }

    private void VerifyModes(String xml)
    {
        var info = new PluginActionsVerifier.XmlInfo();

        using (info.ElementsReader = XmlReader.Create(new System.IO.StringReader(xml)))
        {
            // Without a modes element nothing else in this pass is checked, but the other passes
            // still run.
            if (!info.ElementsReader.ReadToFollowing(PluginXml.ModesElementName))
            {
                this.AddError("The modes were not found!");
                return;
            }

            // IsStartElement is tested first because IsInternalMode reads the whole mode element,
            // which can leave the reader already on the next mode. Calling ReadToFollowing at that
            // point would skip that mode.
            while (info.ElementsReader.IsStartElement(PluginXml.ModeElementName) || info.ElementsReader.ReadToFollowing(PluginXml.ModeElementName))
            {
                // Both attributes must be read before IsInternalMode, which moves the reader past
                // this element.
                var modeName = info.ElementsReader.GetAttribute(PluginXml.ModeNameAttributeName);
                var modeAlias = info.ElementsReader.GetAttribute(PluginXml.ModeAliasAttributeName) ?? modeName;

                this.CheckName(modeName, "Mode");

                // A mode counts as internal when its subtree contains a mode-information element;
                // internal modes need no layout.
                if (!PluginActionsVerifier.IsInternalMode(ref info))
                {
                    this._modeOrAliasNames.Add(modeAlias);
                }

                // Validate that the mode name is unique.
                if (this._modeNames.Contains(modeName))
                {
                    this.AddError($"Mode '{modeName}' is already defined");
                }
                else
                {
                    this._modeNames.Add(modeName);
                }
            }
        }
    }

    private void VerifyAliases(String xml)
    {
        using (var elementsReader = XmlReader.Create(new System.IO.StringReader(xml)))
        {
            while (elementsReader.ReadToFollowing(PluginXml.AliasesElementName))
            {
                // Each aliases element found anywhere in the document is handled as one alias,
                // with its mode attribute holding the control list.
                var aliasName = elementsReader.GetAttribute(PluginXml.AliasAttributeName);

                var deviceIds = elementsReader.GetAttribute(PluginXml.ModeAttributeName);

                this.CheckName(aliasName, "Alias");

                var prefix = $"Alias '{aliasName}'";

                // Validate that the alias name is unique.
                if (this._aliasNames.Contains(aliasName))
                {
                    this.AddError($"{prefix} is already defined");
                }
                else
                {
                    this._aliasNames.Add(aliasName);
                }

                // The alias was added to _aliasNames above, so its control list may use its own
                // name and any earlier alias as a device id, but not later ones.
                this.VerifyControls(prefix, aliasName, deviceIds);
            }
        }
    }

    private void VerifyActions(String xml)
    {
        using (var actionsReader = XmlReader.Create(new System.IO.StringReader(xml)))
        {
            if (!actionsReader.ReadToFollowing(PluginXml.ActionsElementName))
            {
                this.AddError($"The '{PluginXml.ActionsElementName}' element was not found!");
                return;
            }

            // Make a list of action names provided by the SDK.
            this._allPluginActionNames.AddRange(GenericActions.GetActionNames(true));
            this._commandNames.AddRange(GenericActions.GetActionNames(false));

            // ReadOuterXml below leaves the reader on the node after the action, which may already
            // be the next action start element; IsStartElement keeps it from being skipped.
            while (actionsReader.IsStartElement(PluginXml.ActionElementName) || actionsReader.ReadToFollowing(PluginXml.ActionElementName))
            {
                var commandName = actionsReader.GetAttribute(PluginXml.CommandAttributeName);

                this.CheckName(commandName, "Action");

                // Validate that the action name is unique.
                if (this._actionNames.Contains(commandName))
                {
                    this.AddError($"Action '{commandName}' has already been defined");
                }
                else
                {
                    this._actionNames.Add(commandName);
                }

                var outerXml = actionsReader.ReadOuterXml();
                // Command elements are checked against _allPluginActionNames; the adjustment and
                // adjustment-value elements use _commandNames.
                this.VerifyGroupActions(commandName, outerXml, PluginXml.CommandElementName, true);
                this.VerifyGroupActions(commandName, outerXml, PluginXml.CommandAdjustmentElementName, false);
                this.VerifyGroupActions(commandName, outerXml, PluginXml.AdjustmentValueElementName, false);
            }
        }
    }

    private void VerifyGroupActions(String actionName, String xml, String elementName, Boolean isAdjustment)
    {
        var isInternal = false;

        // This is the field list itself, not a copy, so the Add below registers the command for
        // the layout pass.
        var pluginActionNames = this.GetPluginActionNames(isAdjustment);

        using (var elementsReader = XmlReader.Create(new System.IO.StringReader(xml)))
        {
            while (elementsReader.ReadToFollowing(elementName))
            {
                var commandName = elementsReader.GetAttribute(PluginXml.CommandAttributeName);

                // The attribute defaults to false when absent.
                isInternal = elementsReader.GetAttribute(PluginXml.InternalCommandParametersAttribute, false);

                if (isAdjustment && isInternal)
                {
                    this.AddError($"Action '{actionName}' element '{elementName}' command '{commandName}' cannot be internal");
                }

                // Internal commands are tracked under a prefix because their names need to be unique.
                if (isAdjustment == false && isInternal)
                {
                    // The '/' prefix keeps the internal name apart from plain names in the same
                    // list. For example, an internal adjustment 'volume' adds '/volume' here and
                    // 'volume' to _commandNames, so a second internal 'volume' is reported.
                    var trackedCommandName = "/" + commandName;

                    if (this._allPluginActionNames.Contains(trackedCommandName))
                    {
                        this.AddError($"Action '{actionName}' element '{elementName}' command '{commandName}' has already been defined");
                    }
                    else
                    {
                        this._allPluginActionNames.Add(trackedCommandName);
                    }
                }

                this.CheckName(commandName, "Action");

                // Validate that the command name is not already in use.
                if (pluginActionNames.Contains(commandName))
                {
                    this.AddError($"Action '{actionName}' element '{elementName}' command '{commandName}' is already in use");
                    // A duplicate is not added again, so the list keeps one entry per name.
                    continue;
                }

                pluginActionNames.Add(commandName);
            }
        }
    }

    private void VerifyLayouts(String xml)
    {
        using (var layoutReader = XmlReader.Create(new System.IO.StringReader(xml)))
        {
            // Every element named layout in the document is handled, wherever it appears.
            while (layoutReader.IsStartElement("layout") || layoutReader.ReadToFollowing("layout"))
            {
                var layoutName = layoutReader.GetAttribute(PluginXml.LayoutNameAttributeName);

                this.CheckName(layoutName, "Layout");

                // Validate that the layout name is unique.
                if (this._layoutNames.Contains(layoutName))
                {
                    this.AddError($"Layout '{layoutName}' has already been defined");
                }
                else
                {
                    this._layoutNames.Add(layoutName);
                }

                var outerXml = layoutReader.ReadOuterXml();
                // Layout action elements must name commands from _allPluginActionNames; layout
                // adjustment elements must name commands from _commandNames.
                this.VerifyLayoutActions(layoutName, outerXml, PluginXml.LayoutActionElementName, true);
                this.VerifyLayoutActions(layoutName, outerXml, PluginXml.LayoutAdjustmentElementName, false);
            }
        }
    }

    private void VerifyLayoutActions(String layoutName, String xml, String elementName, Boolean isAdjustment)
    {
        var pluginActionNames = this.GetPluginActionNames(isAdjustment);
        // This list is local to one layout and element type, so repeats are counted only within
        // that scope.
        var trackedPluginActionNames = new List<String>();

        using (var elementsReader = XmlReader.Create(new System.IO.StringReader(xml)))
        {
            while (elementsReader.ReadToFollowing(elementName))
            {
                var commandName = elementsReader.GetAttribute(PluginXml.CommandAttributeName);

                var itemsFilter = elementsReader.GetAttribute(PluginXml.ItemsFilterAttributeName);
                var controls = elementsReader.GetAttribute("controls");
                var secondaryControls = elementsReader.GetAttribute("secondaryControls");

                this.CheckName(commandName, "Action");

                // Validate that the action command exists in the list of action command names.
                if (pluginActionNames.Contains(commandName) == false)
                {
                    this.AddError($"Layout '{layoutName}' element '{elementName}' command '{commandName}' is not defined");
                }

                // The items name is required with tracked actions.
                if (trackedPluginActionNames.Contains(commandName) && Equals(itemsFilter, null))
                {
                    this.AddError($"Layout '{layoutName}' element '{elementName}' command '{commandName}' does not define the items name");
                }

                trackedPluginActionNames.Add(commandName);

                // The prefix leaves its quote open on purpose; the messages below close it.
                var prefix = "Layout '" + layoutName + "' element '" + elementName;

                // One of these properties is required.
                if (controls == null && secondaryControls == null)
                {
                    this.AddError($"{prefix}' command '{commandName}' does not define any controls in '{elementName}'");
                }

                // Either control list may be absent. Only one of the two is required by the check
                // above.
                this.VerifyControls(prefix, commandName, controls);
                this.VerifyControls(prefix, commandName, secondaryControls);
            }
        }
    }

    /// <summary>
    /// elementName only labels the messages. Each entry in deviceIds is a device id followed by
    /// optional modifiers. For example, an entry of a device id and two modifiers splits into three
    /// parameters: index 0 is checked as a device, and 1 and 2 as modifiers.
    /// </summary>
    private void VerifyControls(String prefix, String elementName, String deviceIds)
    {
        var controls = deviceIds.SplitCsv(XmlExtensions.NameValueSeparator);

        for (var i = 0; i < controls.Length; i++)
        {
            var parameters = controls[i].SplitCsv(DeviceControlExtensions.InformationSeparator);

            var deviceId = parameters[0];

            // A device id is accepted if it maps to a control code or matches an alias read so
            // far.
            if (DeviceControlExtensions.GetDeviceControlCode(deviceId) == DeviceControlCode.Null &&
                this._aliasNames.Contains(deviceId) == false)
            {
                this.AddError($"{prefix} element '{elementName}' has an undefined device id '{deviceId}'");
            }

            for (var j = 1; j < parameters.Length; j += 1)
            {
                var parameter = parameters[j];

                if (DeviceControlExtensions.GetDeviceControlModifier(parameter) == DeviceControlModifier.Null)
                {
                    this.AddError($"{prefix} element '{elementName}' has an undefined modifier '{parameter}'");
                }
            }
        }
    }

    private void AddError(String message)
    {
        Tracer.Error(message);
        // Errors never stop a pass, so one call to Verify reports every problem it finds.
        this._errorCount += 1;
    }

    private void CheckName(String name, String elementName)
    {
        // The caller goes on after this, so an empty name can still enter the uniqueness checks
        // and the lists.
        if (String.IsNullOrEmpty(name))
        {
            this.AddError($"{elementName} name is missing");
        }
    }

    private List<String> GetPluginActionNames(Boolean isAdjustment)
    {
        return isAdjustment ? this._allPluginActionNames : this._commandNames;
    }

    private static Boolean IsInternalMode(ref PluginActionsVerifier.XmlInfo info)
    {
        // ReadOuterXml moves the caller's reader past this mode element; the search then runs on a
        // separate reader over just that element's text.
        using (var parameterReader = XmlReader.Create(new System.IO.StringReader(info.ElementsReader.ReadOuterXml())))
        {
            return parameterReader.ReadToFollowing(PluginXml.ModeInformationElementName);
        }
    }
} // PluginActionsVerifier
