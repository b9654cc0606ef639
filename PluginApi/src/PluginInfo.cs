/*
 * Mutable metadata describing a plugin: names, descriptive text, icons at four sizes and three
 * colour values. Every member except Icon is settable, so callers can fill it through any
 * constructor or by assignment later.
 */
namespace Zalbevan
{
    using System;

    public class PluginInfo
    {
        public String Name { get; set; }

        public String OriginalName { get; set; }

        public String DisplayName { get; set; }

        public String Description { get; set; }

        public String Author { get; set; }

        public String Copyright { get; set; }

        public String Version { get; set; }

        public String Homepage { get; set; }

        public BitmapImage Icon16x16 { get; set; }

        public BitmapImage Icon32x32 { get; set; }

        public BitmapImage Icon48x48 { get; set; }

        public BitmapImage Icon256x256 { get; set; }

        /// <summary>
        /// Picks the largest icon that is set, trying 256, 48, 32 then 16; with only the 32x32 icon
        /// assigned it returns that one, and null when none is set.
        /// </summary>
        public BitmapImage Icon => this.Icon256x256 ?? this.Icon48x48 ?? this.Icon32x32 ?? this.Icon16x16;

        public UInt32 BackgroundColor { get; set; } = 0x1E1E1E;

        public UInt32 ForegroundColor { get; set; } = 0xFFFFFFFF;

        public UInt32 TextColor { get; set; } = 0xFFFFFFFF;

        public PluginInfo()
        {
        }

        public PluginInfo(String name, String displayName)
        {
            this.Name = name;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// Sets the two names through the two-argument constructor first, then the descriptive
        /// fields.
        /// </summary>
        public PluginInfo(String name, String displayName, String description, String author, String copyright, String version, String homepage)
            : this(name, displayName)
        {
            this.Description = description;
            this.Author = author;
            this.Copyright = copyright;
            this.Version = version;
            this.Homepage = homepage;
        }

        /// <summary>
        /// Copies names, descriptive text and the four icons from another instance; OriginalName
        /// and the three colours are not copied and keep their defaults.
        /// </summary>
        public PluginInfo(PluginInfo pluginInfo)
        {
            pluginInfo.CheckNullArgument(nameof(pluginInfo));
            this.Name = pluginInfo.Name;
            this.DisplayName = pluginInfo.DisplayName;
            this.Description = pluginInfo.Description;
            this.Author = pluginInfo.Author;
            this.Copyright = pluginInfo.Copyright;
            this.Version = pluginInfo.Version;
            this.Homepage = pluginInfo.Homepage;
            this.Icon16x16 = pluginInfo.Icon16x16;
            this.Icon32x32 = pluginInfo.Icon32x32;
            this.Icon48x48 = pluginInfo.Icon48x48;
            this.Icon256x256 = pluginInfo.Icon256x256;
        }
    }
}
