namespace Zalbevan
{
    using System;

    /// <summary>
    /// An action-editor action that runs as an adjustment (a dial) with the values the user entered
    /// in its editor, optionally with a reset command registered under its reset name. Derive from
    /// it, add the editor controls in the constructor (with ActionEditor.AddControlEx), and override
    /// <see cref="ApplyAdjustment"/> (and <see cref="RunCommand"/> for the reset).
    /// </summary>
    public abstract class ActionEditorAdjustment : ActionEditorAction
    {
        /// <summary>
        /// An adjustment named after its type; set DisplayName, Description and GroupName in the
        /// constructor.
        /// </summary>
        protected ActionEditorAdjustment(Boolean hasReset, DeviceType supportedDevices = DeviceType.All)
            : base(false, null, null, null, null, hasReset, supportedDevices)
        {
        }

        /// <summary>
        /// An adjustment named after its type.
        /// </summary>
        protected ActionEditorAdjustment(String displayName, String description, String groupName, Boolean hasReset, DeviceType supportedDevices = DeviceType.All)
            : base(false, null, displayName, description, groupName, hasReset, supportedDevices)
        {
        }

        /// <summary>
        /// The display name of the reset command; null gives the one derived from DisplayName
        /// (GetResetDisplayName).
        /// </summary>
        public String ResetCommandDisplayName { get; protected set; }

        /// <summary>
        /// Asks the host to fetch the value of this adjustment again.
        /// </summary>
        protected void AdjustmentValueChanged() => this.ActionEditorInterface?.AdjustmentValueChanged(this.Name);

        /// <summary>
        /// Tells the host the new value of this adjustment.
        /// </summary>
        protected void AdjustmentValueChanged(PluginAdjustmentValue adjustmentValue) => this.ActionEditorInterface?.AdjustmentValueChanged(this.Name, adjustmentValue);

        // Handlers called by name from ActionEditorAdjustmentCollection.

        /// <summary>
        /// Called by name with the merged turn of the dial (negative turns left); true when applied.
        /// </summary>
        protected virtual Boolean ApplyAdjustment(ActionEditorActionParameters actionParameters, Int32 diff) => false;

        /// <summary>
        /// Called by name when the reset command runs; true when the adjustment was reset.
        /// </summary>
        protected virtual Boolean RunCommand(ActionEditorActionParameters actionParameters) => false;

        /// <summary>
        /// The name of the reset button.
        /// </summary>
        protected override String GetCommandDisplayName(ActionEditorActionParameters actionParameters) => this.ResetCommandDisplayName ?? this.GetResetDisplayName();

        /// <summary>
        /// The name shown for the dial with these parameters.
        /// </summary>
        protected virtual String GetAdjustmentDisplayName(ActionEditorActionParameters actionParameters) => this.DisplayName;

        /// <summary>
        /// The dial image for these parameters at the given pixel size; null when the adjustment
        /// draws none.
        /// </summary>
        protected virtual BitmapImage GetAdjustmentImage(ActionEditorActionParameters actionParameters, Int32 imageWidth, Int32 imageHeight) => null;

        /// <summary>
        /// Handles a raw encoder turn or click; true when handled.
        /// </summary>
        protected virtual Boolean ProcessEncoderEvent(ActionEditorActionParameters actionParameters, DeviceEncoderEvent encoderEvent) => false;
    }
}
