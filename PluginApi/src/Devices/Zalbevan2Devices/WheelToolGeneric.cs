/*
 * Turning the wheel without Fn sends the click count to the selected action, called Adjustment.
 * Turning it with Fn moves Adjustment to the next or previous slot that is not a command, wrapping
 * around the ends. Adjustment and the Actions slots are rebuilt from the "Adjustment" and
 * "Actions" parameters by UpdateActions, which runs on init, on start and after every parameter
 * edit. A double tap sends the action's reset command. Subclasses supply the hit test and the
 * image, and use GetArcColor to mark the selected slot.
 */
#pragma warning disable CA1307

namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Wheel tool for devices with a wheel display.
    /// </summary>
    /// <remarks>This class is abstract; subclasses are for specific layouts.</remarks>
    public abstract class WheelToolGeneric : WheelTool
    {
        public const String TemplateNamePrefix = "WheelToolGeneric";

        public const String ActionsParameterName = "Actions";
        public const String AdjustmentParameterName = "Adjustment";

        /// <summary>
        /// Fixed at 1; subclasses pass it through ArcWidth as the stroke width of every arc they
        /// draw.
        /// </summary>
        private readonly Int32 arcWidth = 1;

        public WheelToolGeneric(String templateDisplayName, String templateGroupName, Int32 numberOfActions)
            : base(templateDisplayName, templateGroupName)
        {
            this.NumberOfActions = numberOfActions;

            // NumberOfActions is set first because the default "Actions" value repeats one entry
            // per slot.
            this.SetDefaultParameters(this._parameters);
        }

        protected Int32 ArcWidth => this.arcWidth;
        [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "<Pending>")]
        protected WheelToolGenericAction Adjustment { get; set; }
        [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "<Pending>")]
        protected WheelToolGenericAction[] Actions { get; set; }
        [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "<Pending>")]
        public Int32 NumberOfActions { get; private set; }
        public override Boolean IsConfigurable { get => true; }

        public override void SetDefaultParameters(Dictionary<String, String> parameters)
        {
            parameters.Clear();
            var actionString = ActionString.NoAction;
            parameters.Add(AdjustmentParameterName, actionString);
            // With two slots this gives two NoAction entries, one per line, as GetParameters splits
            // them. With zero slots it gives an empty string, and GetActions then adds no padding.
            var actions = this.NumberOfActions == 0 ? "" : String.Join("\n", Enumerable.Repeat(actionString, this.NumberOfActions));
            parameters.Add(ActionsParameterName, actions);
            // Parses the new defaults at once, so Adjustment and Actions are filled even before
            // OnInit runs.
            this.UpdateActions();
        }

        /// <summary>
        /// Case-insensitive check against the Adjustment first, then against each slot; null
        /// entries never match.
        /// </summary>
        public Boolean HasAction(String actionName)
        {
            if (StringExtensions.EqualsNoCase(this.Adjustment?.ActionString, actionName))
            {
                return true;
            }

            foreach (var action in this.Actions)
            {
                if (StringExtensions.EqualsNoCase(action?.ActionString, actionName))
                {
                    return true;
                }
            }

            return false;
        }

        protected override void OnInit()
        {
            this.UpdateActions();
        }

        protected override void OnStart()
        {
            this.UpdateActions();
        }

        protected override void OnParameterModified(String parameterName)
        {
            this.UpdateActions();
            this.Draw();
        }

        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
            var actionIndex = -1;

            if (deviceEncoderEvent.IsFnPressed())
            {
                if (this.Adjustment == null)
                {
                    return;
                }

                // If no slot matches Adjustment, the index is -1. A backward turn then finds
                // nothing in the first loop, and the wrap loop scans down to slot 0, so it picks
                // the last adjustable slot. A forward turn scans upward from slot 0 and picks the
                // first one.
                var adjustmentIndex = this.GetAdjustmentIndex();

                // Negative clicks step backward; zero or positive clicks step forward.
                if (deviceEncoderEvent.Clicks < 0)
                {
                    for (var scanIndex = adjustmentIndex - 1;
                        scanIndex >= 0; scanIndex--)
                    {
                        if (!this.Actions[scanIndex].IsCommand)
                        {
                            actionIndex = scanIndex;
                            break;
                        }
                    }

                    // Wraps from the end back down to just after the current slot, so the current
                    // slot is never chosen again. Example: four slots, Adjustment at 1, slot 0 a
                    // command, backward turn: the first loop sees only slot 0, and the wrap loop
                    // picks slot 3.
                    if (actionIndex < 0)
                    {
                        for (var scanIndex = this.Actions.Length - 1; scanIndex > adjustmentIndex; scanIndex--)
                        {
                            if (!this.Actions[scanIndex].IsCommand)
                            {
                                actionIndex = scanIndex;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    for (var scanIndex = adjustmentIndex + 1;
                         scanIndex < this.Actions.Length; scanIndex++)
                    {
                        if (!this.Actions[scanIndex].IsCommand)
                        {
                            actionIndex = scanIndex;
                            break;
                        }
                    }

                    if (actionIndex < 0)
                    {
                        for (var scanIndex = 0; scanIndex < adjustmentIndex; scanIndex++)
                        {
                            if (!this.Actions[scanIndex].IsCommand)
                            {
                                actionIndex = scanIndex;
                                break;
                            }
                        }
                    }
                }

                // When every other slot is a command or no slot matches, the selection stays as it
                // is, with no redraw or vibration.
                if (actionIndex < 0)
                {
                    return;
                }

                this.Adjustment = this.Actions[actionIndex];
                this.Draw();
                // Vibration happens only after the selection has actually changed.
                this.Vibrate(-1);
            }
            else if (this.Adjustment != null && !this.Adjustment.IsNone)
            {
                // An empty Adjustment ignores the turn; otherwise the raw click count is the value
                // change.
                this.ExecuteAction(this.Adjustment.ActionString, deviceEncoderEvent.Clicks);
            }
        }

        /// <summary>
        /// A tap or a double tap is hit-tested at its position, and the slot index goes to
        /// OnButtonClick or OnButtonDoubleClick; other gestures are ignored.
        /// </summary>
        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            switch (deviceTouchEvent.EventType)
            {
                case DeviceTouchEventType.Tap:
                    this.OnButtonClick(this.GetButtonIndex(deviceTouchEvent.X, deviceTouchEvent.Y));
                    break;
                case DeviceTouchEventType.DoubleTap:
                    this.OnButtonDoubleClick(this.GetButtonIndex(deviceTouchEvent.X, deviceTouchEvent.Y));
                    break;
            }
        }

        protected virtual Int32 GetButtonIndex(Int32 x, Int32 y)
        {
            // -1 tells OnButtonDoubleClick to reset the Adjustment instead of a slot.
            return -1;
        }

        /// <summary>
        /// A command slot runs at once, with a value change of 0. A slot holding an adjustment
        /// becomes the Adjustment the wheel drives, with a redraw and a vibration. A negative index
        /// or an empty slot does nothing.
        /// </summary>
        protected virtual void OnButtonClick(Int32 index)
        {
            var action = index < 0 ? null : this.Actions[index];
            if (action == null || action.IsNone)
            {
                return;
            }

            if (action.IsCommand)
            {
                this.ExecuteAction(action, 0);
                return;
            }

            if (!action.IsSameAs(this.Adjustment))
            {
                this.Adjustment = action;
                this.Draw();
                this.Vibrate(-1);
            }
        }

        protected virtual void OnButtonDoubleClick(Int32 index)
        {
            // A non-negative index addresses Actions directly, so overrides must return a value
            // below NumberOfActions.
            this.ExecuteResetAction(index < 0 ? this.Adjustment : this.Actions[index]);
        }

        protected virtual void UpdateActions()
        {
            this.Adjustment = this.GetAction(AdjustmentParameterName);
            // Padded to NumberOfActions, so layouts can index every slot they draw.
            this.Actions = this.GetActions(ActionsParameterName, this.NumberOfActions);
        }

        protected WheelToolGenericAction GetAction(String parameterName)
        {
            var actionString = this.GetParameter(parameterName, ActionString.NoAction);
            return this.CreateWheelToolGenericAction(actionString);
        }

        /// <summary>
        /// One action is built per parsed string, then padding is added up to expectedCount. A
        /// longer list is kept whole, and the default of -1 adds no padding.
        /// </summary>
        protected WheelToolGenericAction[] GetActions(String parameterName, Int32 expectedCount = -1)
        {
            var wheelToolGenericActions = new List<WheelToolGenericAction>();

            var actionStrings = this.GetParameters(parameterName);
            for (var actionIndex = 0; actionIndex < actionStrings.Length; actionIndex++)
            {
                var actionString = actionStrings[actionIndex];
                wheelToolGenericActions.Add(this.CreateWheelToolGenericAction(actionString));
            }

            for (var actionIndex = wheelToolGenericActions.Count; actionIndex < expectedCount; actionIndex++)
            {
                // Padding entries are built from a null action string.
                wheelToolGenericActions.Add(this.CreateWheelToolGenericAction(null));
            }

            return wheelToolGenericActions.ToArray();
        }

        /// <summary>
        /// Pairs the raw action string with its parsed form and its resolved plugin action.
        /// IsCommand is false when no plugin action was found.
        /// </summary>
        protected class WheelToolGenericAction
        {
            private readonly ActionString actionString;
            private readonly PluginAction pluginAction;
            private readonly String actionToString;
            private readonly Boolean isNone;

            public String ActionString => this.actionToString;
            public String PluginName => this.actionString.PluginName;
            public String ActionName => this.actionString.ActionName;
            public String ActionParameter => this.actionString.ActionParameter;
            public Boolean IsCommand => this.pluginAction?.IsCommand ?? false;
            public Boolean IsNone => this.isNone;

            public WheelToolGenericAction(String actionString, PluginAction pluginAction)
            {
                this.actionToString = actionString;
                this.pluginAction = pluginAction;
                this.actionString = new(actionString);
                // Computed once here, because the action string never changes after construction.
                this.isNone = this.actionString.IsNoAction();
            }

            /// <summary>
            /// Compares raw strings case-insensitively, so two slots with the same string cannot be
            /// told apart and both count as selected.
            /// </summary>
            public Boolean IsSameAs(WheelToolGenericAction that)
                => that != null && StringExtensions.EqualsNoCase(this.ActionString, that.ActionString);

            public String GetResetCommandName() => this.actionString.ToResetString();
        }

        private WheelToolGenericAction CreateWheelToolGenericAction(String actionString)
        {
            var pluginAction = this.GetPluginAction(actionString);
            return new WheelToolGenericAction(actionString, pluginAction);
        }

        protected void ExecuteAction(WheelToolGenericAction action, Int32 valueDiff)
        {
            if (action != null && !action.IsNone)
            {
                this.ExecuteAction(action.ActionString, valueDiff);
            }
        }

        protected void ExecuteResetAction(WheelToolGenericAction action = null)
        {
            action ??= this.Adjustment;

            // Only adjustable actions get a reset. The reset command is derived from the action
            // string and sent with a value change of 0.
            if (action != null && !action.IsNone && !action.IsCommand)
            {
                this.ExecuteAction(action.GetResetCommandName(), 0);
            }
        }

        protected Int32 GetAdjustmentIndex()
        {
            // Returns the first slot whose string matches Adjustment.
            return this.Actions.IndexOf(a => a.IsSameAs(this.Adjustment));
        }

        protected BitmapColor GetArcColor(WheelToolGenericAction action)
        {
            // Every slot gets the same colour, but the selected slot is fully opaque (0xFF) and
            // the others are half transparent (0x7F).
            return new BitmapColor(0x00, 0x44, 0x44, action.IsSameAs(this.Adjustment) ? 0xFF : 0x7F);
        }
    }
}
