namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// An action-editor command with named states, the action-editor twin of
    /// <see cref="PluginMultistateDynamicCommand"/>. The current state belongs to the whole action;
    /// each change is reported to the host, which may ask for the name and image of any state.
    /// </summary>
    public abstract class MultistateActionEditorCommand : ActionEditorCommand
    {
        private readonly List<PluginMultistateDynamicCommandState> _states = new List<PluginMultistateDynamicCommandState>();

        protected MultistateActionEditorCommand(DeviceType supportedDevices = DeviceType.All)
            : base(supportedDevices)
        {
        }

        protected MultistateActionEditorCommand(String displayName, String description, String groupName, DeviceType supportedDevices = DeviceType.All)
            : base(displayName, description, groupName, supportedDevices)
        {
        }

        /// <summary>
        /// The states in the order they were added; a state's position is its index.
        /// </summary>
        public IReadOnlyList<PluginMultistateDynamicCommandState> States => this._states;

        /// <summary>
        /// The index of the current state; 0 (the first state) until SetCurrentState moves it.
        /// </summary>
        public Int32 CurrentStateIndex { get; private set; }

        /// <summary>
        /// The current state; null while there are no states.
        /// </summary>
        public PluginMultistateDynamicCommandState GetCurrentState()
            => this.CurrentStateIndex < this._states.Count ? this._states[this.CurrentStateIndex] : null;

        /// <summary>
        /// Adds a state; names are unique without case. Returns the name.
        /// </summary>
        protected String AddState(String name, String displayName, String description)
        {
            if (this._states.Any(state => state.Name.EqualsNoCase(name)))
            {
                throw new ArgumentException($"A state with the '{name}' name already exists.", nameof(name));
            }

            this._states.Add(new PluginMultistateDynamicCommandState(name, displayName, description));
            return name;
        }

        /// <summary>
        /// Makes the state at <paramref name="newStateIndex"/> current: past the last state wraps to
        /// the first, below zero to the last. A real change is reported to the host. Returns the
        /// index that became current, or -1 while there are no states.
        /// </summary>
        protected Int32 SetCurrentState(Int32 newStateIndex)
        {
            if (this._states.Count == 0)
            {
                return -1;
            }

            if (newStateIndex >= this._states.Count)
            {
                newStateIndex = 0;
            }
            else if (newStateIndex < 0)
            {
                newStateIndex = this._states.Count - 1;
            }

            if (newStateIndex != this.CurrentStateIndex)
            {
                this.CurrentStateIndex = newStateIndex;
                this.ActionEditorInterface?.ActionStateChanged(this.Name, newStateIndex, this._states[newStateIndex]);
            }

            return newStateIndex;
        }

        /// <summary>
        /// The name of the current state's button.
        /// </summary>
        protected override String GetCommandDisplayName(ActionEditorActionParameters actionParameters)
        {
            var currentState = this.GetCurrentState();
            return (currentState != null ? this.GetCommandDisplayName(actionParameters, currentState.Name) : null) ?? base.GetCommandDisplayName(actionParameters);
        }

        /// <summary>
        /// The image of the current state's button.
        /// </summary>
        protected override BitmapImage GetCommandImage(ActionEditorActionParameters actionParameters, Int32 imageWidth, Int32 imageHeight)
        {
            var currentState = this.GetCurrentState();
            return currentState != null ? this.GetCommandImage(actionParameters, currentState.Name, imageWidth, imageHeight) : null;
        }

        /// <summary>
        /// Called by name: the button name for the state <paramref name="stateName"/>, by default the
        /// state's display name; null for an unknown state.
        /// </summary>
        protected virtual String GetCommandDisplayName(ActionEditorActionParameters actionParameters, String stateName)
            => this._states.FirstOrDefault(state => state.Name.EqualsNoCase(stateName))?.DisplayName;

        /// <summary>
        /// Called by name: the button image for the state <paramref name="stateName"/>; null when the
        /// command draws none.
        /// </summary>
        protected virtual BitmapImage GetCommandImage(ActionEditorActionParameters actionParameters, String stateName, Int32 imageWidth, Int32 imageHeight) => null;
    }
}
