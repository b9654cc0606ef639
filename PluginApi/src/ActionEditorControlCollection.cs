/*
 * Holds action editor controls in insertion order and finds them by position or by name, comparing
 * names with EqualsNoCase. Add refuses a control whose name already matches one in the collection
 * under that same comparison, so a name lookup never has to choose between duplicates. Both
 * indexers return null instead of throwing when nothing matches.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class ActionEditorControlCollection
    {
        private readonly List<ActionEditorControlBase> _actionEditorControls = new();

        public Int32 Count => this._actionEditorControls.Count;

        public ReadOnlyCollection<ActionEditorControlBase> GetControls() => this._actionEditorControls.AsReadOnly();

        /// <summary>
        /// The constraint limits input to controls built on ActionEditorControl&lt;T&gt;; a null
        /// argument is handled by CheckNullArgument, and a clashing name throws ArgumentException
        /// before anything is added.
        /// </summary>
        public void Add<T>(ActionEditorControl<T> actionEditorControl)
            where T : ActionEditorControl<T>
        {
            actionEditorControl.CheckNullArgument(nameof(actionEditorControl));

            var name = actionEditorControl.Name;
            if (this.TryGetValue(name, out var ctrl))
            {
                throw new ArgumentException($"An action editor control with the name '{name}' already exists in the collection!", nameof(actionEditorControl));
            }

            this._actionEditorControls.Add(actionEditorControl);
        }

        public ActionEditorControlBase this[Int32 index]
        {
            // An invalid index gives null rather than an ArgumentOutOfRangeException.
            get => this.TryGetValue(index, out var ctrl) ? ctrl : null;
        }

        public Boolean TryGetValue(Int32 index, out ActionEditorControlBase value)
        {
            // Covers both negative indexes and indexes past the end: with 3 controls, indexes 0 to
            // 2 succeed and 3 or -1 give null.
            value = index >= 0 && this._actionEditorControls.Count > index ? this._actionEditorControls[index] : null;
            return value != null;
        }

        public ActionEditorControlBase this[String name]
        {
            get => this.TryGetValue(name, out var ctrl) ? ctrl : null;
        }

        public Boolean TryGetValue(String name, out ActionEditorControlBase value)
        {
            // Linear scan that returns the first match in insertion order, or null if none.
            value = this._actionEditorControls.FirstOrDefault(a => a.Name.EqualsNoCase(name));
            return value != null;
        }

        /// <summary>
        /// Removes every control, after which names can be added again.
        /// </summary>
        public void Clear() => this._actionEditorControls.Clear();
    }
}
