/*
 * Holds settings as group, entry and value strings and mirrors them to a text file of [group]
 * headers followed by entry=value lines. Values sit in one case-insensitive dictionary keyed by
 * "group.entry", while a separate list records group names to lay out the file. Load replaces the
 * in-memory state from the file, and every Set call rewrites the whole file through Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zalbevan
{
    public class ConfigurationFile
    {
        private const String EntryDelimiter = "[#@&$%]";
        private readonly String _fileName;
        private readonly List<String> _groups = new List<String>();
        /// <summary>
        /// OrdinalIgnoreCase makes "Device.Port" and "device.port" address the same value.
        /// </summary>
        private readonly Dictionary<String, String> _collection = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

        public ConfigurationFile(String fileName) => this._fileName = fileName;

        public String GetString(String groupName, String entryName, String defaultValue)
        {
            var key = this.MakeKey(groupName, entryName);
            if (!this._collection.ContainsKey(key))
            {
                return defaultValue;
            }

            return this._collection[key];
        }

        public void SetString(String groupName, String entryName, String value)
        {
            this.AddGroup(groupName);

            var key = this.MakeKey(groupName, entryName);
            this._collection[key] = value;

            // Each change rewrites the file at once; a failed write is only traced, and the
            // in-memory value stays set.
            _ = this.Save();
        }

        public Int32 GetInt32(String groupName, String entryName, Int32 defaultValue)
        {
            var text = this.GetString(groupName, entryName, null);
            // A missing entry or text that does not parse, such as "12a", yields defaultValue.
            return text == null || !Int32.TryParse(text, out var result)
                ? defaultValue
                : result;
        }

        public void SetInt32(String groupName, String entryName, Int32 value) => this.SetString(groupName, entryName, value.ToString());

        public Boolean GetBoolean(String groupName, String entryName, Boolean defaultValue)
        {
            var text = this.GetString(groupName, entryName, null);
            // Boolean.TryParse ignores letter case, so the "True" or "False" text written by
            // SetBoolean reads back correctly.
            return text == null || !Boolean.TryParse(text, out var result)
                ? defaultValue
                : result;
        }

        public void SetBoolean(String groupName, String entryName, Boolean value) => this.SetString(groupName, entryName, value.ToString());

        public Boolean Save()
        {
            try
            {
                var sb = new StringBuilder();
                // The loop body always ends in return, so it runs exactly once.
                while (true)
                {
                    // Groups are written in sorted order; entries within a group follow the
                    // dictionary's enumeration order.
                    this._groups.Sort();
                    foreach (var groupName in this._groups)
                    {
                        sb.AppendLine($"[{groupName}]");
                        var prefix = groupName + ".";
                        var len = prefix.Length;
                        foreach (var kvp in this._collection)
                        {
                            if (!kvp.Key.StartsWithNoCase(prefix))
                            {
                                continue;
                            }

                            // An entry belongs only to the longest group whose name prefixes its key.
                            if (this._groups.Exists(g => g.Length > groupName.Length && kvp.Key.StartsWithNoCase(g + ".")))
                            {
                                continue;
                            }

                            // Strips the group prefix: key "Device.Port" under group "Device" is
                            // written as "Port=...".
                            var key = kvp.Key.Substring(len);
                            sb.AppendLine($"{key}={kvp.Value}");
                        }
                    }

                    File.WriteAllText(this._fileName, sb.ToString());
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"ERROR while writing configuration file '{this._fileName}'");
                return false;
            }
        }

        public Boolean Load()
        {
            try
            {
                // State is cleared before the file is read, so a failed load leaves the object
                // empty or partly filled rather than as it was.
                this._groups.Clear();
                this._collection.Clear();
                var groupName = String.Empty;

                var items = File.ReadAllText(this._fileName).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                for (var q = 0; q < items.Length; q++)
                {
                    var item = items[q].Trim();
                    if (item.Length == 0 || item[0] == '#')
                    {
                        continue;
                    }

                    // Entries before any header fall into group String.Empty, giving keys such as
                    // ".Port".
                    if (item.StartsWith("[") && item.EndsWith("]"))
                    {
                        groupName = item.Substring(1, item.Length - 2).Trim();
                        continue;
                    }

                    var parts = item.SplitByFirst('=');
                    if (parts.Length != 2)
                    {
                        continue;
                    }

                    var key = parts[0].Trim();
                    // Values are trimmed, so leading or trailing spaces in a saved value are lost
                    // on reload.
                    var value = parts[1].Trim();
                    this.AddGroup(groupName);
                    var combinedKey = this.MakeKey(groupName, key);
                    // Add throws on a repeated key, including one differing only in case, which
                    // aborts the load through the catch and returns false.
                    this._collection.Add(combinedKey, value);
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"ERROR while reading configuration file '{this._fileName}'");
                return false;
            }
        }

        private String MakeKey(String groupName, String entryName) => groupName + "." + entryName;

        private void AddGroup(String groupName)
        {
            if (!this._groups.Exists(g => String.Equals(g, groupName, StringComparison.OrdinalIgnoreCase)))
            {
                this._groups.Add(groupName);
            }
        }
    }
}
