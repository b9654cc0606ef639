namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The values the user entered in the controls of an action editor, keyed by control name
    /// (names compare without case). Commands and adjustments run with them, and the command and
    /// adjustment queues tell two sets apart by <see cref="ActionEditorExtensions.IsSameAs"/>.
    /// </summary>
    public class ActionEditorActionParameters
    {
        private readonly StringDictionaryNoCase _parameters;

        /// <summary>
        /// Copies <paramref name="parameters"/> (control name to value); null gives an empty set.
        /// </summary>
        public ActionEditorActionParameters(IDictionary<String, String> parameters)
        {
            this._parameters = parameters == null ? new StringDictionaryNoCase() : new StringDictionaryNoCase(parameters);
        }

        /// <summary>
        /// The control values, keyed by control name without case.
        /// </summary>
        public IReadOnlyDictionary<String, String> Parameters => this._parameters;

        /// <summary>
        /// The number of control values.
        /// </summary>
        public Int32 Count => this._parameters.Count;

        /// <summary>
        /// A 64-bit hash of the whole set. Each name is hashed together with its value, so moving a
        /// value to another control changes the hash; the pair hashes are summed, so the order of
        /// the entries does not. Names are lowered first because they compare without case, and a
        /// null value hashes apart from an empty one.
        /// </summary>
        public UInt64 GetHashCode64()
        {
            var hash = (UInt64)0;

            foreach (var parameter in this._parameters)
            {
                var name = parameter.Key.ToLowerInvariant();
                hash += (parameter.Value == null ? name : name + "=" + parameter.Value).GetKnuthHash();
            }

            return hash;
        }
    }
}
