/*
 * Holds shared names for plugin display, file names and assembly and process identification, and
 * builds display names for reset commands. The values are static readonly fields, so they are read
 * at run time rather than copied into calling assemblies as constants would be; only the action
 * names GenericActions switches on are const, because case labels need constants.
 */
namespace Zalbevan
{
    /// <summary>
    /// Common strings.
    /// </summary>
    public static class CommonStrings
    {
        /// <summary>Generic name when the plugin namespace does not contain ".Plugin.".</summary>
        public static readonly string GenericPluginName = "Plugin";

        /// <summary>Name of the default image library file name. Value: "CommonImages.bin".</summary>
        public static readonly string DefaultImageLibraryName = "CommonImages.bin";

        /// <summary>Display name prefix for reset commands for other commands. Value: "Reset: ".</summary>
        public static readonly string ResetPrefix = "Reset: ";

        /// <summary>Display name for a top display group without commands. Value: "(General)".</summary>
        public static readonly string EmptyGroupDisplayName = "(General)";

        /// <summary>Sub-group separator used when displaying sub groups. Value: ": ".</summary>
        public static readonly string SubgroupSeparator = ": ";

        /// <summary>Service process name. Value: "Zalbevan".</summary>
        public static readonly string ZalbevanProcessName = "Zalbevan";

        /// <summary>Service macOS bundle identifier. Value: "squid.Zalbevan".</summary>
        public static readonly string ZalbevanBundleIdentifier = "squid.Zalbevan";

        /// <summary>PluginApi AssemblyName. Value: "PluginApi".</summary>
        public static readonly string PluginApiAssemblyName = "PluginApi";

        /// <summary>ZalbevanService AssemblyName. Value: "ZalbevanService".</summary>
        public static readonly string ZalbevanServiceAssemblyName = "ZalbevanService";

        /// <summary>ZalbevanShared AssemblyName. Value: "ZalbevanShared".</summary>
        public static readonly string ZalbevanSharedAssemblyName = "ZalbevanShared";

        /// <summary>Profile file name. Value: "ZalbevanProfile.lpc".</summary>
        public static readonly string DefaultProfileFileName = "ZalbevanProfile.lpc";

        // Group and sub-group names of the built-in generic actions.
        /// <summary>Group name and description of built-in actions that have none. Value: "".</summary>
        public static readonly string EmptyGroupName = "";

        /// <summary>Group of the general built-in actions. Value: "Actions".</summary>
        public static readonly string ActionsGroupName = "Actions";

        /// <summary>Group of built-in adjustments that drive other devices. Value: "Adjustments".</summary>
        public static readonly string AdjustmentsGroupName = "Adjustments";

        /// <summary>Group of the built-in actions that work on applications. Value: "Applications".</summary>
        public static readonly string ApplicationsGroupName = "Applications";

        /// <summary>Group, and display name, of the audio actions. Value: "Audio".</summary>
        public static readonly string AudioGroupName = "Audio";

        /// <summary>Sub-group of the general desktop commands. Value: "Commands".</summary>
        public static readonly string CommandsGroupName = "Commands";

        /// <summary>Group of the desktop commands; its sub-groups follow SubgroupSeparator. Value: "Desktop".</summary>
        public static readonly string DesktopGroupName = "Desktop";

        /// <summary>Group of the actions that act on the device itself. Value: "Device".</summary>
        public static readonly string DeviceGroupName = "Device";

        /// <summary>Group of the actions that show system and device information. Value: "Device information".</summary>
        public static readonly string DevicesInfoGroupName = "Device information";

        /// <summary>Desktop sub-group of the keyboard commands. Value: "Keyboard".</summary>
        public static readonly string KeyboardCommandsSubgroupName = "Keyboard";

        /// <summary>Group of the lighting actions. Value: "Lights".</summary>
        public static readonly string LightsGroupName = "Lights";

        /// <summary>Desktop sub-group of the media commands. Value: "Media".</summary>
        public static readonly string MediaCommandsSubgroupName = "Media";

        /// <summary>Desktop sub-group of the mouse and window commands. Value: "Mouse".</summary>
        public static readonly string MouseCommandsSubgroupName = "Mouse";

        /// <summary>Group of the mute actions. Value: "Mute".</summary>
        public static readonly string MuteGroupName = "Mute";

        /// <summary>Group of the navigation actions. Value: "Navigation".</summary>
        public static readonly string NavigationGroupName = "Navigation";

        /// <summary>Group of the folder and page actions. Value: "Pages".</summary>
        public static readonly string PagesGroupName = "Pages";

        /// <summary>Group of the actions offered as a preview. Value: "Preview".</summary>
        public static readonly string PreviewGroupName = "Preview";

        /// <summary>Desktop sub-group of the special commands. Value: "Special".</summary>
        public static readonly string SpecialCommandsSubgroupName = "Special";

        /// <summary>Group, and display name, of the volume actions. Value: "Volume".</summary>
        public static readonly string VolumeGroupName = "Volume";

        /// <summary>Group of the widget actions. Value: "Widgets".</summary>
        public static readonly string WidgetsGroupName = "Widgets";

        // Built-in generic actions. GenericActions.GetActionParameters switches on the names marked const, so those must stay const.
        /// <summary>Name of the command that adjusts the volume and toggles mute. Value: "AdjustVolumeToggleMute".</summary>
        public const string AdjustVolumeToggleMuteCommand = "AdjustVolumeToggleMute";

        /// <summary>Display name of AdjustVolumeToggleMuteCommand. Value: "Volume and mute".</summary>
        public static readonly string AdjustVolumeToggleMuteCommandDisplayName = "Volume and mute";

        /// <summary>Parameter of AdjustVolumeToggleMuteCommand: volume step in percent. Value: "1".</summary>
        public static readonly string AdjustVolumeParameter1 = "1";

        /// <summary>Display name of AdjustVolumeParameter1. Value: "1% steps".</summary>
        public static readonly string AdjustVolumeParameter1DisplayName = "1% steps";

        /// <summary>Parameter of AdjustVolumeToggleMuteCommand: volume step in percent. Value: "2".</summary>
        public static readonly string AdjustVolumeParameter2 = "2";

        /// <summary>Display name of AdjustVolumeParameter2. Value: "2% steps".</summary>
        public static readonly string AdjustVolumeParameter2DisplayName = "2% steps";

        /// <summary>Parameter of AdjustVolumeToggleMuteCommand: volume step in percent. Value: "5".</summary>
        public static readonly string AdjustVolumeParameter3 = "5";

        /// <summary>Display name of AdjustVolumeParameter3. Value: "5% steps".</summary>
        public static readonly string AdjustVolumeParameter3DisplayName = "5% steps";

        /// <summary>Parameter of AdjustVolumeToggleMuteCommand: volume step in percent. Value: "10".</summary>
        public static readonly string AdjustVolumeParameter4 = "10";

        /// <summary>Display name of AdjustVolumeParameter4. Value: "10% steps".</summary>
        public static readonly string AdjustVolumeParameter4DisplayName = "10% steps";

        /// <summary>Parameter of AdjustVolumeToggleMuteCommand: volume step in percent. Value: "20".</summary>
        public static readonly string AdjustVolumeParameter5 = "20";

        /// <summary>Display name of AdjustVolumeParameter5. Value: "20% steps".</summary>
        public static readonly string AdjustVolumeParameter5DisplayName = "20% steps";

        /// <summary>Name of the command that opens an application; its parameter is the plugin name. Value: "OpenApplication".</summary>
        public const string OpenApplicationCommand = "OpenApplication";

        /// <summary>Display name of OpenApplicationCommand. Value: "Open application".</summary>
        public static readonly string OpenApplicationCommandDisplayName = "Open application";

        /// <summary>Description of the OpenApplicationCommand parameter. Value: "The application to open".</summary>
        public static readonly string OpenApplicationCommandParameterDescription = "The application to open";

        /// <summary>Put before a plugin display name to form an OpenApplicationCommand parameter display name. Value: "Open ".</summary>
        public static readonly string OpenPrefix = "Open ";

        /// <summary>Name of the command that shows a text chosen in the profile. Value: "SelectTextInfo".</summary>
        public const string SelectTextInfoCommand = "SelectTextInfo";

        /// <summary>Display name of SelectTextInfoCommand. Value: "Show text".</summary>
        public static readonly string SelectTextInfoCommandDisplayName = "Show text";

        /// <summary>Description of the text parameter of SelectTextInfoCommand and PowerEmptyGroup. Value: "The text to show".</summary>
        public static readonly string SelectTextInfoCommandParameterDescription = "The text to show";

        /// <summary>Name of the command that shows the desktop. Value: "GoToDesktop".</summary>
        public const string GotoDesktopCommand = "GoToDesktop";

        /// <summary>Display name of GotoDesktopCommand. Value: "Go to desktop".</summary>
        public static readonly string GotoDesktopCommandDisplayName = "Go to desktop";

        /// <summary>Name of the command that types a text. Value: "TypeText".</summary>
        public const string TypeTextCommand = "TypeText";

        /// <summary>Display name of TypeTextCommand. Value: "Type text".</summary>
        public static readonly string TypeTextCommandDescription = "Type text";

        /// <summary>Name of the adjustment that types a text with a pause between characters. Value: "TypeTextWithDelays".</summary>
        public const string TypeTextWithDelaysCommand = "TypeTextWithDelays";

        /// <summary>Display name of TypeTextWithDelaysCommand. Value: "Type text with delays".</summary>
        public static readonly string TypeTextWithDelaysCommandDescription = "Type text with delays";

        /// <summary>Parameter of TypeTextWithDelaysCommand: pause between characters in milliseconds. Value: "0".</summary>
        public static readonly string TypeTextDelayParameter1 = "0";

        /// <summary>Display name of TypeTextDelayParameter1. Value: "No delay".</summary>
        public static readonly string TypeTextDelayParameter1DisplayName = "No delay";

        /// <summary>Description of TypeTextDelayParameter1. Value: "Types the text without pausing between characters".</summary>
        public static readonly string TypeTextDelayParameter1Description = "Types the text without pausing between characters";

        /// <summary>Parameter of TypeTextWithDelaysCommand: pause between characters in milliseconds. Value: "10".</summary>
        public static readonly string TypeTextDelayParameter2 = "10";

        /// <summary>Display name of TypeTextDelayParameter2. Value: "10 ms".</summary>
        public static readonly string TypeTextDelayParameter2DisplayName = "10 ms";

        /// <summary>Description of TypeTextDelayParameter2. Value: "Pauses 10 milliseconds between characters".</summary>
        public static readonly string TypeTextDelayParameter2Description = "Pauses 10 milliseconds between characters";

        /// <summary>Parameter of TypeTextWithDelaysCommand: pause between characters in milliseconds. Value: "25".</summary>
        public static readonly string TypeTextDelayParameter3 = "25";

        /// <summary>Display name of TypeTextDelayParameter3. Value: "25 ms".</summary>
        public static readonly string TypeTextDelayParameter3DisplayName = "25 ms";

        /// <summary>Description of TypeTextDelayParameter3. Value: "Pauses 25 milliseconds between characters".</summary>
        public static readonly string TypeTextDelayParameter3Description = "Pauses 25 milliseconds between characters";

        /// <summary>Parameter of TypeTextWithDelaysCommand: pause between characters in milliseconds. Value: "50".</summary>
        public static readonly string TypeTextDelayParameter4 = "50";

        /// <summary>Display name of TypeTextDelayParameter4. Value: "50 ms".</summary>
        public static readonly string TypeTextDelayParameter4DisplayName = "50 ms";

        /// <summary>Description of TypeTextDelayParameter4. Value: "Pauses 50 milliseconds between characters".</summary>
        public static readonly string TypeTextDelayParameter4Description = "Pauses 50 milliseconds between characters";

        /// <summary>Parameter of TypeTextWithDelaysCommand: pause between characters in milliseconds. Value: "100".</summary>
        public static readonly string TypeTextDelayParameter5 = "100";

        /// <summary>Display name of TypeTextDelayParameter5. Value: "100 ms".</summary>
        public static readonly string TypeTextDelayParameter5DisplayName = "100 ms";

        /// <summary>Description of TypeTextDelayParameter5. Value: "Pauses 100 milliseconds between characters".</summary>
        public static readonly string TypeTextDelayParameter5Description = "Pauses 100 milliseconds between characters";

        /// <summary>Name of the command that sends a keyboard shortcut. Value: "KeyboardShortcut".</summary>
        public const string KeyboardShortcutCommand = "KeyboardShortcut";

        /// <summary>Display name of KeyboardShortcutCommand. Value: "Keyboard shortcut".</summary>
        public static readonly string KeyboardShortcutCommandDescription = "Keyboard shortcut";

        /// <summary>Name of the previous-track media action. Value: "PreviousMedia".</summary>
        public const string PreviousMediaCommand = "PreviousMedia";

        /// <summary>Display name of PreviousMediaCommand. Value: "Previous track".</summary>
        public static readonly string PreviousMediaCommandDescription = "Previous track";

        /// <summary>Name of the next-track media action. Value: "NextMedia".</summary>
        public const string NextMediaCommand = "NextMedia";

        /// <summary>Display name of NextMediaCommand. Value: "Next track".</summary>
        public static readonly string NextMediaCommandDescription = "Next track";

        /// <summary>Name of the undo action. Value: "Undo".</summary>
        public const string UndoCommand = "Undo";

        /// <summary>Display name of UndoCommand. Value: "Undo".</summary>
        public static readonly string UndoCommandDescription = "Undo";

        /// <summary>Name of the redo action. Value: "Redo".</summary>
        public const string RedoCommand = "Redo";

        /// <summary>Display name of RedoCommand. Value: "Redo".</summary>
        public static readonly string RedoCommandDescription = "Redo";

        /// <summary>Name of the scroll action. Value: "Scroll".</summary>
        public const string ScrollCommand = "Scroll";

        /// <summary>Display name of ScrollCommand. Value: "Scroll".</summary>
        public static readonly string ScrollCommandDescription = "Scroll";

        /// <summary>Name of the action that moves the active window. Value: "MoveWindow".</summary>
        public const string MoveWindowCommand = "MoveWindow";

        /// <summary>Display name of MoveWindowCommand. Value: "Move window".</summary>
        public static readonly string MoveWindowCommandDescription = "Move window";

        /// <summary>Name of the action that resizes the active window. Value: "ResizeWindow".</summary>
        public const string ResizeWindowCommand = "ResizeWindow";

        /// <summary>Display name of ResizeWindowCommand. Value: "Resize window".</summary>
        public static readonly string ResizeWindowCommandDescription = "Resize window";

        /// <summary>Name of the action that raises the screen brightness. Value: "BrightnessUp".</summary>
        public const string BrightnessUpCommand = "BrightnessUp";

        /// <summary>Display name of BrightnessUpCommand. Value: "Brightness up".</summary>
        public static readonly string BrightnessUpCommandDescription = "Brightness up";

        /// <summary>Name of the action that lowers the screen brightness. Value: "BrightnessDown".</summary>
        public const string BrightnessDownCommand = "BrightnessDown";

        /// <summary>Display name of BrightnessDownCommand. Value: "Brightness down".</summary>
        public static readonly string BrightnessDownCommandDescription = "Brightness down";

        /// <summary>Name of the action that switches the keyboard lights on or off. Value: "ToggleLights".</summary>
        public const string ToggleLightsCommand = "ToggleLights";

        /// <summary>Display name of ToggleLightsCommand. Value: "Toggle lights".</summary>
        public static readonly string ToggleLightsCommandDescription = "Toggle lights";

        /// <summary>Name of the copy command. Value: "Copy".</summary>
        public const string CopyCommand = "Copy";

        /// <summary>Display name of CopyCommand. Value: "Copy".</summary>
        public static readonly string CopyCommandDescription = "Copy";

        /// <summary>Name of the cut command. Value: "Cut".</summary>
        public const string CutCommand = "Cut";

        /// <summary>Display name of CutCommand. Value: "Cut".</summary>
        public static readonly string CutCommandDescription = "Cut";

        /// <summary>Name of the paste command. Value: "Paste".</summary>
        public const string PasteCommand = "Paste";

        /// <summary>Display name of PasteCommand. Value: "Paste".</summary>
        public static readonly string PasteCommandDescription = "Paste";

        /// <summary>Name of the play/pause media command. Value: "PlayPauseMedia".</summary>
        public const string PlayPauseMediaCommand = "PlayPauseMedia";

        /// <summary>Display name of PlayPauseMediaCommand. Value: "Play or pause".</summary>
        public static readonly string PlayPauseMediaCommandDescription = "Play or pause";

        /// <summary>Name of the command that locks the desktop. Value: "LockDesktop".</summary>
        public const string LockDesktopCommand = "LockDesktop";

        /// <summary>Display name of LockDesktopCommand. Value: "Lock desktop".</summary>
        public static readonly string LockDesktopCommandDisplayName = "Lock desktop";

        /// <summary>Name of the command that navigates the media command bar. Value: "MultimediaBarNavigation".</summary>
        public const string MultimediaCommandBarNavigationCommand = "MultimediaBarNavigation";

        /// <summary>Display name of MultimediaCommandBarNavigationCommand. Value: "Media bar navigation".</summary>
        public static readonly string MultimediaCommandBarNavigationTouchstrip = "Media bar navigation";

        /// <summary>Shortcut parameter: the shortcut with Shift added. Value: "shift".</summary>
        public static readonly string ShortcutVariant1 = "shift";

        /// <summary>Display name suffix of ShortcutVariant1. Value: " (with Shift)".</summary>
        public static readonly string ShortcutVariant1Suffix = " (with Shift)";

        /// <summary>Shortcut parameter: the shortcut with Alt (Option) added. Value: "alt".</summary>
        public static readonly string ShortcutVariant2 = "alt";

        /// <summary>Display name suffix of ShortcutVariant2. Value: " (with Alt/Option)".</summary>
        public static readonly string ShortcutVariant2Suffix = " (with Alt/Option)";

        /// <summary>Shortcut parameter: the shortcut with the primary modifier (Ctrl on Windows, Cmd on macOS) added. Value: "primary".</summary>
        public static readonly string ShortcutVariant3 = "primary";

        /// <summary>Display name suffix of ShortcutVariant3 on Windows. Value: " (with Ctrl)".</summary>
        public static readonly string ShortcutVariant3WindowsSuffix = " (with Ctrl)";

        /// <summary>Display name suffix of ShortcutVariant3 on macOS. Value: " (with Cmd)".</summary>
        public static readonly string ShortcutVariant3MacSuffix = " (with Cmd)";

        /// <summary>Shortcut parameter, macOS only: the shortcut with Control added. Value: "control".</summary>
        public static readonly string ShortcutVariant4 = "control";

        /// <summary>Display name suffix of ShortcutVariant4. Value: " (with Control)".</summary>
        public static readonly string ShortcutVariant4Suffix = " (with Control)";

        /// <summary>Put between an action display name and a parameter display name. Value: " (".</summary>
        public static readonly string ParameterDisplayNameOpening = " (";

        /// <summary>Put after a parameter display name. Value: ")".</summary>
        public static readonly string ParameterDisplayNameClosing = ")";

        /// <summary>Name of the page number dial command. Value: "PageNumberDial".</summary>
        public const string PageNumberDialCommandName = "PageNumberDial";

        /// <summary>Display name of PageNumberDialCommandName. Value: "Page number dial".</summary>
        public static readonly string PageNumberDialCommandDisplayName = "Page number dial";

        /// <summary>Name of the touch page navigation command. Value: "TouchPageNavigate".</summary>
        public static readonly string TouchGrowPageNavigateCommandName = "TouchPageNavigate";

        /// <summary>Display name of TouchGrowPageNavigateCommandName. Value: "Page navigation".</summary>
        public static readonly string TouchGrowPageNavigateCommandDisplayName = "Page navigation";

        /// <summary>Name of the touch back button command. Value: "TouchBackButton".</summary>
        public static readonly string TouchGrowBackButton = "TouchBackButton";

        /// <summary>Display name of TouchGrowBackButton. Value: "Back".</summary>
        public static readonly string TouchGrowBackButtonDescription = "Back";

        /// <summary>Name of the touch home button command. Value: "TouchHomeButton".</summary>
        public static readonly string TouchGrowHomeButton = "TouchHomeButton";

        /// <summary>Display name of TouchGrowHomeButton. Value: "Home".</summary>
        public static readonly string TouchGrowHomeButtonDescription = "Home";

        /// <summary>Name of the adjustment that turns through folders; its reset action resets the folder. Value: "ChangeFolder".</summary>
        public static readonly string ChangeFolderCommandName = "ChangeFolder";

        /// <summary>Display name of ChangeFolderCommandName. Value: "Change folder".</summary>
        public static readonly string ChangeFolderCommandDisplayName = "Change folder";

        /// <summary>Description of ChangeFolderCommandName. Value: "Turns through the folders".</summary>
        public static readonly string ChangeFolderCommandDescription = "Turns through the folders";

        /// <summary>Display name of the reset action of ChangeFolderCommandName. Value: "Reset folder".</summary>
        public static readonly string ResetFolderCommandDisplayName = "Reset folder";

        /// <summary>Description of the reset action of ChangeFolderCommandName. Value: "Goes back to the first folder".</summary>
        public static readonly string ResetFolderCommandDescription = "Goes back to the first folder";

        /// <summary>Name of the adjustment that turns through pages; its reset action resets the page. Value: "ChangePage".</summary>
        public static readonly string ChangePageCommandName = "ChangePage";

        /// <summary>Display name of ChangePageCommandName. Value: "Change page".</summary>
        public static readonly string ChangePageCommandDisplayName = "Change page";

        /// <summary>Description of ChangePageCommandName. Value: "Turns through the pages".</summary>
        public static readonly string ChangePageCommandDescription = "Turns through the pages";

        /// <summary>Display name of the reset action of ChangePageCommandName. Value: "Reset page".</summary>
        public static readonly string ResetPageCommandDisplayName = "Reset page";

        /// <summary>Description of the reset action of ChangePageCommandName. Value: "Goes back to the first page".</summary>
        public static readonly string ResetPageCommandDescription = "Goes back to the first page";

        /// <summary>Name of the command that goes back to the previous page. Value: "JumpBack".</summary>
        public static readonly string JumpBackCommandName = "JumpBack";

        /// <summary>Name of the external device key command. Value: "ExternalKey".</summary>
        public static readonly string MiraBoxKeyCommandName = "ExternalKey";

        /// <summary>Display name of MiraBoxKeyCommandName. Value: "External key".</summary>
        public static readonly string MiraBoxKeyCommandDisplayName = "External key";

        /// <summary>Name of the external device dynamic key command. Value: "ExternalDynamicKey".</summary>
        public static readonly string MiraBoxDynamicCommandName = "ExternalDynamicKey";

        /// <summary>Display name of MiraBoxDynamicCommandName. Value: "External dynamic key".</summary>
        public static readonly string MiraBoxDynamicCommandDisplayName = "External dynamic key";

        /// <summary>Name of the external device multi-action command. Value: "ExternalMultiAction".</summary>
        public static readonly string MiraBoxMultiActionCommandName = "ExternalMultiAction";

        /// <summary>Display name of MiraBoxMultiActionCommandName. Value: "Multi action".</summary>
        public static readonly string MiraBoxMultiActionCommandDisplayName = "Multi action";

        /// <summary>Name of the command that reports the updated active application. Value: "UpdatedActiveApplication".</summary>
        public static readonly string UpdatedActiveApplication = "UpdatedActiveApplication";

        /// <summary>Display name of the keyboard type actions. Value: "Keyboard type".</summary>
        public static readonly string GetKeyboardTypeDisplayName = "Keyboard type";

        /// <summary>Display name of PowerDevicesHidDevice. Value: "Device name".</summary>
        public static readonly string GetDeviceNameAction = "Device name";

        /// <summary>Start of the names of the commands that only fill an empty group. Value: "EmptyGroup".</summary>
        public static readonly string EmptyGroupCommandNamePrefix = "EmptyGroup";

        /// <summary>Name of the command that fills an empty group; it starts with EmptyGroupCommandNamePrefix. Value: "EmptyGroup".</summary>
        public static readonly string PowerEmptyGroup = "EmptyGroup";

        /// <summary>Name of the command that launches an app. Value: "LaunchApp".</summary>
        public static readonly string PowerOpenApp = "LaunchApp";

        /// <summary>Display name of PowerOpenApp. Value: "Launch app".</summary>
        public static readonly string PowerOpenAppDescription = "Launch app";

        /// <summary>Name of the page indicator command. Value: "PageIndicator".</summary>
        public static readonly string PowerPageIndicator = "PageIndicator";

        /// <summary>Display name of PowerPageIndicator. Value: "Page indicator".</summary>
        public static readonly string PowerPageIndicatorDescription = "Page indicator";

        /// <summary>Name, and display name start, of the cyclic page widget. Value: "CyclicPage".</summary>
        public static readonly string PowerCyclicPage = "CyclicPage";

        /// <summary>Name, and display name start, of the custom folder command. Value: "CustomFolder".</summary>
        public static readonly string PowerCustomFolder = "CustomFolder";

        /// <summary>Name of the keyboard type adjustment. Value: "KeyboardType".</summary>
        public static readonly string PowerDevicesKeyboard = "KeyboardType";

        /// <summary>Name of the command that shows a device name. Value: "DeviceName".</summary>
        public static readonly string PowerDevicesHidDevice = "DeviceName";

        /// <summary>Name of the command that shows the date and time. Value: "DateTime".</summary>
        public static readonly string PowerGetDateTime = "DateTime";

        /// <summary>Display name of PowerGetDateTime. Value: "Date and time".</summary>
        public static readonly string PowerGetDateTimeDescription = "Date and time";

        /// <summary>Name of the command that shows the size of the active window. Value: "WindowDimensions".</summary>
        public static readonly string PowerGetWindowDimensions = "WindowDimensions";

        /// <summary>Display name of PowerGetWindowDimensions. Value: "Window size".</summary>
        public static readonly string PowerGetWindowDimensionsDescription = "Window size";

        /// <summary>Name of the command that sends a web request. Value: "HttpRequest".</summary>
        public static readonly string PowerHttpRequest = "HttpRequest";

        /// <summary>Display name of PowerHttpRequest. Value: "Web request".</summary>
        public static readonly string PowerHttpRequestDescription = "Web request";

        /// <summary>Name of the adjustment that posts a value to a web address. Value: "HttpPost".</summary>
        public static readonly string PowerHttpPost = "HttpPost";

        /// <summary>Display name of PowerHttpPost. Value: "Web post".</summary>
        public static readonly string PowerHttpPostDescription = "Web post";

        /// <summary>Name of the command that types the text of a file. Value: "TextFile".</summary>
        public static readonly string PowerTextFile = "TextFile";

        /// <summary>Display name of PowerTextFile. Value: "Text from file".</summary>
        public static readonly string PowerTextFileDescription = "Text from file";

        /// <summary>Name of the threshold button command. Value: "ThresholdButton".</summary>
        public static readonly string PowerThresholdButton = "ThresholdButton";

        /// <summary>Display name of PowerThresholdButton. Value: "Threshold button".</summary>
        public static readonly string PowerThresholdButtonDescription = "Threshold button";

        /// <summary>Name of the command that sends the keys listed in a file. Value: "TextFileKeys".</summary>
        public static readonly string PowerTextFileKeys = "TextFileKeys";

        /// <summary>Display name of PowerTextFileKeys. Value: "Keys from file".</summary>
        public static readonly string PowerTextFileKeysDescription = "Keys from file";

        /// <summary>Name of the command that brings an app to the front. Value: "FocusApp".</summary>
        public static readonly string PowerFocusApp = "FocusApp";

        /// <summary>Display name of PowerFocusApp. Value: "Focus app".</summary>
        public static readonly string PowerFocusAppDescription = "Focus app";

        /// <summary>Name of the command that minimizes the active window. Value: "MinimizeWindow".</summary>
        public static readonly string PowerMinimizeWindow = "MinimizeWindow";

        /// <summary>Display name of PowerMinimizeWindow. Value: "Minimize window".</summary>
        public static readonly string PowerMinimizeWindowDescription = "Minimize window";

        /// <summary>Name of the command that shows the battery status. Value: "BatteryStatus".</summary>
        public static readonly string PowerGetBatteryStatus = "BatteryStatus";

        /// <summary>Display name of PowerGetBatteryStatus. Value: "Battery status".</summary>
        public static readonly string PowerGetBatteryStatusDescription = "Battery status";

        /// <summary>Name of the command that reloads the screen orientation. Value: "ReloadOrientation".</summary>
        public static readonly string PowerReloadOrientation = "ReloadOrientation";

        /// <summary>Display name of PowerReloadOrientation. Value: "Reload orientation".</summary>
        public static readonly string PowerReloadOrientationDescription = "Reload orientation";

        /// <summary>Name of the command that opens a folder layout. Value: "FolderLayout".</summary>
        public static readonly string PowerFolderLayout = "FolderLayout";

        /// <summary>Display name of PowerFolderLayout. Value: "Folder layout".</summary>
        public static readonly string PowerFolderLayoutDescription = "Folder layout";

        /// <summary>Description of the PowerFolderLayout parameter. Value: "The folder layout to open".</summary>
        public static readonly string PowerFolderLayoutParameterDescription = "The folder layout to open";

        /// <summary>Name of the command that switches the audio device. Value: "AudioDevice".</summary>
        public static readonly string PowerAudioDevice = "AudioDevice";

        /// <summary>Display name of PowerAudioDevice. Value: "Audio device".</summary>
        public static readonly string PowerAudioDeviceDescription = "Audio device";

        /// <summary>Description of PowerAudioDevice. Value: "Switches the default audio output device".</summary>
        public static readonly string PowerAudioDeviceInfo = "Switches the default audio output device";

        /// <summary>Name of the command that opens a folder of a plugin. Value: "PluginFolder".</summary>
        public static readonly string PowerPluginFolder = "PluginFolder";

        /// <summary>Display name of PowerPluginFolder. Value: "Plugin folder".</summary>
        public static readonly string PowerPluginFolderDescription = "Plugin folder";

        /// <summary>Description of PowerPluginFolder. Value: "Opens a folder of another plugin".</summary>
        public static readonly string PowerPluginFolderInfo = "Opens a folder of another plugin";

        /// <summary>Name of the command that runs only while a given process is active. Value: "FilterProcess".</summary>
        public static readonly string PowerFilterProcess = "FilterProcess";

        /// <summary>Display name of PowerFilterProcess. Value: "Process filter".</summary>
        public static readonly string PowerFilterProcessDescription = "Process filter";

        /// <summary>Description of PowerFilterProcess. Value: "Runs only while the given process is active".</summary>
        public static readonly string PowerFilterProcessInfo = "Runs only while the given process is active";

        /// <summary>Name of the adjustment that turns through sorted files. Value: "FileSort".</summary>
        public static readonly string PowerFileSort = "FileSort";

        /// <summary>Display name of PowerFileSort. Value: "Sort files".</summary>
        public static readonly string PowerFileSortDescription = "Sort files";

        /// <summary>Name of the glide command. Value: "Glide".</summary>
        public static readonly string PowerGlide = "Glide";

        /// <summary>Display name of PowerGlide. Value: "Glide".</summary>
        public static readonly string PowerGlideDescription = "Glide";

        /// <summary>Name of the stacked layout command. Value: "StackedLayout".</summary>
        public static readonly string PowerStackedLayout = "StackedLayout";

        /// <summary>Display name of PowerStackedLayout. Value: "Stacked layout".</summary>
        public static readonly string PowerStackedLayoutDescription = "Stacked layout";

        /// <summary>Name of the command that runs a script. Value: "ShellScript".</summary>
        public static readonly string PowerShellScript = "ShellScript";

        /// <summary>Display name of PowerShellScript. Value: "Run script".</summary>
        public static readonly string PowerShellScriptDescription = "Run script";

        /// <summary>Description of PowerShellScript. Value: "Runs a shell script".</summary>
        public static readonly string PowerShellScriptInfo = "Runs a shell script";

        /// <summary>Name of the keyboard mapping command. Value: "KeyboardMapping".</summary>
        public static readonly string PowerKeyboardMapping = "KeyboardMapping";

        /// <summary>Display name of PowerKeyboardMapping. Value: "Keyboard mapping".</summary>
        public static readonly string PowerKeyboardMappingDescription = "Keyboard mapping";

        /// <summary>Description of PowerKeyboardMapping. Value: "Maps a key to another key".</summary>
        public static readonly string PowerKeyboardMappingInfo = "Maps a key to another key";

        /// <summary>Name of the countdown timer command. Value: "CountdownTimer".</summary>
        public static readonly string PowerCountdownTimer = "CountdownTimer";

        /// <summary>Display name of PowerCountdownTimer. Value: "Countdown timer".</summary>
        public static readonly string PowerCountdownTimerDescription = "Countdown timer";

        /// <summary>Name of the command that moves the mouse pointer to a position. Value: "TeleportMouse".</summary>
        public static readonly string PowerTeleportMouse = "TeleportMouse";

        /// <summary>Display name of PowerTeleportMouse. Value: "Move mouse pointer".</summary>
        public static readonly string PowerTeleportMouseDescription = "Move mouse pointer";

        /// <summary>Name of the command that sets the volume. Value: "SetVolume".</summary>
        public static readonly string PowerSetVolume = "SetVolume";

        /// <summary>Description of PowerSetVolume. Value: "Sets the volume to a fixed level".</summary>
        public static readonly string PowerSetVolumeInfo = "Sets the volume to a fixed level";

        /// <summary>Name of the light brightness command. Value: "LightBrightness".</summary>
        public static readonly string PowerHueBrightness = "LightBrightness";

        /// <summary>Display name of PowerHueBrightness. Value: "Light brightness".</summary>
        public static readonly string PowerHueBrightnessDescription = "Light brightness";

        /// <summary>Name of the command that sets the lights to the average screen color. Value: "AverageColor".</summary>
        public static readonly string PowerAverageColor = "AverageColor";

        /// <summary>Display name of PowerAverageColor. Value: "Average screen color".</summary>
        public static readonly string PowerAverageColorDescription = "Average screen color";

        /// <summary>Name of the command that switches to a workspace. Value: "GoToWorkspace".</summary>
        public static readonly string PowerChangeWorkspace = "GoToWorkspace";

        /// <summary>Display name of PowerChangeWorkspace. Value: "Go to workspace".</summary>
        public static readonly string PowerChangeWorkspaceDescription = "Go to workspace";

        /// <summary>Name of the command that switches to a page. Value: "GoToPage".</summary>
        public static readonly string PowerChangePage = "GoToPage";

        /// <summary>Display name of PowerChangePage. Value: "Go to page".</summary>
        public static readonly string PowerChangePageDescription = "Go to page";

        /// <summary>Name of the adjustment that dims the lights of a room. Value: "LightRoom".</summary>
        public static readonly string PowerHueRoom = "LightRoom";

        /// <summary>Display name of PowerHueRoom. Value: "Light room".</summary>
        public static readonly string PowerHueRoomDescription = "Light room";

        /// <summary>Name of the adjustment that switches a light. Value: "LightSwitch".</summary>
        public static readonly string PowerHueSwitch = "LightSwitch";

        /// <summary>Display name of PowerHueSwitch. Value: "Light switch".</summary>
        public static readonly string PowerHueSwitchDescription = "Light switch";

        /// <summary>Name of the command that toggles mute. Value: "MuteToggle".</summary>
        public static readonly string PowerMuteToggle = "MuteToggle";

        /// <summary>Display name of PowerMuteToggle. Value: "Toggle mute".</summary>
        public static readonly string PowerMuteToggleDescription = "Toggle mute";

        /// <summary>Name of the command that toggles mute and shows the mute state. Value: "MuteToggleWithIndicator".</summary>
        public static readonly string PowerMuteToggleWithIndicator = "MuteToggleWithIndicator";

        /// <summary>Name of the timeline scrubbing command. Value: "ScrubTimeline".</summary>
        public static readonly string PowerScrubTimeline = "ScrubTimeline";

        /// <summary>Display name of PowerScrubTimeline. Value: "Scrub timeline".</summary>
        public static readonly string PowerScrubTimelineDescription = "Scrub timeline";

        // File name extensions and formats.
        /// <summary>Format of new GUID strings (32 digits in hyphen-separated groups). Value: "D".</summary>
        public static readonly string GuidFormat = "D";

        /// <summary>Extension of the XML profile files (Windows). Value: ".xml".</summary>
        public static readonly string xmlExtension = ".xml";

        /// <summary>Extension of the YAML profile files (macOS). Value: ".yaml".</summary>
        public static readonly string yamlExtension = ".yaml";

        /// <summary>
        /// Adds the reset prefix if it is not already present.
        /// </summary>
        public static string MakeResetDisplayName(string displayName)
        {
            // Strips every leading copy of the prefix that StartsWithNoCase matches, so the result
            // carries it exactly once. Example: "Reset: Reset: Volume" loses both copies before
            // the prefix is added back once.
            while (displayName.StartsWithNoCase(ResetPrefix))
            {
                displayName = displayName?.Substring(ResetPrefix.Length);
            }
            // Example: "Volume" becomes "Reset: Volume", and "Reset: Volume" stays "Reset:
            // Volume".
            return ResetPrefix + displayName;
        }
    }
}
