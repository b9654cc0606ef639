/*
 * Checks a plugin's XML definition string in four passes, for modes, aliases, action groups and
 * layouts, and then checks that every layout a mode requires was defined. Each pass parses the
 * whole string again with its own XmlReader. The passes share state through the name lists.
 * Aliases must be recorded before layout control lists are checked, and layout entries are checked
 * against the command and adjustment names gathered from action groups, so the call order in
 * Verify matters. Every problem goes through AddError, which logs it and counts it. Verify ends
 * with either one success trace or one error summary that carries the count.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    internal class PluginXmlVerifier
    {
        /// <summary>
        /// Each list records names in the order found, and each is used for duplicate checks within
        /// its own kind.
        /// </summary>
        private readonly List<string> _modeNames = new List<string>();
        /// <summary>
        /// Layouts named by modes that have no nested layout element; checked against _layoutNames
        /// only after all passes.
        /// </summary>
        private readonly List<string> _requiredLayoutNames = new List<string>();
        private readonly List<string> _aliasNames = new List<string>();
        private readonly List<string> _actionGroupNames = new List<string>();
        /// <summary>
        /// Seeded with GenericActions names, then extended by group entries and by derived command
        /// names.
        /// </summary>
        private readonly List<string> _commandNames = new List<string>();
        private readonly List<string> _adjustmentNames = new List<string>();
        private readonly List<string> _layoutNames = new List<string>();

        /// <summary>
        /// Counts every AddError call during one Verify; zero means success.
        /// </summary>
        private int _errorCount;

        public void Verify(string xml)
        {
            this._errorCount = 0;

            this.VerifyModes(xml);
            this.VerifyAliases(xml);
            this.VerifyActions(xml);
            this.VerifyLayouts(xml);

            // Runs last because _layoutNames is complete only after VerifyLayouts.
            foreach (var layoutName in this._requiredLayoutNames)
            {
                if (!this._layoutNames.Contains(layoutName))
                {
                    this.AddError(global::o.ux(21345) + layoutName + global::o.ux(21370));
                }
            }

            if (this._errorCount == 0)
            {
                Tracer.Trace(global::o.ux(21319));
                return;
            }

            Tracer.Error(this._errorCount + global::o.ux(21420));
        }

        private void VerifyModes(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                if (!reader.ReadToFollowing(global::o.ux(23592)))
                {
                    this.AddError(global::o.ux(23655));
                    return;
                }

                // Each element found is fully consumed by HasInlineLayout, so the next search
                // resumes after it.
                while (reader.IsStartElement(global::o.ux(23763)) || reader.ReadToFollowing(global::o.ux(23763)))
                {
                    var modeName = reader.GetAttribute(global::o.ux(23720));
                    // Without its own layout attribute, a mode uses its mode name as its layout
                    // name.
                    var layoutName = reader.GetAttribute(global::o.ux(23719)) ?? modeName;

                    this.CheckName(modeName, global::o.ux(23736));

                    // Must run after both GetAttribute calls: ReadOuterXml moves the reader past
                    // the element, so its attributes can no longer be read.
                    if (!HasInlineLayout())
                    {
                        // Only a mode without a nested layout element requires a separately
                        // defined layout.
                        this._requiredLayoutNames.Add(layoutName);
                    }

                    if (this._modeNames.Contains(modeName))
                    {
                        // A repeated mode name is logged and not added again.
                        this.AddError(global::o.ux(23735) + modeName + global::o.ux(23685));
                    }
                    else
                    {
                        this._modeNames.Add(modeName);
                    }
                }

                bool HasInlineLayout()
                {
                    // Parses the mode's own outer XML on its own, so the search for the nested
                    // element cannot run into later modes.
                    using (var modeReader = XmlReader.Create(new StringReader(reader.ReadOuterXml())))
                    {
                        return modeReader.ReadToFollowing(global::o.ux(19807));
                    }
                }
            }
        }

        private void VerifyAliases(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                while (reader.ReadToFollowing(global::o.ux(23150)))
                {
                    var aliasName = reader.GetAttribute(global::o.ux(23838));
                    var controls = reader.GetAttribute(global::o.ux(23063));

                    this.CheckName(aliasName, global::o.ux(24058));

                    // Built once and shared by the duplicate error and every control error for
                    // this alias.
                    var errorPrefix = global::o.ux(23829) + aliasName + global::o.ux(23917);

                    if (this._aliasNames.Contains(aliasName))
                    {
                        this.AddError(errorPrefix + global::o.ux(24026));
                    }
                    else
                    {
                        this._aliasNames.Add(aliasName);
                    }

                    // The alias is added before its controls are checked. Its controls may
                    // therefore name itself or any alias defined earlier, but not a later one.
                    this.VerifyControls(errorPrefix, aliasName, controls);
                }
            }
        }

        private void VerifyActions(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // If this element is missing, one error is logged, the command and adjustment
                // lists are left unseeded, and layout entries checked later find no names.
                if (!reader.ReadToFollowing(global::o.ux(23178)))
                {
                    this.AddError(global::o.ux(23191));
                    return;
                }

                // Command and adjustment lists start with the generic action names, so a plugin
                // action with the same name is reported as a duplicate.
                this._commandNames.AddRange(GenericActions.GetActionNames(true));
                this._adjustmentNames.AddRange(GenericActions.GetActionNames(false));

                while (reader.IsStartElement(global::o.ux(17427)) || reader.ReadToFollowing(global::o.ux(17427)))
                {
                    var groupName = reader.GetAttribute(global::o.ux(23260));

                    this.CheckName(groupName, global::o.ux(23504));

                    if (this._actionGroupNames.Contains(groupName))
                    {
                        this.AddError(String.Concat(global::o.ux(23307), groupName, global::o.ux(23496)));
                    }
                    else
                    {
                        this._actionGroupNames.Add(groupName);
                    }

                    // Reading the outer XML consumes the group after its name has been read, and
                    // the next search continues past it.
                    var groupXml = reader.ReadOuterXml();

                    // The group is parsed once per element name. Only the first kind is treated as
                    // commands; the other two both go into the adjustment list.
                    this.VerifyGroupActions(groupName, groupXml, global::o.ux(17448), true);
                    this.VerifyGroupActions(groupName, groupXml, global::o.ux(17409), false);
                    this.VerifyGroupActions(groupName, groupXml, global::o.ux(17434), false);
                }
            }
        }

        private void VerifyGroupActions(string groupName, string groupXml, string elementName, bool isCommand)
        {
            // Returns the field list itself, so names added here are visible to later groups and
            // to the layout checks.
            var actionNames = this.GetPluginActionNames(isCommand);

            using (var reader = XmlReader.Create(new StringReader(groupXml)))
            {
                while (reader.ReadToFollowing(elementName))
                {
                    var actionName = reader.GetAttribute(global::o.ux(17513));
                    // A missing attribute reads as false.
                    var flag = XmlExtensions.GetAttribute(reader, global::o.ux(17508), false);

                    if (isCommand && flag)
                    {
                        // This flag is not allowed on command entries.
                        this.AddError(global::o.ux(17535) + groupName + global::o.ux(17527) + elementName + global::o.ux(17520) + actionName + global::o.ux(17485));
                    }

                    if (!isCommand && flag)
                    {
                        // A flagged adjustment also registers a command whose name is the
                        // adjustment name with o.ux(17576) put in front of it. If that command
                        // name already exists, an error is logged instead.
                        var derivedCommandName = String.Concat(global::o.ux(17576), actionName);

                        if (this._commandNames.Contains(derivedCommandName))
                        {
                            this.AddError(global::o.ux(17535) + groupName + global::o.ux(17527) + elementName + global::o.ux(17520) + actionName + global::o.ux(17574));
                        }
                        else
                        {
                            this._commandNames.Add(derivedCommandName);
                        }
                    }

                    // An empty name is logged, but the entry still goes on to the duplicate check
                    // below.
                    this.CheckName(actionName, global::o.ux(17542));

                    if (actionNames.Contains(actionName))
                    {
                        this.AddError(global::o.ux(17535) + groupName + global::o.ux(17527) + elementName + global::o.ux(17520) + actionName + global::o.ux(17567));
                        // A name already present is not added again. Since the lists are shared,
                        // this finds repeats across all groups, and also repeats of generic names.
                        continue;
                    }

                    actionNames.Add(actionName);
                }
            }
        }

        private void VerifyLayouts(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                while (reader.IsStartElement(global::o.ux(17796)) || reader.ReadToFollowing(global::o.ux(17796)))
                {
                    var layoutName = reader.GetAttribute(global::o.ux(17604));

                    // As with modes, an empty name is reported but the layout is still processed.
                    this.CheckName(layoutName, global::o.ux(17831));

                    if (this._layoutNames.Contains(layoutName))
                    {
                        this.AddError(String.Concat(global::o.ux(17625), layoutName, global::o.ux(17726)));
                    }
                    else
                    {
                        this._layoutNames.Add(layoutName);
                    }

                    // The layout is read whole here, so its entries are scanned only by the
                    // VerifyLayoutActions calls below.
                    var layoutXml = reader.ReadOuterXml();

                    this.VerifyLayoutActions(layoutName, layoutXml, global::o.ux(17851), true);
                    this.VerifyLayoutActions(layoutName, layoutXml, global::o.ux(17843), false);
                }
            }
        }

        private void VerifyLayoutActions(string layoutName, string layoutXml, string elementName, bool isCommand)
        {
            // Layout entries must name an action already recorded by VerifyActions, which is why
            // VerifyLayouts runs after it.
            var actionNames = this.GetPluginActionNames(isCommand);
            // Kept separate for each layout and each element kind, so the same action may appear
            // in different layouts without error.
            var usedActionNames = new List<string>();

            using (var reader = XmlReader.Create(new StringReader(layoutXml)))
            {
                while (reader.ReadToFollowing(elementName))
                {
                    var actionName = reader.GetAttribute(global::o.ux(17821));
                    var duplicateMarker = reader.GetAttribute(global::o.ux(18043));
                    var firstControls = reader.GetAttribute(global::o.ux(17994));
                    var secondControls = reader.GetAttribute(global::o.ux(18021));

                    this.CheckName(actionName, global::o.ux(17997));

                    if (!actionNames.Contains(actionName))
                    {
                        this.AddError(global::o.ux(18010) + layoutName + global::o.ux(18093) + elementName + global::o.ux(18094) + actionName + global::o.ux(18091));
                    }

                    // A repeat within one layout is allowed whenever the o.ux(18043) attribute is
                    // present at all, even if its value is empty.
                    if (usedActionNames.Contains(actionName) && duplicateMarker == null)
                    {
                        this.AddError(global::o.ux(18010) + layoutName + global::o.ux(18093) + elementName + global::o.ux(18094) + actionName + global::o.ux(18061));
                    }

                    // Added even when it is a repeat; the check above only needs the name to be
                    // present.
                    usedActionNames.Add(actionName);

                    var errorPrefix = global::o.ux(18010) + layoutName + global::o.ux(18093) + elementName;

                    // An entry needs at least one of the two control attributes. One error is
                    // logged only when both are absent.
                    if (firstControls == null && secondControls == null)
                    {
                        this.AddError(errorPrefix + global::o.ux(18094) + actionName + global::o.ux(18174) + elementName);
                    }

                    this.VerifyControls(errorPrefix, actionName, firstControls);
                    this.VerifyControls(errorPrefix, actionName, secondControls);
                }
            }
        }

        private void VerifyControls(string errorPrefix, string name, string controls)
        {
            // Splits the list into entries on one separator character. Each entry is split again
            // on a second character: the first part is the control and any further parts are
            // modifiers. For example, an entry with three parts is checked as one control and two
            // modifiers.
            var controlEntries = controls.SplitCsv(new[] { (char)global::p.vb(205) });

            for (var i = 0; i < controlEntries.Length; i++)
            {
                var parts = controlEntries[i].SplitCsv(new[] { (char)global::p.vb(193) });
                var controlName = parts[0];

                // A control is accepted if it maps to a non-default device control code or if it
                // names an alias recorded so far.
                if (controlName.GetDeviceControlCode() == default && !this._aliasNames.Contains(controlName))
                {
                    this.AddError(errorPrefix + global::o.ux(18281) + name + global::o.ux(17362) + controlName + global::o.ux(19513));
                }

                for (var j = 1; j < parts.Length; j++)
                {
                    var modifierName = parts[j];

                    // Each modifier must map to a non-default device control modifier; every bad
                    // one is reported separately.
                    if (modifierName.GetDeviceControlModifier() == default)
                    {
                        this.AddError(errorPrefix + global::o.ux(18281) + name + global::o.ux(19515) + modifierName + global::o.ux(19513));
                    }
                }
            }
        }

        /// <summary>
        /// The only path that raises _errorCount, so Verify's summary counts exactly the errors
        /// logged here.
        /// </summary>
        private void AddError(string message)
        {
            Tracer.Error(message);
            this._errorCount++;
        }

        /// <summary>
        /// Reports a null or empty name, but the caller carries on with that name either way.
        /// </summary>
        private void CheckName(string name, string description)
        {
            if (String.IsNullOrEmpty(name))
            {
                this.AddError(description + global::o.ux(19638));
            }
        }

        /// <summary>
        /// Hands back the live field, not a copy, so callers add to the shared lists directly.
        /// </summary>
        private List<string> GetPluginActionNames(bool isCommand) =>
            isCommand ? this._commandNames : this._adjustmentNames;
    }
}
