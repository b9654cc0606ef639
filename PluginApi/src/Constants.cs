namespace Zalbevan
{
    using System;

    /// <summary>
    /// Reserved action names, the preference-key format, and the names and values used to find and
    /// recolour the colours of SVG images.
    /// </summary>
    public static class Constants
    {
        // Actions

        /// <summary>Separates the looked-up part of an action parameter from the rest ("a|b" looks up "a").</summary>
        public const Char ActionParameterSeparatorChar = '|';

        /// <summary>Name of the action that selects one of the plugin's command folders by its parameter.</summary>
        public const String CommandFolderName = "CommandFolder";

        /// <summary>Name of the plugin-information action every button list ends with.</summary>
        public const String PluginActionName = "PluginInformation";

        /// <summary>Name of the "no action" action; the same name as the generic one.</summary>
        public const String NoActionName = GenericActionNames.NoAction;

        // Preferences

        /// <summary>Start of every plugin setting name that stores a preference value.</summary>
        public const String PluginPreferencePrefix = "Preference.";

        /// <summary>Separates the preference name from the setting name in a setting name.</summary>
        public const String PluginPreferenceDelimiter = ".";

        /// <summary>
        /// A preference name is letters, digits, '_' and '-' only, so it never holds the delimiter.
        /// </summary>
        public const String PluginSettingsNameRegexValidation = @"^[A-Za-z0-9_\-]+$";

        // Vector images

        /// <summary>Quality passed to the PNG encoder when a vector image is rendered.</summary>
        public const Int32 PngEncoderQuality = 100;

        /// <summary>Local name of the root element of an SVG document.</summary>
        public const String SvgTagName = "svg";

        /// <summary>Local name of the element that holds a style sheet.</summary>
        public const String StyleTagName = "style";

        /// <summary>Name of the attribute that holds inline styles.</summary>
        public const String StyleAttributeName = "style";

        /// <summary>
        /// Finds the "name: value" pairs of a style sheet: group 1 is the name, group 2 the value (up
        /// to ';', a brace or the line end).
        /// </summary>
        public const String StyleTagMatchRegexPattern = @"([\w-]+)\s*:\s*([^;{}\r\n]+)";

        /// <summary>Attribute set on the root element to colour an image that names no colour.</summary>
        public const String ForegroundAttributeName = "fill";

        /// <summary>Name of the width attribute of the root element.</summary>
        public const String ImageWidthAttributeName = "width";

        /// <summary>Name of the height attribute of the root element.</summary>
        public const String ImageHeightAttributeName = "height";

        /// <summary>Separates the entries of an inline style.</summary>
        public const String AttributeSeparator = ";";

        /// <summary>Separates the entries of an inline style, as a character.</summary>
        public const Char AttributeSeparatorCharacter = ';';

        /// <summary>The value that names no colour.</summary>
        public const String NoneValue = "none";

        /// <summary>
        /// Colour property that only style sheets are searched for: the current colour that "currentColor"
        /// refers to.
        /// </summary>
        public const String Transparent = "color";

        /// <summary>Colour property of the shape interiors: searched in attributes, inline styles and style sheets.</summary>
        public const String WhiteHex = "fill";

        /// <summary>Colour property of the shape outlines: searched in attributes, inline styles and style sheets.</summary>
        public const String BlackHex = "stroke";
    }
}
