/*
 * Locates the resources of a plugin package on disk and loads action images and profile files from
 * it. Init records the package directory and resolves each known subdirectory, keeping it only if
 * it exists, so later lookups first check for null. Icon lookups try the action icons directory
 * with progressively fewer name parts, then fall back to the action symbols directory. The bitmap
 * methods decode whatever bytes those lookups return. Profile lookups search the profiles
 * directory for a device-specific file name before a generic one, and errors during file searches
 * are caught and traced instead of thrown.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class PluginPackage
    {
        public const String PluginMetadataDirectoryName = "metadata";
        public const String ActionIconTemplatesDirectoryName = "icontemplates";
        public const String ActionIconsDirectoryName = "actionicons";
        public const String ActionSymbolsDirectoryName = "actionsymbols";
        public const String ProfilesDirectoryName = "profiles";
        public const String LocalizationDirectoryName = "localization";

        public Boolean IsPluginPackageSigned { get; private set; } = false;

        public String PluginPackageDirectoryPath { get; private set; } = null;

        public String PluginMetadataDirectoryPath { get; private set; } = null;

        public String ActionIconTemplatesDirectoryPath { get; private set; } = null;

        public DirectoryInfo ActionIconsDirectoryInfo { get; private set; } = null;

        public DirectoryInfo ActionSymbolsDirectoryInfo { get; private set; } = null;

        public DirectoryInfo LocalizationDirectoryInfo { get; private set; } = null;

        /// <summary>
        /// With a null or empty path, every derived path stays null and later lookups find nothing.
        /// Otherwise each subdirectory property is set to the combined path and reset to null if
        /// the directory is missing, so the trace line shows an empty value for a missing one.
        /// </summary>
        private void Init(String packageDirectoryPath)
        {
            this.PluginPackageDirectoryPath = packageDirectoryPath;
            Tracer.Trace("SelfUpdate: Creating plugin package for directory " + this.PluginPackageDirectoryPath + ".");
            if (String.IsNullOrEmpty(this.PluginPackageDirectoryPath))
            {
                return;
            }

            this.PluginMetadataDirectoryPath = Path.Combine(this.PluginPackageDirectoryPath, PluginMetadataDirectoryName);
            if (!IoHelpers.DirectoryExists(this.PluginMetadataDirectoryPath))
            {
                this.PluginMetadataDirectoryPath = null;
            }
            Tracer.Trace("SelfUpdate: Plugin package metadata directory is " + this.PluginMetadataDirectoryPath + ".");

            this.ActionIconTemplatesDirectoryPath = Path.Combine(this.PluginPackageDirectoryPath, ActionIconTemplatesDirectoryName);
            if (!IoHelpers.DirectoryExists(this.ActionIconTemplatesDirectoryPath))
            {
                this.ActionIconTemplatesDirectoryPath = null;
            }
            Tracer.Trace("SelfUpdate: Plugin package action icon templates directory is " + this.ActionIconTemplatesDirectoryPath + ".");

            this.ActionIconsDirectoryInfo = new DirectoryInfo(Path.Combine(this.PluginPackageDirectoryPath, ActionIconsDirectoryName));
            if (!this.ActionIconsDirectoryInfo.Exists)
            {
                this.ActionIconsDirectoryInfo = null;
            }
            Tracer.Trace("SelfUpdate: Action icon directory is " + this.ActionIconsDirectoryInfo?.FullName + ".");

            this.ActionSymbolsDirectoryInfo = new DirectoryInfo(Path.Combine(this.PluginPackageDirectoryPath, ActionSymbolsDirectoryName));
            if (!this.ActionSymbolsDirectoryInfo.Exists)
            {
                this.ActionSymbolsDirectoryInfo = null;
            }
            Tracer.Trace("SelfUpdate: Action symbol directory is " + this.ActionSymbolsDirectoryInfo?.FullName + ".");

            this.LocalizationDirectoryInfo = new DirectoryInfo(Path.Combine(this.PluginPackageDirectoryPath, LocalizationDirectoryName));
            if (!this.LocalizationDirectoryInfo.Exists)
            {
                this.LocalizationDirectoryInfo = null;
            }
            Tracer.Trace("SelfUpdate: Action localization directory is " + this.LocalizationDirectoryInfo?.FullName + ".");
        }

        /// <summary>
        /// Returns null when the file name is empty, the icons directory is missing, the read
        /// yields null, or the bytes fail to decode as a bitmap.
        /// </summary>
        public BitmapImage GetActionIcon(String fileName)
        {
            var actionIconBytes = this.GetActionIconBytes(fileName);
            if (actionIconBytes != null && (BitmapImage.TryCreateFromArray(actionIconBytes, out var actionIcon)))
            {
                return actionIcon;
            }
            return null;
        }

        public BitmapImage GetActionIcon(ActionString actionString)
        {
            if (!this.TryGetActionIcon(actionString, out var actionIcon))
            {
                return null;
            }

            return actionIcon;
        }

        /// <summary>
        /// Unlike the file-name overload, this goes through TryGetActionIconBytes, so it can fall
        /// back to the symbols directory. actionIcon is null whenever false is returned.
        /// </summary>
        public Boolean TryGetActionIcon(ActionString actionString, out BitmapImage actionIcon)
        {
            actionIcon = null;
            if (this.TryGetActionIconBytes(actionString, out var actionIconBytes))
            {
                return BitmapImage.TryCreateFromArray(actionIconBytes, out actionIcon);
            }
            return false;
        }

        /// <summary>
        /// Reads the named file directly under the icons directory, without the name-part fallbacks
        /// or the symbol lookup of the ActionString overloads.
        /// </summary>
        public Byte[] GetActionIconBytes(String fileName)
        {
            if ((this.ActionIconsDirectoryInfo != null) && !String.IsNullOrEmpty(fileName))
            {
                return IoHelpers.ReadBinaryFile(Path.Combine(this.ActionIconsDirectoryInfo.FullName, fileName));
            }

            return null;
        }

        public Byte[] GetActionIconBytes(ActionString actionString)
        {
            if (!this.TryGetActionIconBytes(actionString, out var actionIconBytes))
            {
                return null;
            }

            return actionIconBytes;
        }

        /// <summary>
        /// Search order is the icons directory first, trying name with parameter and state, then
        /// name with parameter, then name alone. If none of these is found, or the icons directory
        /// is absent, the symbols directory is tried. A null actionString returns false without
        /// touching the disk.
        /// </summary>
        public Boolean TryGetActionIconBytes(ActionString actionString, out Byte[] actionIconBytes)
        {
            if (actionString != null)
            {
                if (this.ActionIconsDirectoryInfo != null && this.TryGetActionIconBytesFromDirectory(actionString, out actionIconBytes))
                {
                    return true;
                }

                return this.TryGetActionSymbolBytes(actionString.ActionName, actionString.ActionParameter, out actionIconBytes);
            }

            actionIconBytes = null;
            return false;
        }

        public Boolean TryGetActionSymbolBitmap(String actionName, String actionParameter, out BitmapImage actionSymbolBitmap)
        {
            actionSymbolBitmap = null;
            if (this.TryGetActionSymbolBytes(actionName, actionParameter, out var actionSymbolBytes))
            {
                return BitmapImage.TryCreateFromArray(actionSymbolBytes, out actionSymbolBitmap);
            }
            return false;
        }

        /// <summary>
        /// A missing symbols directory or an empty action name returns false at once. With a
        /// non-empty parameter, a symbol named from action and parameter via CombinedString is
        /// tried first. Otherwise, or if that is absent, a symbol named after the action alone is
        /// used.
        /// </summary>
        public Boolean TryGetActionSymbolBytes(String actionName, String actionParameter, out Byte[] actionSymbolBytes)
        {
            actionSymbolBytes = null;
            if ((this.ActionSymbolsDirectoryInfo == null) || String.IsNullOrEmpty(actionName))
            {
                return false;
            }

            if (!String.IsNullOrEmpty(actionParameter))
            {
                var symbolName = CombinedString.GetString(actionName, actionParameter);
                if (this.TryGetActionSymbolBytesFromDirectory(symbolName, actionName, actionParameter, out actionSymbolBytes))
                {
                    return true;
                }
            }

            return this.TryGetActionSymbolBytesFromDirectory(actionName, actionName, actionParameter, out actionSymbolBytes);
        }

        public String FindDefaultProfileFilePath(DeviceType deviceType) => this.FindProfileFilePath(deviceType, CommonStrings.DefaultProfileFileName);

        /// <summary>
        /// Returns the full path of the first candidate name from EnumerateProfileFileNames that
        /// exists in the profiles subdirectory, or null when none exists. Any exception is traced
        /// as a warning and also yields null; for example, Path.Combine throws if the package path
        /// was left null.
        /// </summary>
        public String FindProfileFilePath(DeviceType deviceType, String templateName)
        {
            String profileFilePath = null;
            try
            {
                var profileFilesDirectoryInfo = new DirectoryInfo(Path.Combine(this.PluginPackageDirectoryPath, ProfilesDirectoryName));
                if (profileFilesDirectoryInfo.Exists)
                {
                    // Candidates arrive device-specific first, so a file for the exact device type
                    // wins over the generic one, and the loop stops at the first hit.
                    foreach (var profileFileName in EnumerateProfileFileNames(deviceType, templateName))
                    {
                        if (profileFilesDirectoryInfo.TryGetFileInfo(profileFileName, out var profileFileInfo))
                        {
                            profileFilePath = profileFileInfo.FullName;
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Tracer.Warning(exc, $"Failed to find profile file for templateName '{templateName}' and deviceType '{deviceType}'.");
            }
            return profileFilePath;
        }

        /// <summary>
        /// Lazily yields two candidate names: template plus device type number plus extension, then
        /// template plus extension. A null template falls back to the default profile name. For
        /// device type number 50 the first name is built with 27 instead, so both types resolve to
        /// the same file. The extension depends on whether the process runs on Windows.
        /// </summary>
        public static IEnumerable<String> EnumerateProfileFileNames(DeviceType deviceType, String templateName)
        {
            if (templateName == null)
            {
                templateName = CommonStrings.DefaultProfileFileName;
            }

            var deviceTypeNumber = deviceType.GetDeviceTypeNumber();
            if (deviceTypeNumber == 50)
            {
                deviceTypeNumber = 27;
            }
            var extension = Helpers.IsWindows() ? CommonStrings.xmlExtension : CommonStrings.yamlExtension;
            yield return $"{templateName}{deviceTypeNumber}{extension}";
            yield return $"{templateName}{extension}";
        }

        //--------------------------------------------------

        private Boolean TryGetActionIconBytesFromDirectory(ActionString actionString, out Byte[] actionIconBytes)
        {
            // Three attempts run from most to least specific: first with state, then without
            // state, then without parameter and state.
            if (this.TryGetActionIconBytesFromDirectory(actionString.ActionName, actionString.ActionParameter, actionString.ActionState, out actionIconBytes))
            {
                return true;
            }
            if (this.TryGetActionIconBytesFromDirectory(actionString.ActionName, actionString.ActionParameter, null, out actionIconBytes))
            {
                return true;
            }
            return this.TryGetActionIconBytesFromDirectory(actionString.ActionName, null, null, out actionIconBytes);
        }

        private Boolean TryGetActionIconBytesFromDirectory(String actionName, String actionParameter, String actionState, out Byte[] actionIconBytes)
        {
            actionIconBytes = null;
            try
            {
                // The file name is built from the given parts through CombinedString, then passed
                // through ReplaceInvalidFileNameChars before it becomes a search pattern.
                var actionIconNameWithoutExtension = CombinedString.GetString(actionName, actionParameter, actionState);
                actionIconNameWithoutExtension = IoHelpers.ReplaceInvalidFileNameChars(actionIconNameWithoutExtension, null);

                // The pattern name.* matches the name with any extension, and AllDirectories
                // extends the search into every subfolder of the icons directory. Success is
                // judged only by whether a read left non-null bytes.
                foreach (var actionIconFileInfo in this.ActionIconsDirectoryInfo.EnumerateFiles(actionIconNameWithoutExtension + ".*", SearchOption.AllDirectories))
                {
                    actionIconBytes = IoHelpers.ReadBinaryFile(actionIconFileInfo.FullName);
                }
            }
            catch (Exception exc)
            {
                // Enumeration or read failures are logged as errors and reported as not found, so
                // the caller moves on to its next fallback.
                Tracer.Error(exc, $"Failed to load action icon for actionName '{actionName}', actionParameter '{actionParameter}' and actionState '{actionState}'.");
            }

            return (actionIconBytes != null);
        }

        private Boolean TryGetActionSymbolBytesFromDirectory(String symbolName, String actionName, String actionParameter, out Byte[] symbolBytes)
        {
            symbolBytes = null;
            try
            {
                // This is the same lookup as for icons, but rooted in the symbols directory.
                // symbolName is either the action name alone or the action combined with its
                // parameter.
                symbolName = IoHelpers.ReplaceInvalidFileNameChars(symbolName, null);

                foreach (var symbolFileInfo in this.ActionSymbolsDirectoryInfo.EnumerateFiles(symbolName + ".*", SearchOption.AllDirectories))
                {
                    symbolBytes = IoHelpers.ReadBinaryFile(symbolFileInfo.FullName);
                }

            }
            catch (Exception exc)
            {
                Tracer.Error(exc, $"Failed to load action symbol for actionName '{actionName}' and actionParameter '{actionParameter}'.");
            }

            return (symbolBytes != null);
        }
    }
}
