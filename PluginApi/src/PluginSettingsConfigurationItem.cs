/*
 * Holds one plugin setting's description as settable strings, plus extra string parameters keyed
 * by name.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    public class PluginSettingsConfigurationItem
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Starts as an empty dictionary rather than null, but the setter can still replace it with
        /// null.
        /// </summary>
        public Dictionary<String, String> TypeParameters { get; set; } = new Dictionary<String, String>();
    }
}
