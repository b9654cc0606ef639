namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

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
        /// A 64-bit hash of the whole set: one text is made of the entries in name order and hashed
        /// once, so the order the entries were added in does not count, but which control holds
        /// which value does. Names are lowered, as they compare without case; each name and value
        /// is preceded by its length, so no value can pass for further entries, and a null value
        /// (length -1) differs from an empty one.
        /// </summary>
        public UInt64 GetHashCode64()
        {
            var text = new StringBuilder();

            foreach (var parameter in this._parameters.OrderBy(parameter => parameter.Key, StringExtensions.StringComparerNoCase))
            {
                var name = parameter.Key.ToLowerInvariant();
                text.Append(name.Length).Append(':').Append(name);
                text.Append(parameter.Value?.Length ?? -1).Append(':').Append(parameter.Value);
            }

            return text.ToString().GetKnuthHash();
        }
    }
}
