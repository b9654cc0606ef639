// Part of the stand-in for the host software (see Program.cs): its configuration screen of action-editor actions.
namespace Zalbevan.Host
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// The commands that stand in for the host's configuration screen of action-editor actions:
    /// open an action's editor, set its controls, ask a list box's items and finish; the values
    /// saved on finishing are the parameters the action then runs with from the device.
    /// </summary>
    public static class EditorCommands
    {
        private static readonly Dictionary<String, ActionEditorActionParameters> savedParameters = new Dictionary<String, ActionEditorActionParameters>(StringComparer.OrdinalIgnoreCase);

        private static Plugin editorPlugin;

        private static ActionEditorAction editorAction;

        private static String editorTitle;

        private static Dictionary<String, ActionEditorControlState> controlStates;

        private static Dictionary<String, String> invalidControls;

        public static void Register(HostCommands commands, PluginHost host)
        {
            commands.Add("editor", "editor <plugin> <action>              (opens the editor of an action-editor action)", a => Open(host, a));
            commands.Add("eset", "eset <control> [value]                (sets a control of the open editor)", a => Set(HostCommands.Arg(a, 0), HostCommands.OptionalArg(a, 1) ?? ""));
            commands.Add("eitems", "eitems <listbox>                      (asks the items of a list box of the open editor)", a => Items(HostCommands.Arg(a, 0)));
            commands.Add("efinish", "efinish [cancel]                      (saves the values as the action's parameters, or cancels)", a => Finish("cancel".EqualsNoCase(HostCommands.OptionalArg(a, 0))));
            commands.Add("epress", "epress <plugin> <action>              (presses a button holding the action with its saved values)", a => Press(host, a));
            commands.Add("eturn", "eturn <plugin> <action> <ticks>       (turns an encoder holding the adjustment with its saved values)", a => Turn(host, a));
        }

        private static ActionEditorAction Action => editorAction ?? throw new InvalidOperationException("No editor is open");

        private static ActionEditorControlState[] States => controlStates.Values.ToArray();

        private static String Key(Plugin plugin, String actionName)
        {
            PluginAction.TryRemoveResetPrefix(ref actionName);
            return $"{plugin.Name}/{actionName}";
        }

        private static void Open(PluginHost host, String[] args)
        {
            var loadedPlugin = host.GetPlugin(HostCommands.Arg(args, 0));
            var actionName = loadedPlugin.ResolveActionName(HostCommands.Arg(args, 1));
            if (!loadedPlugin.Plugin.TryGetActionEditorAction(actionName, out var action))
            {
                throw new ArgumentException($"'{actionName}' is not an action-editor action");
            }

            if (editorAction != null)
            {
                Finish(true);
            }

            // The editor opens with the values saved last, else with the controls' defaults.
            savedParameters.TryGetValue(Key(loadedPlugin.Plugin, action.Name), out var saved);
            (editorPlugin, editorAction, editorTitle, invalidControls) = (loadedPlugin.Plugin, action, action.DisplayName, new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase));
            controlStates = action.GetControls().ToDictionary(c => c.Name, c => new ActionEditorControlState
            {
                Name = c.Name,
                Value = saved?.Parameters.TryGetValue(c.Name, out var value) == true ? value : DefaultValue(c),
                IsEnabled = true,
                IsVisible = true,
            }, StringComparer.OrdinalIgnoreCase);

            editorPlugin.ActionEditorListboxItemsChanged += OnListboxItemsChanged;
            editorPlugin.ActionEditorControlsInvalidated += OnControlsInvalidated;
            Apply(action.ActionEditorStarted(States));
            Apply(action.ControlsStateRequested(States));

            // The screen shows each list box with its items, and with the item the plugin selects.
            foreach (var listbox in action.GetControls().OfType<ActionEditorListbox>())
            {
                Items(listbox.Name);
            }

            Print();
        }

        private static String DefaultValue(ActionEditorControlBase control) => control switch
        {
            ActionEditorCheckbox checkbox => checkbox.DefaultValue ? "true" : "false",
            ActionEditorNumberSelector numberSelector => numberSelector.DefaultValue.ToString(CultureInfo.InvariantCulture),
            _ => "",
        };

        private static void Set(String controlName, String value)
        {
            var state = controlStates?.GetValueOrDefault(controlName) ?? throw new ArgumentException($"No control '{controlName}' in the open editor");
            state.Value = value;
            Apply(Action.ControlValueChanged(States, state.Name));
            Print();
        }

        private static void Items(String controlName)
        {
            var items = Action.ListboxItemsRequested(States, controlName);
            if (items == null)
            {
                Console.WriteLine($"The plugin gave no items for '{controlName}'");
                return;
            }

            foreach (var item in items.Items)
            {
                Console.WriteLine($"  {(item.Name.EqualsNoCase(items.SelectedItemName) ? "*" : " ")} {item.Name} \"{item.DisplayName}\" {item.Description}");
            }

            // The list box shows the selection the plugin gave.
            if (items.SelectedItemName != null && controlStates.TryGetValue(controlName, out var state))
            {
                state.Value = items.SelectedItemName;
            }
        }

        private static void Finish(Boolean isCanceled)
        {
            var action = Action;
            if (!isCanceled && invalidControls.Count > 0)
            {
                Console.WriteLine("Not saved: " + String.Join("; ", invalidControls.Select(c => $"'{c.Key}' is not valid ({c.Value})")));
                return;
            }

            action.ActionEditorFinished(isCanceled);
            editorPlugin.ActionEditorListboxItemsChanged -= OnListboxItemsChanged;
            editorPlugin.ActionEditorControlsInvalidated -= OnControlsInvalidated;
            if (!isCanceled)
            {
                var parameters = new ActionEditorActionParameters(controlStates.ToDictionary(s => s.Key, s => s.Value.Value));
                savedParameters[Key(editorPlugin, action.Name)] = parameters;
                Console.WriteLine($"Saved {action.Name}: {Describe(parameters)}");
            }

            Console.WriteLine($"Editor {editorTitle} {(isCanceled ? "canceled" : "closed")}");
            (editorPlugin, editorAction, controlStates, invalidControls) = (null, null, null, null);
        }

        /// <summary>
        /// Takes in the changes the plugin asked for: values, enabled, visible and validity change
        /// the controls, the title the editor's; the others are shown.
        /// </summary>
        private static void Apply(ActionEditorMessage[] messages)
        {
            foreach (var message in messages)
            {
                var state = message.ControlName == null ? null : controlStates.GetValueOrDefault(message.ControlName);
                var isTrue = message.MessageValue == "true";
                switch (message.MessageName)
                {
                    case "title": editorTitle = message.MessageValue; break;
                    case "value" when state != null: state.Value = message.MessageValue; break;
                    case "enabled" when state != null: state.IsEnabled = isTrue; break;
                    case "visible" when state != null: state.IsVisible = isTrue; break;
                    case "validity" when state != null:
                        if (isTrue)
                        {
                            invalidControls.Remove(state.Name);
                        }
                        else
                        {
                            invalidControls[state.Name] = message.Hint;
                        }

                        break;
                    default: Console.WriteLine($"  ({message.ControlName} {message.MessageName} = {message.MessageValue})"); break;
                }
            }
        }

        private static void Print()
        {
            Console.WriteLine($"Editor {editorTitle} ({editorAction.Name}):");
            foreach (var control in Action.GetControls())
            {
                var state = controlStates[control.Name];
                control.TryGetPropertyValue("LabelText", out String labelText);
                Console.WriteLine($"  {control.Type} {control.Name} \"{labelText}\" = '{state.Value}'{(state.IsEnabled ? "" : " disabled")}{(state.IsVisible ? "" : " hidden")}"
                    + (invalidControls.TryGetValue(control.Name, out var hint) ? $" NOT VALID: {hint}" : ""));
            }
        }

        private static void OnListboxItemsChanged(Object sender, PluginActionEditorListboxItemsChangedEventArgs e)
        {
            Console.WriteLine($"[event] list box items changed: {e.ActionName} {e.ControlName}");
            Items(e.ControlName);
        }

        private static void OnControlsInvalidated(Object sender, PluginActionEditorControlsInvalidatedEventArgs e)
        {
            Console.WriteLine($"[event] controls invalidated: {e.ActionName}");
            Apply(Action.ControlsStateRequested(States));
            Print();
        }

        private static String Describe(ActionEditorActionParameters parameters) => String.Join(", ", parameters.Parameters.Select(p => $"{p.Key}='{p.Value}'"));

        /// <summary>
        /// The name of an action-editor action with the values saved in its editor, as the device shows it.
        /// </summary>
        public static Boolean TryGetDisplayName(Plugin plugin, String actionName, out String displayName)
        {
            displayName = null;
            return savedParameters.TryGetValue(Key(plugin, actionName), out var saved)
                   && (plugin.ActionEditorCommands.TryGetCommandDisplayName(actionName, saved, out displayName) || plugin.ActionEditorAdjustments.TryGetAdjustmentDisplayName(actionName, saved, out displayName));
        }

        /// <summary>
        /// The image of an action-editor action drawn with the values saved in its editor.
        /// </summary>
        public static Boolean TryGetImage(Plugin plugin, String actionName, PluginImageSize imageSize, out BitmapImage image)
        {
            image = null;
            return savedParameters.TryGetValue(Key(plugin, actionName), out var saved)
                   && (plugin.ActionEditorCommands.TryGetCommandImage(actionName, saved, imageSize, out image) || plugin.ActionEditorAdjustments.TryGetAdjustmentImage(actionName, saved, imageSize, out image));
        }

        private static (Plugin Plugin, String ActionName, ActionEditorActionParameters Parameters) Resolve(PluginHost host, String[] args)
        {
            var loadedPlugin = host.GetPlugin(HostCommands.Arg(args, 0));
            var actionName = loadedPlugin.ResolveActionName(HostCommands.Arg(args, 1));
            return savedParameters.TryGetValue(Key(loadedPlugin.Plugin, actionName), out var parameters)
                ? (loadedPlugin.Plugin, actionName, parameters)
                : throw new ArgumentException($"No saved values for '{actionName}': open its editor, set it and finish first");
        }

        private static void Press(PluginHost host, String[] args)
        {
            var (plugin, actionName, parameters) = Resolve(host, args);
            if (plugin.TryProcessButtonEvent(actionName, parameters, new DeviceButtonEvent2(DeviceButtonEventType.Press)))
            {
                Console.WriteLine($"Press handled by {actionName}");
                return;
            }

            plugin.EnqueueCommand(new ActionString(plugin.Name, actionName, null), parameters);
            Console.WriteLine($"Command {actionName} queued with {Describe(parameters)}");
        }

        private static void Turn(PluginHost host, String[] args)
        {
            var (plugin, actionName, parameters) = Resolve(host, args);
            var ticks = Int32.Parse(HostCommands.Arg(args, 2));
            if (plugin.TryProcessEncoderEvent(actionName, parameters, new DeviceEncoderEvent(ticks)))
            {
                Console.WriteLine($"Encoder event handled by {actionName}");
                return;
            }

            plugin.EnqueueAdjustment(new ActionString(plugin.Name, actionName, null), parameters, ticks);
            Console.WriteLine($"Adjustment {actionName} {ticks:+#;-#;0} queued with {Describe(parameters)}");
        }
    }
}
