/*
 * Keeps an action's parameters in a dictionary keyed by each parameter's Value.
 * PluginActionParameters is the ready-made form for plain parameters.
 */
using System;
using System.Collections.Generic;

namespace Zalbevan
{
    public class PluginActionParameters : PluginActionParametersT<PluginActionParameter>
    {
        public PluginActionParameters()
        {
        }
    }

    public class PluginActionParametersT<T> where T : PluginActionParameter
    {
        #region Private fields

        /// <summary>
        /// Keys compare without regard to case, so adding "Mute" after "mute" replaces the first
        /// entry.
        /// </summary>
        private readonly Dictionary<String, T> _parameters = new Dictionary<String, T>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Public methods

        /// <summary>
        /// The empty check runs first because the dictionary's ContainsKey throws on a null key. A
        /// missing, null or empty value yields null.
        /// </summary>
        public T GetParameter(String value)
            => String.IsNullOrEmpty(value) == false && this.Exists(value) ? this._parameters[value] : null;
        public IEnumerable<T> GetParameters()
            => this._parameters.Values;

        public void Clear()
            => this._parameters.Clear();

        public Boolean Exists(String value)
            => this._parameters.ContainsKey(value);

        /// <summary>
        /// Add a parameter to the list. If the parameter already exists, it will be overwritten.
        /// </summary>

        public void Add(T new_parameter)
            => this._parameters[new_parameter.Value] = new_parameter;

        /// <summary>
        /// Returns false when no entry with that value exists.
        /// </summary>
        public Boolean Remove(String value)
            => this._parameters.Remove(value);
        #endregion
    }
}
