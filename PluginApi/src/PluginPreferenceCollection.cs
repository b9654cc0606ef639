/*
 * Holds a plugin's preferences, keyed by name through EqualsNoCase, and drives their lifecycle.
 * Preferences are added while no plugin is assigned. Load then binds the collection to a plugin,
 * gives each preference this collection as its Owner, and calls each one's Load through
 * reflection. Unload calls each one's Unload and unbinds the plugin. Change notifications go out
 * asynchronously and carry the plugin's name.
 */
namespace Zalbevan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public class PluginPreferenceCollection : IEnumerable<PluginPreference>, IEnumerable
    {
        /// <summary>
        /// A non-null value marks the collection as loaded; Add checks it to block changes.
        /// </summary>
        internal Plugin Plugin
        {
            get
            {
                return this.m_plugin;
            }
            private set
            {
                this.m_plugin = value;
            }
        }

        public event EventHandler<PluginPreferenceChangedEventArgs> PluginPreferenceChanged;

        public void Add(PluginPreference pluginPreference)
        {
            pluginPreference.CheckNullArgument("pluginPreference");
            // The duplicate check comes first, so adding a duplicate name after load raises
            // ArgumentException, not InvalidOperationException.
            if (this.Exists(pluginPreference.Name))
            {
                throw new ArgumentException("PluginPreference already exists: " + pluginPreference.Name, "pluginPreference");
            }
            if (this.Plugin != null)
            {
                throw new InvalidOperationException("Collection cannot be modified after plugin was loaded.");
            }
            this.m_list.Add(pluginPreference);
        }

        public bool Exists(string name)
        {
            return this.m_list.Any((PluginPreference x) => x.Name.EqualsNoCase(name));
        }

        public bool TryGet<T>(string name, out T preference) where T : PluginPreference
        {
            // The list is filtered by type before the name is matched. A name held by a preference
            // of another type therefore gives false and a null out value. When names repeat, the
            // first in insertion order wins.
            preference = this.m_list.OfType<T>().FirstOrDefault((T x) => x.Name.EqualsNoCase(name));
            return preference != null;
        }

        public IEnumerable<T> GetAll<T>() where T : PluginPreference
        {
            return this.m_list.OfType<T>();
        }

        /// <summary>
        /// Plugin is assigned before any preference's Load runs. From then on, Add throws.
        /// </summary>
        private void Load(Plugin plugin)
        {
            this.Plugin = plugin;
            using (List<PluginPreference>.Enumerator enumerator = this.m_list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PluginPreference preference = enumerator.Current;
                    using (ReflectionClass<PluginPreference> reflectionClass = new ReflectionClass<PluginPreference>(preference))
                    {
                        // Owner and Load are reached through reflection, and Detach releases the
                        // wrapper before the using block disposes it.
                        reflectionClass.SetProperty("Owner", this);
                        reflectionClass.CallMethod("Load", Array.Empty<object>());
                        reflectionClass.Detach();
                    }
                }
            }
        }

        /// <summary>
        /// Plugin is cleared only after every preference has run Unload.
        /// </summary>
        private void Unload()
        {
            using (List<PluginPreference>.Enumerator enumerator = this.m_list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PluginPreference preference = enumerator.Current;
                    // Preferences are unloaded in the order they were added, which is the same
                    // order as Load.
                    preference.InvokeMethod("Unload", Array.Empty<object>());
                }
            }
            this.Plugin = null;
        }

        /// <summary>
        /// This reads Plugin.Name, so it needs the collection to be loaded. Handlers run through
        /// BeginInvoke, so the caller does not wait for them.
        /// </summary>
        internal void RaiseChangedEvent(PluginPreference pluginPreference)
        {
            if (this.PluginPreferenceChanged != null)
            {
                this.PluginPreferenceChanged.BeginInvoke(this, new PluginPreferenceChangedEventArgs(this.Plugin.Name, pluginPreference));
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.m_list.GetEnumerator();
        }

        public IEnumerator<PluginPreference> GetEnumerator()
        {
            return this.m_list.GetEnumerator();
        }

        private Plugin m_plugin;

        private readonly List<PluginPreference> m_list = new List<PluginPreference>();
    }
}
