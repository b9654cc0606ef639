/*
 * Base for wheel tools that hold a fixed number of configurable action slots plus one "adjustment"
 * action, both kept as string parameters. UpdateActions parses those parameters into
 * WheelToolGenericAction objects on init, on start and on every parameter change. Turning the
 * encoder with Fn held moves the adjustment to the next or previous non-command slot, wrapping
 * around. A plain turn executes the adjustment with the click count. Subclasses supply the layout
 * through GetButtonIndex and CreateImage, drawing from Actions, Adjustment, ArcWidth and
 * GetArcColor.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using static ActionString;

    public abstract class WheelToolGeneric : WheelTool
    {
        /// <summary>
        /// The action that plain encoder turns drive, and that a reset or double-click without a
        /// slot index falls back to.
        /// </summary>
        private WheelToolGenericAction adjustment;

        /// <summary>
        /// Slot actions in layout order; GetActions pads them to at least NumberOfActions entries.
        /// </summary>
        private WheelToolGenericAction[] actions;

        protected WheelToolGenericAction Adjustment
        {
            get => this.adjustment;
            set => this.adjustment = value;
        }

        protected WheelToolGenericAction[] Actions
        {
            get => this.actions;
            set => this.actions = value;
        }

        public int NumberOfActions { get; private set; }

        public override Boolean IsConfigurable => true;

        protected Int32 ArcWidth => this.arcWidth;

        public const String TemplateNamePrefix = "WheelToolGeneric";

        public const String ActionsParameterName = "Actions";

        public const String AdjustmentParameterName = "Adjustment";
        /// <summary>
        /// Stroke width that the subclasses pass to DrawArc.
        /// </summary>
        private readonly Int32 arcWidth = 24;

        public WheelToolGeneric(
            String templateDisplayName,
            String templateGroupName,
            Int32 numberOfActions) : base(templateDisplayName, templateGroupName)
        {
            this.NumberOfActions = numberOfActions;

            // Fills the defaults, which also runs UpdateActions, so Actions and Adjustment are set
            // before any event arrives.
            this.SetDefaultParameters(base._parameters);
        }

        public override void SetDefaultParameters(Dictionary<String, String> parameters)
        {
            parameters.Clear();

            var defaultAction = ActionString.NoAction;
            parameters.Add(AdjustmentParameterName, defaultAction);
            // For example, three actions give the NoAction string three times joined by commas,
            // and zero actions give an empty string.
            parameters.Add(ActionsParameterName, this.NumberOfActions == 0 ? "" : String.Join(",", Enumerable.Repeat(defaultAction, this.NumberOfActions)));
            this.UpdateActions();
        }

        public Boolean HasAction(String actionName)
        {
            // Case-insensitive match against the adjustment or any slot; null actions or strings
            // count as no match.
            return this.Adjustment?.ActionString?.EqualsNoCase(actionName) == true
                   || this.Actions.Any(a => a?.ActionString?.EqualsNoCase(actionName) == true);
        }

        protected override void OnInit() => this.UpdateActions();

        protected override void OnStart() => this.UpdateActions();

        protected override void OnParameterModified(String parameterName)
        {
            // Parameters are parsed again before redrawing, so the image shows the new settings.
            this.UpdateActions();
            this.Draw();
        }

        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
            if (deviceEncoderEvent.IsFnPressed())
            {
                // Set active (adjustment) action

                if (this.Adjustment == null)
                {
                    return;
                }

                // This is -1 when the adjustment matches no slot; forward search then scans from 0
                // and backward search wraps to scan every slot.
                var index = this.GetAdjustmentIndex();

                Int32 actionIndex = -1;
                // Zero clicks count as forward. For example, with four slots, index 1 and slots 2
                // and 3 being commands, the forward scan finds nothing and the wrap picks slot 0.
                // The current slot itself is never chosen, so with no other candidate actionIndex
                // stays -1 and nothing changes.
                if (deviceEncoderEvent.Clicks >= 0)
                {
                    //Scroll right to find next action
                    for (var i = index + 1; i < this.Actions.Length; i++)
                    {
                        // IsCommand is also true when no plugin action was resolved, so empty or
                        // unknown slots are skipped.
                        if (!this.Actions[i].IsCommand)
                        {
                            actionIndex = i;
                            break;
                        }
                    }

                    if (actionIndex < 0)
                    {
                        //Start from left
                        for (var i = 0; i < index; i++)
                        {
                            if (!this.Actions[i].IsCommand)
                            {
                                actionIndex = i;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    //Scroll left to find next action
                    for (var i = index - 1; i >= 0; i--)
                    {
                        if (!this.Actions[i].IsCommand)
                        {
                            actionIndex = i;
                            break;
                        }
                    }

                    if (actionIndex < 0)
                    {
                        //Start from right
                        for (var i = this.Actions.Length - 1; i > index; i--)
                        {
                            if (!this.Actions[i].IsCommand)
                            {
                                actionIndex = i;
                                break;
                            }
                        }
                    }
                }

                if (actionIndex >= 0)
                {
                    this.Adjustment = this.Actions[actionIndex];
                    this.Draw();
                    this.Vibrate();
                }
            }
            else
            {
                // Execute normal action

                if ((this.Adjustment == null) || this.Adjustment.IsNone)
                {
                    return;
                }

                // The signed click count is passed through as the value change.
                this.ExecuteAction(this.Adjustment.ActionString, deviceEncoderEvent.Clicks);
            }
        }

        /// <summary>
        /// -1 means no slot, which makes the default double-click reset the adjustment.
        /// </summary>
        protected virtual Int32 GetButtonIndex(Int32 x, Int32 y) => -1;

        /// <summary>
        /// A non-negative index must be within Actions.
        /// </summary>
        protected virtual void OnButtonDoubleClick(Int32 index)
            => this.ExecuteResetAction(index < 0 ? this.Adjustment : this.Actions[index]);

        protected virtual void UpdateActions()
        {
            this.Adjustment = this.GetAction(AdjustmentParameterName);
            this.Actions = this.GetActions(ActionsParameterName, this.NumberOfActions);
        }

        protected WheelToolGenericAction GetAction(String parameterName)
        {
            var actionString = this.GetParameter(parameterName);
            return this.CreateWheelToolGenericAction(actionString);
        }

        protected WheelToolGenericAction[] GetActions(String parameterName, Int32 expectedCount = -1)
        {
            var actionList = new List<WheelToolGenericAction>();
            foreach (var actionString in this.GetParameters(parameterName))
            {
                actionList.Add(this.CreateWheelToolGenericAction(actionString));
            }

            // Pads with actions built from null; extra strings beyond expectedCount are kept, and
            // the default of -1 adds no padding.
            for (var i = actionList.Count; i < expectedCount; i++)
            {
                actionList.Add(this.CreateWheelToolGenericAction(null));
            }

            return actionList.ToArray();
        }

        protected class WheelToolGenericAction
        {
            private readonly ActionString action;
            private readonly PluginAction pluginAction;
            private readonly String actionString;
            private readonly Boolean isNone;

            public String ActionString => this.actionString;

            public String PluginName => this.action.PluginName;

            public String ActionName => this.action.ActionName;

            public String ActionParameter => this.action.ActionParameter;

            public Boolean IsCommand => this.pluginAction?.IsCommand ?? true;

            public Boolean IsNone => isNone;

            public WheelToolGenericAction(String actionString, PluginAction pluginAction)
            {
                this.actionString = actionString;
                this.pluginAction = pluginAction;
                this.action = new ActionString(actionString);
                this.isNone = this.action.IsNoAction();
            }

            public Boolean IsSameAs(WheelToolGenericAction that)
            {
                if (that == null)
                {
                    return false;
                }

                // Compares raw strings case-insensitively, so duplicate slot strings match the
                // same adjustment and GetAdjustmentIndex returns the first of them.
                return this.ActionString.EqualsNoCase(that.ActionString);
            }

            public String GetResetCommandName() => this.action.ToResetString();
        }

        private WheelToolGenericAction CreateWheelToolGenericAction(String actionString)
        {
            var pluginAction = this.GetPluginAction(actionString);
            return new WheelToolGenericAction(actionString, pluginAction);
        }

        protected void ExecuteAction(WheelToolGenericAction action, Int32 valueDiff)
        {
            if (action == null)
            {
                return;
            }

            if (!action.IsNone)
            {
                this.ExecuteAction(action.ActionString, valueDiff);
            }
        }

        /// <summary>
        /// A null argument means the adjustment; only actions that are neither none nor commands
        /// are reset, with a zero value change.
        /// </summary>
        protected void ExecuteResetAction(WheelToolGenericAction action = null)
        {
            if (action == null)
            {
                action = this.Adjustment;
            }

            if ((action != null) && !action.IsNone && !action.IsCommand)
            {
                this.ExecuteAction(action.GetResetCommandName(), 0);
            }
        }

        protected Int32 GetAdjustmentIndex()
        {
            return this.Actions.IndexOf(a => a.IsSameAs(this.Adjustment));
        }

        protected BitmapColor GetArcColor(WheelToolGenericAction action)
        {
            // The same blue for every arc; the current adjustment is drawn with full alpha and the
            // other slots with 0x95.
            return new BitmapColor(0, 0x7D, 0xFF, action.IsSameAs(this.Adjustment) ? 0xFF : 0x95);
        }
    }
}
