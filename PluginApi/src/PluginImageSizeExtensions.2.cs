/*
 * Maps PluginImageSize values to library folder names, pixel sizes and button dimensions, and
 * picks a default size for each DeviceType. The three named sizes have fixed results. Any other
 * value falls back to the "90x90" folder and uses its own integer value for sizes.
 */
namespace Zalbevan
{
    using System;

    public static class PluginImageSizeExtensions
    {
        public static String GetFolderName(this PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                case PluginImageSize.Width50:   return "50x50";
                case PluginImageSize.Width60:   return "60x60";
                case PluginImageSize.Width90:   return "90x90";
                // None and any custom value share the 90x90 folder.
                default:                        return "90x90";
            }
        }

        public static PluginImageSize GetImageSize(this String imageSizeString) => imageSizeString.GetEnumValue(PluginImageSize.None);

        public static Int32 GetSize(this PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                case PluginImageSize.Width60: return 60;
                case PluginImageSize.Width50: return 50;
                case PluginImageSize.Width90: return 90;
                // Other values return their integer value, so a value cast from 120 returns 120.
                default: return (Int32)imageSize;
            }
        }

        public static Int32 GetWidth(this PluginImageSize imageSize) => imageSize.GetSize();

        public static Int32 GetHeight(this PluginImageSize imageSize) => imageSize.GetSize();

        /// <summary>
        /// True whenever the size is below 300. This covers the three named sizes (50, 60, 90) and
        /// any smaller integer value.
        /// </summary>
        public static Boolean IsPredefined(this PluginImageSize imageSize) => imageSize.GetSize() < 300;

        /// <summary>
        /// MuteBox gets Width90, DialPad gets None, and every other device type gets Width50.
        /// </summary>
        public static PluginImageSize GetDefaultPluginImageSize(this DeviceType deviceType)
        {
            if (deviceType == DeviceType.MuteBox)
            {
                return PluginImageSize.Width90;
            }

            if (deviceType == DeviceType.DialPad)
            {
                return PluginImageSize.None;
            }

            return PluginImageSize.Width50;
        }

        public static Int32 GetButtonWidth(this PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                // Width50 buttons are 52 by 52, Width60 buttons are 60 wide by 52 high, Width90
                // buttons are 90 by 90, and other values use their integer for both sides.
                case PluginImageSize.Width50:
                    return 52;

                case PluginImageSize.Width60:
                    return 60;

                case PluginImageSize.Width90:
                    return 90;
            }

            return (Int32)imageSize;
        }

        public static Int32 GetButtonHeight(this PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                case PluginImageSize.Width50:
                    return 52;

                case PluginImageSize.Width60:
                    return 52;

                case PluginImageSize.Width90:
                    return 90;
            }

            return (Int32)imageSize;
        }
    }
}
