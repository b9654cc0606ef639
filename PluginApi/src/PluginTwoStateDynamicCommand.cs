/*
 * Specializes the multistate command to exactly two states, off at index 0 and on at index 1,
 * driven by one IsTurnedOn flag shared by all of the command's action parameters. Init registers
 * both states and three slots of per-action data. AddTurnOffCommand, AddTurnOnCommand and
 * AddToggleCommand each fill a slot and register an action parameter named by the enum number,
 * "0", "1" or "2". RunCommand parses that name back into a TwoStateCommand and changes the flag.
 * Update then copies the flag into every parameter's state, calls OnStateChanged and refreshes
 * images, and display names and images are read from the slot for the parameter's action.
 */
namespace Zalbevan
{
    using System;

    /// <summary>
    /// Defines a dynamic command with fixed two states (On/Off).
    /// </summary>
    public abstract class PluginTwoStateDynamicCommand : PluginMultistateDynamicCommand
    {
        /// <summary>
        /// Registered first in Init, so this state is index 0, which Update uses for off and
        /// TwoStateCommandInfo.GetImage maps to Image1Bytes.
        /// </summary>
        private const String StateNameOff = "off";
        private const String StateNameOn = "on";

        /// <summary>
        /// One flag for the whole command rather than one per parameter; Update writes it into each
        /// parameter's state index.
        /// </summary>
        protected Boolean IsTurnedOn { get; private set; }

        /// <summary>
        /// Indexed by the TwoStateCommand value (0 TurnOff, 1 TurnOn, 2 Toggle); Init fills all
        /// three slots, so every value GetTwoStateCommand can return has an entry.
        /// </summary>
        private readonly TwoStateCommandInfo[] _twoStateCommandsInfo = new TwoStateCommandInfo[3]; // Note: don't change it to a list, it should contain exactly 3 entries

        /// <inheritdoc />
        public PluginTwoStateDynamicCommand(DeviceType supportedDevices = DeviceType.All) : base(supportedDevices) => this.Init();

        /// <inheritdoc />
        public PluginTwoStateDynamicCommand(
            String displayName,
            String description,
            String groupName,
            DeviceType supportedDevices = DeviceType.All)
            : base(displayName, description, groupName, supportedDevices) => this.Init();

        /// <summary>
        /// Adds "off" before "on" so their indexes are 0 and 1, which ToggleCurrentState's
        /// two-state check and Update's 1/0 mapping rely on; running it a second time would throw
        /// in AddState because both names already exist.
        /// </summary>
        private void Init()
        {
            this.AddState(StateNameOff, "Off state", "");
            // Each slot gets a default display name here, so an action type never added through
            // AddCommand still has a name.
            this._twoStateCommandsInfo[(Int32)TwoStateCommand.TurnOff] = new TwoStateCommandInfo("Turn Off");
            this.AddState(StateNameOn, "On state", "");
            this._twoStateCommandsInfo[(Int32)TwoStateCommand.TurnOn] = new TwoStateCommandInfo("Turn On");
            this._twoStateCommandsInfo[(Int32)TwoStateCommand.Toggle] = new TwoStateCommandInfo("Toggle");
        }

        /// <summary>
        /// Sets the display name of the 'off' state. Users don't see the 'off' and 'on' state names, but their associated <see cref="PluginMultistateDynamicCommandState.DisplayName" />.
        /// </summary>
        /// <param name="displayName">The new display name.</param>
        protected void SetOffStateDisplayName(String displayName) => this.SetStateDisplayName(StateNameOff, displayName);

        /// <summary>
        /// Sets the display name of the 'on' state. Users don't see the 'off' and 'on' state names, but their associated <see cref="PluginMultistateDynamicCommandState.DisplayName" />.
        /// </summary>
        /// <param name="displayName">The new display name.</param>
        protected void SetOnStateDisplayName(String displayName) => this.SetStateDisplayName(StateNameOn, displayName);

        private void SetStateDisplayName(String name, String displayName)
        {
            // A name that matches no state is silently ignored.
            if (this.TryGetState(name, out var state))
            {
                state.DisplayName = displayName;
            }
        }

        /// <summary>
        /// Adds a new "Turn Off" command to the dynamic command actions.
        /// </summary>
        /// <param name="displayName">The action name.</param>
        /// <param name="bitmapImage">The action image (optional).</param>
        /// <param name="disabledBitmapImage">The action image when inactive (optional).</param>
        /// <returns>The newly added action.</returns>
        protected PluginActionParameter AddTurnOffCommand(String displayName, BitmapImage bitmapImage = null, BitmapImage disabledBitmapImage = null)
            => this.AddCommand(TwoStateCommand.TurnOff, displayName, disabledBitmapImage, bitmapImage);

        /// <summary>
        /// Adds a new "Turn On" command to the dynamic command actions.
        /// </summary>
        /// <param name="displayName">The action name.</param>
        /// <param name="bitmapImage">The action image (optional).</param>
        /// <param name="disabledBitmapImage">The action image when inactive (optional).</param>
        /// <returns>The newly added action.</returns>
        protected PluginActionParameter AddTurnOnCommand(String displayName, BitmapImage bitmapImage = null, BitmapImage disabledBitmapImage = null)
            => this.AddCommand(TwoStateCommand.TurnOn, displayName, bitmapImage, disabledBitmapImage);

        /// <summary>
        /// Adds a new "Toggle" command to the dynamic command actions.
        /// </summary>
        /// <param name="displayName">The action name.</param>
        /// <param name="bitmapImageTurnOff">The action image when current state is Off (optional).</param>
        /// <param name="bitmapImageTurnOn">The action image when current state is On (optional).</param>
        /// <returns>The newly added action.</returns>
        protected PluginActionParameter AddToggleCommand(String displayName, BitmapImage bitmapImageTurnOff = null, BitmapImage bitmapImageTurnOn = null)
            => this.AddCommand(TwoStateCommand.Toggle, displayName, bitmapImageTurnOff, bitmapImageTurnOn);

        /// <summary>
        /// Adds a new action to the dynamic command.
        /// </summary>
        /// <param name="twoStateCommand">Specifies the type of the action.</param>
        /// <param name="displayName">The action name.</param>
        /// <param name="bitmapImage1">The action image.</param>
        /// <param name="bitmapImage2">The disabled action image.</param>
        /// <returns>The newly added action.</returns>
        private PluginActionParameter AddCommand(
            TwoStateCommand twoStateCommand,
            String displayName,
            BitmapImage bitmapImage1,
            BitmapImage bitmapImage2)
        {
            // This slot is shared by every parameter of this action type, so adding the same
            // action type twice overwrites its name and images.
            var commandInfo = this._twoStateCommandsInfo[(Int32)twoStateCommand];

            commandInfo.DisplayName = displayName;
            // Each image falls back to a grayscale copy of the other: passing only bitmapImage1
            // makes Image2Bytes its grayscale, and passing neither leaves both null. The callers
            // order the images so TurnOff shows the disabled image in the off state (index 0), and
            // Toggle shows its off-state image while off.
            commandInfo.Image1Bytes = bitmapImage1?.ToArray() ?? (bitmapImage2 != null ? bitmapImage2.MakeGrayscaleBytes() : null);
            commandInfo.Image2Bytes = bitmapImage2?.ToArray() ?? (bitmapImage1 != null ? bitmapImage1.MakeGrayscaleBytes() : null);

            // The parameter name is the enum number as text, so Toggle gives "2";
            // GetTwoStateCommand parses it back from its first character.
            var name = $"{(Int32)twoStateCommand}";
            return this.AddParameter(name, displayName, this.GroupName);
        }

        /// <inheritdoc/>
        protected override String GetCommandDisplayName(String actionParameter, Int32 stateIndex, PluginImageSize imageSize)
        {
            // The name comes from the action slot, not from the state, and stateIndex is ignored,
            // so both states show the same name; only a null slot name lets the base fall back to
            // the state's DisplayName.
            var command = this.GetTwoStateCommand(actionParameter);
            return this._twoStateCommandsInfo[(Int32)command].DisplayName;
        }

        /// <inheritdoc/>
        protected override BitmapImage GetCommandImage(String actionParameter, Int32 stateIndex, PluginImageSize pluginImageSize)
        {
            var command = this.GetTwoStateCommand(actionParameter);
            // A parameter other than "0", "1" or "2", such as null, is drawn with the current
            // state of the "2" (toggle) parameter.
            stateIndex = this.FixStateIndex(actionParameter, stateIndex);
            return this._twoStateCommandsInfo[(Int32)command].GetImage(stateIndex);
        }

        /// <inheritdoc/>
        protected override void RunCommand(String actionParameter)
        {
            // An unrecognised parameter becomes Toggle here, so running it flips the state.
            var twoStateCommand = this.GetTwoStateCommand(actionParameter);
            this.RunCommand(twoStateCommand);
        }

        /// <summary>
        /// Invokes the specified two-state command.
        /// </summary>
        /// <param name="twoStateCommand">The two-state command to invoke.</param>
        protected virtual void RunCommand(TwoStateCommand twoStateCommand)
        {
            // Values outside the three enum members do nothing.
            switch (twoStateCommand)
            {
                case TwoStateCommand.TurnOff:
                    this.TurnOff();
                    break;

                case TwoStateCommand.TurnOn:
                    this.TurnOn();
                    break;

                case TwoStateCommand.Toggle:
                    this.Toggle();
                    break;
            }
        }

        /// <summary>
        /// Called after the command state has been switched between turned on and turned off states.
        /// </summary>
        /// <param name="isTurnedOn">
        /// <c>true</c> for turned on state, otherwise <c>false</c> for turned off state.
        /// </param>
        protected virtual void OnStateChanged(Boolean isTurnedOn)
        {
        }

        /// <summary>
        /// Turns off the command state.
        /// </summary>
        protected void TurnOff()
        {
            // Acts only on a real change, so repeated TurnOff calls raise no OnStateChanged and no
            // image refresh.
            if (this.IsTurnedOn)
            {
                this.IsTurnedOn = false;
                this.Update();
            }
        }

        /// <summary>
        /// Turns on the command state.
        /// </summary>
        protected void TurnOn()
        {
            // Same early exit as TurnOff when the command is already on.
            if (!this.IsTurnedOn)
            {
                this.IsTurnedOn = true;
                this.Update();
            }
        }

        /// <summary>
        /// Toggles between turned on and turned off states.
        /// </summary>
        protected void Toggle()
        {
            // Always flips and updates; unlike TurnOn and TurnOff it has no early exit.
            this.IsTurnedOn = !this.IsTurnedOn;
            this.Update();
        }

        private void Update()
        {
            // Every parameter gets the same index (1 for on, 0 for off); SetCurrentState raises
            // ActionStateChanged only for parameters whose stored index actually changes.
            foreach (var parameter in this.GetParameters())
            {
                this.SetCurrentState(parameter.Name, this.IsTurnedOn ? 1 : 0);
            }
            // Runs after all states are stored, so an override that reads GetCurrentState sees the
            // new state; the image refresh comes last.
            this.OnStateChanged(this.IsTurnedOn);
            this.ActionImageChanged();
        }

        /// <summary>
        /// Subtracts the character code of '0', so "1" gives TurnOn; any other parameter falls back
        /// to Toggle.
        /// </summary>
        private TwoStateCommand GetTwoStateCommand(String actionParameter)
            => this.IsParameterValid(actionParameter) ? (TwoStateCommand)(actionParameter[0] - '0') : TwoStateCommand.Toggle;

        private Int32 FixStateIndex(String actionParameter, Int32 stateIndex)
        {
            // For null or other unrecognised parameters, the index comes from the "2" parameter's
            // state, which Update keeps equal to IsTurnedOn once it has run.
            if (!this.IsParameterValid(actionParameter) && this.TryGetCurrentStateIndex($"{(Int32)TwoStateCommand.Toggle}", out var toggleIndex))
            {
                return toggleIndex;
            }
            return stateIndex;
        }

        /// <summary>
        /// True only for a single character from '0' to '2', since '0' + 2 is the code of '2'; a
        /// null parameter gives false through the null-conditional Length.
        /// </summary>
        private Boolean IsParameterValid(String actionParameter) => actionParameter?.Length == 1 && actionParameter[0] >= '0' && actionParameter[0] <= '0' + 2;

        /// <summary>
        /// Per-action display name and two encoded images, one for each state index.
        /// </summary>
        private class TwoStateCommandInfo
        {
            public String DisplayName { get; set; }
            public Byte[] Image1Bytes { get; set; }
            public Byte[] Image2Bytes { get; set; }

            public TwoStateCommandInfo(String displayName = null) => this.DisplayName = displayName;

            /// <summary>
            /// Index 0 (off) picks Image1Bytes and any other index picks Image2Bytes; the bytes are
            /// converted back into a BitmapImage on every call.
            /// </summary>
            public BitmapImage GetImage(Int32 stateIndex) => BitmapImage.FromArray(stateIndex == 0 ? this.Image1Bytes : this.Image2Bytes);
        }

        /// <summary>
        /// Specifies the two-state command.
        /// </summary>
        protected enum TwoStateCommand
        {
            /// <summary>
            /// The Turn Off command.
            /// </summary>
            TurnOff = 0,

            /// <summary>
            /// The Turn On command.
            /// </summary>
            TurnOn = 1,

            /// <summary>
            /// The Toggle command.
            /// </summary>
            Toggle = 2
        }
    }
}
