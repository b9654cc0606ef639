namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// An action-editor command: the user enters a message and picks a status in its editor, and
    /// running it sets the plugin's status to them. The message is required.
    /// </summary>
    public class StatusMessageCommand : ActionEditorCommand
    {
        private const String MessageControl = "message";

        private const String StatusControl = "status";

        public StatusMessageCommand()
            : base("Status message", "Sets the plugin status to the entered message", "Example")
        {
            this.ActionEditor.AddControlEx(new ActionEditorTextbox(MessageControl, "Message", "What the status says").SetPlaceholder("Enter a message"));
            this.ActionEditor.AddControlEx(new ActionEditorListbox(StatusControl, "Status"));

            this.ActionEditor.ControlsStateRequested += (sender, e) => this.Validate(e.ActionEditorState);
            this.ActionEditor.ControlValueChanged += (sender, e) => this.Validate(e.ActionEditorState);
            this.ActionEditor.ListboxItemsRequested += this.OnListboxItemsRequested;
        }

        private void OnListboxItemsRequested(Object sender, ActionEditorListboxItemsRequestedEventArgs e)
        {
            if (!e.ControlName.EqualsNoCase(StatusControl))
            {
                return;
            }

            foreach (var status in Enum.GetNames<PluginStatus>())
            {
                e.AddItem(status, status, $"The plugin status becomes {status}");
            }

            var selected = e.ActionEditorState.GetControlValue(StatusControl);
            e.SetSelectedItemName(String.IsNullOrEmpty(selected) ? nameof(PluginStatus.Normal) : selected);
        }

        private void Validate(ActionEditorState state)
            => state.SetValidity(MessageControl, !String.IsNullOrWhiteSpace(state.GetControlValue(MessageControl)), "A message is required");

        protected override String GetCommandDisplayName(ActionEditorActionParameters actionParameters)
            => actionParameters?.Parameters.TryGetValue(MessageControl, out var message) == true ? message : this.DisplayName;

        protected override BitmapImage GetCommandImage(ActionEditorActionParameters actionParameters, Int32 imageWidth, Int32 imageHeight)
        {
            using (var bitmapBuilder = new BitmapBuilder(imageWidth, imageHeight))
            {
                bitmapBuilder.Clear(BitmapColor.Black);
                bitmapBuilder.DrawText(this.GetCommandDisplayName(actionParameters), BitmapColor.White);
                return bitmapBuilder.ToImage();
            }
        }

        protected override Boolean RunCommand(ActionEditorActionParameters actionParameters)
        {
            if (!actionParameters.Parameters.TryGetValue(MessageControl, out var message) || String.IsNullOrWhiteSpace(message))
            {
                return false;
            }

            var status = actionParameters.Parameters.TryGetValue(StatusControl, out var statusName) && Enum.TryParse<PluginStatus>(statusName, true, out var parsed) ? parsed : PluginStatus.Normal;
            this.Plugin.OnPluginStatusChanged(status, message);
            return true;
        }
    }
}
