/*
 * Maps image size values to the folder names used inside libraries, to pixel sizes, to per-device
 * defaults and to button dimensions.
 */
namespace Zalbevan
{
    using System;

    public static class PluginImageSizeExtensions
    {
        /// <summary>
        /// The folder name is the prefix under which images of that size are hashed in a library.
        /// Any value not listed, including custom sizes, falls through to images60.
        /// </summary>
        public static String GetFolderName(this PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                case PluginImageSize.Width20x20:
                    return "images20";

                case PluginImageSize.Width40x40:
                    return "images40";

                case PluginImageSize.Width60x60:
                default:
                    return "images60";
            }
        }

        public static PluginImageSize GetImageSize(this String imageSizeString) => imageSizeString.GetEnumValue(default(PluginImageSize));

        /// <summary>
        /// The named sizes give 20, 40 or 60, and any other value is taken as its own pixel size,
        /// e.g. a value cast from 80 returns 80.
        /// </summary>
        public static Int32 GetSize(this PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                case PluginImageSize.Width20x20:
                    return 20;

                case PluginImageSize.Width40x40:
                    return 40;

                case PluginImageSize.Width60x60:
                    return 60;

                default:
                    return (Int32)imageSize;
            }
        }

        public static Int32 GetWidth(this PluginImageSize imageSize) => imageSize.GetSize();

        public static Int32 GetHeight(this PluginImageSize imageSize) => imageSize.GetSize();

        /// <summary>
        /// True for the three named sizes and for any custom value up to 60, so a custom 48 counts
        /// as predefined.
        /// </summary>
        public static Boolean IsPredefined(this PluginImageSize imageSize) => imageSize.GetSize() <= 60;

        /// <summary>
        /// Device types not listed fall back to 20x20, and Zalbevan2 gets the enum's zero value.
        /// </summary>
        public static PluginImageSize GetDefaultPluginImageSize(this DeviceType deviceType)
        {
            switch (deviceType)
            {
                case DeviceType.ZalbevanCt:
                    return PluginImageSize.Width60x60;

                case DeviceType.Zalbevan2:
                    return default(PluginImageSize);

                default:
                    return PluginImageSize.Width20x20;
            }
        }

        /// <summary>
        /// For the 20 and 40 sizes the button is larger than the icon, 90 and 105 wide. Custom
        /// sizes use their numeric value, so 80 gives an 80-wide button.
        /// </summary>
        public static Int32 GetButtonWidth(this PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                case PluginImageSize.Width20x20:
                    return 90;

                case PluginImageSize.Width40x40:
                    return 105;

                case PluginImageSize.Width60x60:
                    return 60;

                default:
                    return (Int32)imageSize;
            }
        }

        public static Int32 GetButtonHeight(this PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                case PluginImageSize.Width20x20:
                    return 90;

                case PluginImageSize.Width40x40:
                    return 90;

                case PluginImageSize.Width60x60:
                    return 60;

                default:
                    return (Int32)imageSize;
            }
        }
    }
}
