/*
 * Null-tolerant helpers over a plugin's mode tree, supported devices and localization. Mode
 * helpers read the top-level Modes array and descend only one level into sub-modes. A null plugin
 * yields an empty array, false, or the untranslated text.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class PluginExtensions
    {
        /// <summary>
        /// Returns the first mode whose name matches case-insensitively through HasName; a null
        /// array or no match gives null, and duplicate names resolve to the earliest.
        /// </summary>
        public static PluginMode ByName(this PluginMode[] modes, String name) => modes?.FirstOrDefault(mode => mode.HasName(name));

        public static PluginMode[] GetFlatModes(this Plugin plugin)
        {
            var result = new List<PluginMode>();

            if (plugin?.Modes is not null)
            {
                for (var i = 0; i < plugin.Modes.Length; i++)
                {
                    var item = plugin.Modes[i];

                    // A parent with sub-modes is listed only when customizable, followed by its
                    // sub-modes in order; e.g. Modes [A(A1,A2), B] gives [A, A1, A2, B], or [A1,
                    // A2, B] if A is not customizable.
                    if (item.HasSubModes)
                    {
                        if (item.IsCustomizable)
                        {
                            result.Add(item);
                        }

                        var subModes = item.GetSubModes();

                        for (var j = 0; j < subModes.Length; j++)
                        {
                            var subMode = subModes[j];
                            result.Add(subMode);
                        }
                    }
                    else
                    {
                        result.Add(item);
                    }
                }
            }

            return result.ToArray();
        }

        public static Boolean HasOnlyOneMode(this Plugin plugin)
        {
            if (plugin?.Modes is not null)
            {
                // A lone top-level mode with sub-modes counts as one only if it has exactly one
                // sub-mode; one parent with two children returns false.
                if (plugin.Modes.Length == 1 && plugin.Modes[0].HasSubModes)
                {
                    return plugin.Modes[0].GetSubModes().Length == 1;
                }

                return plugin.Modes.Length == 1;
            }

            return false;
        }

        public static Boolean IsDeviceSupported(this Plugin plugin, DeviceType deviceType)
        {
            if (plugin is not null)
            {
                // Requires every bit of deviceType to be set in SupportedDevices, so a zero
                // deviceType always returns true.
                return deviceType == (plugin.SupportedDevices & deviceType);
            }

            return false;
        }

        public static Boolean TryLocalizeString(this Plugin plugin, String originalString, out String translatedString)
        {
            translatedString = null;

            // Null or empty text, or a plugin without Localization, returns false with a null
            // output and skips the lookup.
            if (String.IsNullOrEmpty(originalString) is false && plugin?.Localization is not null)
            {
                return plugin.Localization.TryGetString(originalString, out translatedString);
            }

            return false;
        }

        public static String LocalizeString(this Plugin plugin, String originalString) => plugin.TryLocalizeString(originalString, out var translatedString) ? translatedString : originalString;
    }
}
