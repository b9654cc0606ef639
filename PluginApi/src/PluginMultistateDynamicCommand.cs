/*
 * Keeps an ordered list of named states for a dynamic command and remembers, for each action
 * parameter, which state index is current. States are registered once through AddState. Reads go
 * through TryGetCurrentStateIndex, which every other getter builds on. Writes go through
 * SetCurrentState, which wraps out-of-range indexes and reports real changes through
 * ActionStateChanged. Increment, decrement and toggle all funnel into SetCurrentState. Display
 * names and images are resolved per state index through virtual overloads that derived commands
 * override, either for the current state or for a state the caller names.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    #pragma warning disable CS1591

    /// <summary>
    /// Defines a dynamic command with multiple states. This command doesn't refresh its button image automatically.
    /// Derive from <see cref="PluginMultistateDynamicCommand" /> and call <see cref="ActionImageChanged" /> to refresh the button image when you need it.
    /// </summary>
    public abstract partial class PluginMultistateDynamicCommand : PluginDynamicCommand
    {
        /// <summary>
        /// Key used in the per-parameter dictionary whenever the action parameter is null; it is
        /// produced once by Helpers.NewGuid and, being static, is shared by every instance.
        /// </summary>
        private static readonly String NoActionParameter = Helpers.NewGuid();

        /// <summary>
        /// Read-only view over the same list AddState fills, so callers see states in registration
        /// order and a state's position is its index.
        /// </summary>
        public IReadOnlyList<PluginMultistateDynamicCommandState> States => this._states;

        /// <summary>
        /// Indexes stored in _statesOfActionParameters are positions in this list, so entries added
        /// here keep the index they got at insertion.
        /// </summary>
        private readonly List<PluginMultistateDynamicCommandState> _states = [];
        /// <summary>
        /// Current state index for each action parameter; a parameter gets an entry only once
        /// SetCurrentState moves it away from its default of 0.
        /// </summary>
        private readonly DictionaryNoCase<Int32> _statesOfActionParameters = [];
        #pragma warning restore CS1591

        /// <inheritdoc />
        public PluginMultistateDynamicCommand(DeviceType supportedDevices = DeviceType.All) : base(supportedDevices) { }

        /// <inheritdoc />
        public PluginMultistateDynamicCommand(
            String displayName,
            String description,
            String groupName,
            DeviceType supportedDevices = DeviceType.All)
            : base(displayName, description, groupName, supportedDevices) { }

        /// <summary>
        /// Determines whether the collection of states is not empty.
        /// </summary>
        public Boolean HasStates() => this._states.Count > 0;

        /// <summary>
        /// Adds a new state to this command. Use this method to define the states of your command.
        /// </summary>
        /// <param name="displayName">
        /// Specifies the display name of the new state.
        /// Use a regular space character instead of the actual linebreak (∼new line∼) character to split very long display names into multiple lines so they fit into the button area on the ZalbeVan device.
        /// </param>
        /// <param name="description">Specifies the description of the new state.</param>
        /// <returns>The name of the new state.</returns>
        /// <remarks>
        /// <para>The new state is identified by its index or by its return value (a state name).</para>
        /// </remarks>
        protected String AddState(String displayName, String description)
            => this.AddState($"s{this._states.Count}", displayName, description);

        /// <summary>
        /// Adds a new state to this command. Use this method to define the states of your command.
        /// </summary>
        /// <param name="name">Specifies the name of the new state. The name isn't visible to users, but can be used to refer to the state instead of its index.</param>
        /// <param name="displayName">
        /// Specifies the display name of the new state.
        /// Use a regular space character instead of the actual linebreak (∼new line∼) character to split very long display names into multiple lines so they fit into the button area on the ZalbeVan device.
        /// </param>
        /// <param name="description">Specifies the description of the new state.</param>
        /// <returns>The name of the new state.</returns>
        /// <remarks>
        /// <para>The new state is identified by its index or by its return value (a state name).</para>
        /// </remarks>
        protected String AddState(String name, String displayName, String description)
        {
            // Names are compared with EqualsNoCase and a clash throws before anything is added,
            // leaving the list unchanged; for example, adding a state explicitly named "s1" and
            // later calling the two-argument AddState when one state exists generates "s1" again
            // and throws.
            while (this._states.Any(a => a.Name.EqualsNoCase(name)))
            {
                throw new ArgumentException($"A state with the '{name}' name already exists.", nameof(name));
            }
            // The new state's index is the count before this add, so the third state added gets
            // index 2.
            this._states.Add(new PluginMultistateDynamicCommandState(name, displayName, description));
            return name;
        }

        /// <summary>
        /// Tries to get the state specified by its name.
        /// </summary>
        /// <param name="stateName">The name of the state.</param>
        /// <param name="state">The state.</param>
        /// <returns>
        /// <c>true</c> when a state of the specified name was found, otherwise <c>false</c>.
        /// </returns>
        protected Boolean TryGetState(String stateName, out PluginMultistateDynamicCommandState state)
        {
            // The first matching name wins; state is null when none matches, and the return value
            // reports exactly that.
            state = this._states.FirstOrDefault(a => a.Name.EqualsNoCase(stateName));
            return state != null;
        }

        /// <summary>
        /// Tries to get the state index specified by its name.
        /// </summary>
        /// <param name="stateName">The name of the state.</param>
        /// <param name="stateIndex">The index of the state.</param>
        /// <returns>
        /// <c>true</c> when a state of the specified name was found, otherwise <c>false</c>.
        /// </returns>
        protected Boolean TryGetStateIndex(String stateName, out Int32 stateIndex)
            => this._states.TryGetIndexOf(a => a.Name.EqualsNoCase(stateName), out stateIndex);

        /// <summary>
        /// Gets the state object of the current state.
        /// </summary>
        /// <returns>The current state object.</returns>
        public PluginMultistateDynamicCommandState GetCurrentState() => this.GetCurrentState(null);

        /// <summary>
        /// Gets the state object of the current state.
        /// </summary>
        /// <param name="actionParameter">The action parameter.</param>
        /// <returns>The current state object.</returns>
        public PluginMultistateDynamicCommandState GetCurrentState(String actionParameter)
        {
            this.CheckStates(actionParameter);

            // Both steps must succeed: the first fails only when there are no states, and the
            // second guards against a stored index outside the list; either failure yields null
            // rather than an exception.
            if (this.TryGetCurrentStateIndex(actionParameter, out var index)
                && this._states.TryGetValue(index, out var value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Gets the index of the current state.
        /// </summary>
        /// <param name="currentState">Receives the current state index.</param>
        /// <returns>
        /// <c>true</c> on success (i.e. there's a current state), otherwise <c>false</c>.
        /// </returns>
        public Boolean TryGetCurrentStateIndex(out Int32 currentState) => this.TryGetCurrentStateIndex(null, out currentState);

        /// <summary>
        /// Gets the index of the current state.
        /// </summary>
        /// <param name="actionParameter">The action parameter.</param>
        /// <param name="currentState">Receives the current state index.</param>
        /// <returns>
        /// <c>true</c> on success (i.e. there's a current state), otherwise <c>false</c>.
        /// </returns>
        public Boolean TryGetCurrentStateIndex(String actionParameter, out Int32 currentState)
        {
            // With no states there is nothing current, so the result is -1 and false; with at
            // least one state this always succeeds.
            if (this.HasStates())
            {
                // A null parameter is mapped to NoActionParameter; a parameter that was never
                // changed has no entry and gets the fallback 0, so every parameter starts in the
                // first state.
                currentState = this._statesOfActionParameters.GetValueSafe(actionParameter ?? NoActionParameter, 0);
                return true;
            }
            currentState = -1;
            return false;
        }

        /// <summary>
        /// Gets the name of the current state.
        /// </summary>
        /// <param name="currentStateName">Receives the current state name.</param>
        /// <returns>
        /// <c>true</c> on success (i.e. there's a current state), otherwise <c>false</c>.
        /// </returns>
        public Boolean TryGetCurrentStateName(out String currentStateName) => this.TryGetCurrentStateName(null, out currentStateName);

        /// <summary>
        /// Gets the name of the current state.
        /// </summary>
        /// <param name="actionParameter">The action parameter.</param>
        /// <param name="currentStateName">Receives the current state name.</param>
        /// <returns>
        /// <c>true</c> on success (i.e. there's a current state), otherwise <c>false</c>.
        /// </returns>
        public Boolean TryGetCurrentStateName(String actionParameter, out String currentStateName)
        {
            // Reuses TryGetCurrentStateIndex and then resolves the index to its state object, so
            // the name follows the same defaults as the index, which is the first state for an
            // untouched parameter.
            if (this.TryGetCurrentStateIndex(actionParameter, out var index)
                && this._states.TryGetValue(index, out var state))
            {
                currentStateName = state.Name;
                return true;
            }
            currentStateName = null;
            return false;
        }

        /// <summary>
        /// Sets a new current state.
        /// </summary>
        /// <param name="newStateIndex">The new current state index.</param>
        /// <returns>The effective current state index (i.e. after validation, see remarks below).</returns>
        /// <remarks>
        /// If the state index is less than zero then it's set to the last index.
        /// If the state index is greater than the last index then it's set back to zero.
        /// </remarks>
        protected Int32 SetCurrentState(Int32 newStateIndex) => this.SetCurrentState(null, newStateIndex);

        /// <summary>
        /// Sets a new current state.
        /// </summary>
        /// <param name="actionParameter">The action parameter.</param>
        /// <param name="newStateIndex">The new current state index.</param>
        /// <returns>The effective current state index (i.e. after validation, see remarks below).</returns>
        /// <remarks>
        /// If the state index is less than zero then it's set to the last index.
        /// If the state index is greater than the last index then it's set back to zero.
        /// </remarks>
        protected Int32 SetCurrentState(String actionParameter, Int32 newStateIndex)
        {
            this.CheckStates(actionParameter);

            // Wraps by a single step, not modulo: with 3 states, 3 becomes 0 and -1 becomes 2, but
            // 5 also becomes 0 and -4 becomes 2.
            if (newStateIndex >= this._states.Count)
            {
                newStateIndex = 0;
            }
            else if (newStateIndex < 0)
            {
                newStateIndex = this._states.Count - 1;
            }

            // With no states the lookup fails, nothing is stored, and the wrapped value (0, since
            // 0 >= a count of 0) is still returned; setting the index that is already current
            // stores nothing and raises no notification.
            if (this.TryGetCurrentStateIndex(actionParameter, out var oldStateIndex) && oldStateIndex != newStateIndex)
            {
                // Stored before GetCurrentState is called, so the state passed on below is the new
                // one.
                this._statesOfActionParameters[actionParameter ?? NoActionParameter] = newStateIndex;

                // Notify core
                var newState = this.GetCurrentState(actionParameter);
                // Raised only on a real change, and carries both the new index and its state
                // object.
                this.ActionStateChanged(actionParameter, newStateIndex, newState);
            }
            return newStateIndex;
        }

        /// <summary>
        /// Increments the current state index by one.
        /// </summary>
        /// <returns>The effective current state index (i.e. after validation, see remarks in <see cref="SetCurrentState(int)" />).</returns>
        protected Int32 IncrementCurrentState() => this.IncrementCurrentState(null);

        /// <summary>
        /// Increments the current state index by one.
        /// </summary>
        /// <param name="actionParameter">The action parameter.</param>
        /// <returns>The effective current state index (i.e. after validation, see remarks in <see cref="SetCurrentState(string, int)" />).</returns>
        protected Int32 IncrementCurrentState(String actionParameter) => this.IncrementCurrentState(actionParameter, 1);

        /// <summary>
        /// Decrements the current state index by one.
        /// </summary>
        /// <returns>The effective current state index (i.e. after validation, see remarks in <see cref="SetCurrentState(int)" />).</returns>
        protected Int32 DecrementCurrentState() => this.DecrementCurrentState(null);

        /// <summary>
        /// Decrements the current state index by one.
        /// </summary>
        /// <param name="actionParameter">The action parameter.</param>
        /// <returns>The effective current state index (i.e. after validation, see remarks in <see cref="SetCurrentState(string, int)" />).</returns>
        protected Int32 DecrementCurrentState(String actionParameter) => this.IncrementCurrentState(actionParameter, -1);

        // INTERNAL
        private Int32 IncrementCurrentState(String actionParameter, Int32 incrementValue)
        {
            // Without states there is no index to step from, so -1 is returned and SetCurrentState
            // isn't reached; otherwise SetCurrentState wraps the result, so incrementing from the
            // last of 3 states (2) gives 3, which becomes 0.
            if (!this.TryGetCurrentStateIndex(actionParameter, out var currentState))
            {
                return -1;
            }
            return this.SetCurrentState(actionParameter, currentState + incrementValue);
        }

        /// <summary>
        /// Switches the current state (from 0 to 1 or vice versa).
        /// </summary>
        /// <returns>The effective current state index (i.e. after validation, see remarks in <see cref="SetCurrentState(int)" />).</returns>
        protected Int32 ToggleCurrentState() => this.ToggleCurrentState(null);

        /// <summary>
        /// Switches the current state (from 0 to 1 or vice versa).
        /// </summary>
        /// <param name="actionParameter">The action parameter.</param>
        /// <returns>The effective current state index (i.e. after validation, see remarks in <see cref="SetCurrentState(int)" />).</returns>
        protected Int32 ToggleCurrentState(String actionParameter)
        {
            this.CheckStates(actionParameter);
            // Exactly two states are required; the check runs before the current index is read, so
            // a command with zero, one or three states throws even when nothing would change.
            if (this._states.Count != 2)
            {
                throw new InvalidOperationException("ToggleCurrentState supports two fixed states only.");
            }
            if (!this.TryGetCurrentStateIndex(actionParameter, out var currentState))
            {
                return -1;
            }
            // Any current index other than 0 maps to 0, so 1 becomes 0 and 0 becomes 1.
            return this.SetCurrentState(actionParameter, currentState == 0 ? 1 : 0);
        }

        /// <summary>
        /// Tries to get the command display name for the specified state.
        /// </summary>
        /// <param name="actionParameter">The action parameter.</param>
        /// <param name="actionState">Specifies the command state name for which the command display name should be returned. This doesn't need to be the current state name.</param>
        /// <param name="imageSize">The command image size.</param>
        /// <param name="displayName">Receives the display name on success, or <c>null</c> on failure.</param>
        /// <returns>
        /// <c>true</c> on success, or <c>false</c> on failure (<c>displayName</c> is <c>null</c> then).
        /// </returns>
        public Boolean TryGetCommandDisplayName(String actionParameter, String actionState, PluginImageSize imageSize, out String displayName)
        {
            // Looks the state up by name rather than using the current state, then asks the
            // per-index overload; an unknown name gives null and false, and so does a derived
            // override that returns null for a known state.
            displayName = (this.TryGetStateIndex(actionState, out var index))
                ? this.GetCommandDisplayName(actionParameter, index, imageSize)
                : null;
            return displayName != null;
        }

        /// <summary>
        /// Tries to get the command image for the specified state.
        /// </summary>
        /// <param name="actionParameter">The action parameter.</param>
        /// <param name="actionState">Specifies the command state name for which the command image should be returned. This doesn't need to be the current state name.</param>
        /// <param name="imageSize">The command image size.</param>
        /// <param name="bitmapImage">Receives the image on success, or <c>null</c> on failure.</param>
        /// <returns>
        /// <c>true</c> on success, or <c>false</c> on failure (<c>bitmapImage</c> is <c>null</c> then).
        /// </returns>
        public Boolean TryGetCommandImage(String actionParameter, String actionState, PluginImageSize imageSize, out BitmapImage bitmapImage)
        {
            // No fallback exists on this path: the base per-index GetCommandImage always returns
            // null, so this reports false unless a derived class overrides that overload.
            bitmapImage = (this.TryGetStateIndex(actionState, out var index))
                ? this.GetCommandImage(actionParameter, index, imageSize)
                : null;
            return bitmapImage != null;
        }

        /// <inheritdoc/>
        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
        {
            // Resolves the current state of this parameter, then asks the per-index overload for
            // that index.
            if (!this.TryGetCurrentStateIndex(actionParameter, out var stateIndex))
            {
                return null;
            }
            var displayName = this.GetCommandDisplayName(actionParameter, stateIndex, imageSize);
            // If an override of the per-index overload returns null, the state's own DisplayName
            // is used instead, so a valid index always falls back to the state's display name.
            return displayName ?? (this._states.TryGetValue(stateIndex, out var state) ? state?.DisplayName : null);
        }

        /// <inheritdoc/>
        protected virtual String GetCommandDisplayName(String actionParameter, Int32 stateIndex, PluginImageSize imageSize)
            => this._states.TryGetValue(stateIndex, out var state) ? state?.DisplayName : null;

        private String GetMultistateCommandDisplayName(String actionParameter, String actionState, PluginImageSize imageSize)
        {
            if (!this.TryGetStateIndex(actionState, out var stateIndex))
            {
                return null;
            }
            return this.GetCommandDisplayName(actionParameter, stateIndex, imageSize);
        }

        /// <inheritdoc/>
        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // Uses the same current-state resolution as the display name; since the base per-index
            // image is null, derived classes supply images by overriding the per-index overload.
            if (!this.TryGetCurrentStateIndex(actionParameter, out var stateIndex))
            {
                return null;
            }
            return this.GetCommandImage(actionParameter, stateIndex, imageSize);
        }

        /// <inheritdoc/>
        protected virtual BitmapImage GetCommandImage(String actionParameter, Int32 stateIndex, PluginImageSize imageSize) => null;

        private BitmapImage GetMultistateCommandImage(String actionParameter, String actionState, PluginImageSize imageSize)
        {
            if (!this.TryGetStateIndex(actionState, out var stateIndex))
            {
                return null;
            }
            return this.GetCommandImage(actionParameter, stateIndex, imageSize);
        }
    }

    /// <summary>
    /// Contains information on the <see cref="PluginDynamicCommand"/> states.
    /// </summary>
    public class PluginMultistateDynamicCommandState
    {
        /// <summary>
        /// Fixed at construction, so lookups by name in TryGetState and TryGetStateIndex stay valid
        /// for the state's lifetime.
        /// </summary>
        private readonly String _name;
        /// <summary>
        /// Mutable after the state is added, which is how SetOffStateDisplayName and
        /// SetOnStateDisplayName in PluginTwoStateDynamicCommand rename states in place.
        /// </summary>
        private String _displayName;
        private String _description;

        /// <summary>
        /// Gets the state name. Usually, the state is identified by its zero-based index and by the state name.
        /// When not specified, the state name is auto-generated from the state index.
        /// </summary>
        public String Name => this._name;

        /// <summary>
        /// Gets or sets the state display name. Users don't see the <see cref="Name"/>, but <see cref="DisplayName"/>.
        /// </summary>
        public String DisplayName
        {
            get => this._displayName;
            set => this._displayName = value;
        }

        /// <summary>
        /// Gets or sets the state description.
        /// </summary>
        public String Description
        {
            get => this._description;
            set => this._description = value;
        }

        /// <summary>
        /// Creates a new <see cref="PluginMultistateDynamicCommandState"/> object.
        /// </summary>
        /// <param name="name">Name of the state. You should have a unique name for each state in a <see cref="PluginMultistateDynamicCommand"/> object.</param>
        /// <param name="displayName">Display name of the state.</param>
        /// <param name="description">Description of the state.</param>
        public PluginMultistateDynamicCommandState(String name, String displayName, String description)
        {
            // The constructor doesn't check that the name is unique; only AddState rejects
            // duplicate names.
            this._name = name;
            this.DisplayName = displayName;
            this.Description = description;
        }
    }
}
