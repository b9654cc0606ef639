/*
 * Stores configuration values in memory and writes them to a text file. Every setter stores its
 * value and then rewrites the whole file through Save. The typed getters and setters convert
 * values to and from strings around GetString and SetString. Load clears the in-memory state and
 * rebuilds both the entry dictionary and the group list from the file. The group list only decides
 * which "[group]" headers Save writes and in what order.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Keeps named groups of entries and saves them to a plain text file with "[group]" headers and
    /// "key = value" lines. Each entry is stored under one dictionary key of the form group +
    /// separator + entry name. Entry keys and group names ignore case.
    /// </summary>
    public class ConfigurationFile
    {
        private readonly String fileName;
        /// <summary>
        /// Group names in the spelling first registered by AddGroup; Save writes headers in this
        /// spelling.
        /// </summary>
        private readonly List<String> groups = new List<String>();
        private readonly Dictionary<String, String> entries = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        private const String GroupKeySeparator = "[#@&$%]";

        public ConfigurationFile(String fileName) => this.fileName = fileName;

        public String GetString(String groupName, String entryName, String defaultValue)
        {
            var key = MakeKey(groupName, entryName);
            // A missing key gives defaultValue; a stored value is returned unchanged, including an
            // empty string.
            return !this.entries.ContainsKey(key) ? defaultValue : this.entries[key];
        }

        public void SetString(String groupName, String entryName, String value)
        {
            // Registering the group is needed so that Save writes a header for it; an entry whose
            // group is not in the list would never be written.
            this.AddGroup(groupName);

            var key = MakeKey(groupName, entryName);
            this.entries[key] = value;

            // Writes the whole file on every call; if the write fails, Save only logs it and
            // returns false, and the value stays in memory.
            this.Save();
        }

        public Int32 GetInt32(String groupName, String entryName, Int32 defaultValue)
        {
            var stringValue = this.GetString(groupName, entryName, null);
            // A missing entry and a value that does not parse both give defaultValue, so "12x"
            // reads the same as an absent key.
            return stringValue == null || !Int32.TryParse(stringValue, out var intValue) ? defaultValue : intValue;
        }

        public void SetInt32(String groupName, String entryName, Int32 value)
        {
            this.SetString(groupName, entryName, value.ToString());
        }

        public Boolean GetBoolean(String groupName, String entryName, Boolean defaultValue)
        {
            var stringValue = this.GetString(groupName, entryName, null);
            // Boolean.TryParse accepts "True" or "false" in any case, while "1" or "yes" give
            // defaultValue; SetBoolean writes "True" or "False".
            return stringValue == null || !Boolean.TryParse(stringValue, out var boolValue) ? defaultValue : boolValue;
        }

        public void SetBoolean(String groupName, String entryName, Boolean value)
        {
            this.SetString(groupName, entryName, value.ToString());
        }

        public Boolean Save()
        {
            try
            {
                var contents = new StringBuilder();
                // Sorts the group list in place, so header order follows the sort rather than the
                // order in which groups were added; entries within a group follow the dictionary's
                // enumeration order.
                this.groups.Sort();
                foreach (var group in this.groups)
                {
                    // The separator is part of the prefix, so group "A" does not match keys of
                    // group "AB"; for example, "Audio[#@&$%]Volume" with value 5 is written as
                    // "Volume = 5".
                    var groupKey = group + GroupKeySeparator;
                    var keyPrefixLength = groupKey.Length;
                    contents.AppendLine($"[{group}]");
                    foreach (var (key, value) in this.entries)
                    {
                        if (key.StartsWithNoCase(groupKey))
                        {
                            var keyWithoutPrefix = key.Substring(keyPrefixLength);
                            contents.AppendLine($"{keyWithoutPrefix} = {value}");
                        }
                    }
                }

                File.WriteAllText(this.fileName, contents.ToString());
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Could not save configuration file '{this.fileName}'");
                return false;
            }
        }

        public Boolean Load()
        {
            try
            {
                // Clearing first means a failed read leaves the object empty. An exception partway
                // through keeps the entries added so far.
                this.groups.Clear();
                this.entries.Clear();

                var contents = File.ReadAllText(this.fileName);
                var lines = contents.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Entries that appear before any "[...]" header are stored under the empty group
                // name.
                var groupName = "";
                foreach (var line in lines)
                {
                    var trimmedLine = line.Trim();
                    if ((trimmedLine.Length == 0) || (trimmedLine[0] == ';'))
                    {
                        continue;
                    }

                    if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                    {
                        groupName = trimmedLine.Substring(1, trimmedLine.Length - 2).Trim();
                        continue;
                    }

                    var keyValue = trimmedLine.SplitByFirst('=');
                    // Lines that SplitByFirst does not return as exactly two parts are skipped.
                    if (keyValue.Length != 2)
                    {
                        continue;
                    }

                    var key = keyValue[0].Trim();
                    var value = keyValue[1].Trim();
                    this.AddGroup(groupName);
                    // Dictionary.Add throws on a duplicate key, and because keys ignore case,
                    // "Volume" and "volume" count as duplicates; the catch then returns false.
                    this.entries.Add(this.MakeKey(groupName, key), value);
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Could not load configuration file '{this.fileName}'");
                return false;
            }
        }

        private String MakeKey(String groupName, String entryName) => groupName + GroupKeySeparator + entryName;

        private void AddGroup(String groupName)
        {
            // Matching ignores case, so "audio" after "Audio" is not added again.
            if (!this.groups.Exists(g => String.Equals(g, groupName, StringComparison.OrdinalIgnoreCase)))
            {
                this.groups.Add(groupName);
            }
        }
    }
}
