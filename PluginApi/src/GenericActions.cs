/*
 * Builds a fixed catalog of built-in PluginAction entries and, for each action, a list of
 * selectable parameters; it also parses the semicolon-separated values that page and workspace
 * switches carry. GetActions creates the catalog once through GetAllActions and caches it in
 * allActions. GetAction, ByName, the filtered GetActions overload and GetActionNames all read that
 * cached array, so whichever is called first pays the build cost. GetActionParameters looks the
 * action up, builds its parameter array on first request and stores it in parameterValues, whose
 * instance is also the single lock guarding both caches. Init must store a plugin supplier before
 * parameters for OpenApplicationCommand are requested; until then that request returns null and
 * nothing is cached.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// All state is static and shared by the whole process. The two caches are filled lazily and
    /// nothing here clears them, so anything that changes after first use is not seen by entries
    /// already cached. That includes the delegate passed to Init and the platform or version checks
    /// used during building.
    /// </summary>
    public static class GenericActions
    {
        /// <summary>
        /// Supplies the plugins offered as OpenApplicationCommand parameters. It is null until Init
        /// stores one, and it is invoked only while that action's parameters are being built, with
        /// the parameterValues lock held.
        /// </summary>
        private static Func<IEnumerable<PluginInfo>> getActivatablePluginsAction;

        /// <summary>
        /// Read once from CommonStrings when the type initializes; being readonly it cannot be
        /// reassigned afterwards.
        /// </summary>
        public static readonly String PluginName = CommonStrings.GenericPluginName;

        /// <summary>
        /// Cached catalog, null until the first GetActions call fills it from GetAllActions. It is
        /// only assigned inside the lock on parameterValues, and the same array instance is handed
        /// to every caller, so writing into the returned array changes what every later lookup
        /// sees.
        /// </summary>
        private static PluginAction[] allActions;

        /// <summary>
        /// One of the three super-group labels GetAllActions passes as the second-to-last
        /// constructor argument; most desktop, device-info and lighting entries use this one.
        /// </summary>
        public static readonly String DesktopSuperGroupName = "Desktop";

        /// <summary>
        /// Super-group label for the touch navigation, page and folder switching, device and
        /// application-focus entries built in GetAllActions.
        /// </summary>
        public static readonly String NavigationSuperGroupName = "App shortcuts";

        /// <summary>
        /// Super-group label for the typing, keyboard-shortcut and HTTP request entries built in
        /// GetAllActions.
        /// </summary>
        public static readonly String MacroSuperGroupName = "Shortcut and text";

        public static readonly String MidiSuperGroupName = "Midi";

        /// <summary>
        /// Per-action parameter cache keyed with OrdinalIgnoreCase, so names that differ only in
        /// letter case share one entry. The dictionary object also serves as the lock for both this
        /// cache and allActions, which keeps building and reading in one critical section.
        /// </summary>
        private static readonly Dictionary<String, PluginActionParameter[]> parameterValues = new Dictionary<String, PluginActionParameter[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        ///     Initializes the data required for proper function providing of the generic actions.
        /// </summary>
        /// <param name="getActivatablePluginsAction">Method to get a list of all activatable plugins.</param>
        public static void Init(Func<IEnumerable<PluginInfo>> getActivatablePluginsAction) => GenericActions.getActivatablePluginsAction = getActivatablePluginsAction;

        /// <summary>
        ///     Gets the <see cref="PluginAction" /> of the generic plugin that corresponds to the provided action name (i.e.
        ///     <see cref="PluginDynamicCommand.CommandName"/> or <see cref="PluginDynamicAdjustment.AdjustmentName"/> for commands and adjustments respectively).
        /// </summary>
        /// <param name="actionName">The name of the action to get.</param>
        /// <returns>The <see cref="PluginAction" /> corresponding to the provided action name, otherwise null.</returns>
        public static PluginAction GetAction(String actionName) => GenericActions.GetActions().FirstOrDefault(a => a.Name.EqualsNoCase(actionName));

        /// <summary>
        ///     Gets all <see cref="PluginAction" />s of the generic plugin.
        /// </summary>
        /// <returns>All <see cref="PluginAction" />s of the generic plugin.</returns>
        public static PluginAction[] GetActions()
        {
            // The lock serializes the one-time build, so concurrent first callers cannot both run
            // GetAllActions. GetActionParameters takes the same lock and calls back into this
            // method through ByName. That nested call works because a C# lock (Monitor) is
            // reentrant for the thread that already holds it.
            lock (GenericActions.parameterValues)
            {
                // Null-coalescing assignment: the first call builds and stores the array, and
                // later calls return that same instance without rebuilding it.
                return allActions ?? (allActions = GetAllActions());
            }
        }

        /// <summary>
        ///     Gets all <see cref="PluginAction" />s of the generic plugin of the provided type (i.e. all commands or all adjustments).
        /// </summary>
        /// <param name="isCommand">Specifies whether to return commands or adjustments.</param>
        /// <returns>All <see cref="PluginAction" />s of the generic plugin of the provided type.</returns>
        public static IEnumerable<PluginAction> GetActions(Boolean isCommand) => GenericActions.GetActions().Where(a => a.IsCommand == isCommand);

        /// <summary>
        /// Creates the catalog in a fixed order. GetAction and ByName return the first matching
        /// entry, so order decides which entry wins if two ever match the same name. Every entry
        /// uses the same positional constructor layout: a leading flag, three strings, a group
        /// name, two flags, null, a super-group name and a device type. The local
        /// devicesWithDisplay is reassigned between blocks, and each entry takes the value it holds
        /// at that moment. Moving an entry past a reassignment therefore changes which devices it
        /// targets.
        /// </summary>
        private static PluginAction[] GetAllActions()
        {
            // The list is copied to an array at the end. This local shadows the static allActions
            // field, which only GetActions assigns, from the return value.
            var allActions = new List<PluginAction>();

            // Each of these five subgroup paths joins DesktopGroupName, SubgroupSeparator and one
            // subgroup name in that order. They all share the same prefix and differ only after
            // the separator. This one is used by the copy, cut and paste entries.
            var desktopSubGrpName = CommonStrings.DesktopGroupName + CommonStrings.SubgroupSeparator + CommonStrings.CommandsGroupName;
            // Special subgroup path, used by the play/pause, lock desktop and multimedia command
            // bar entries.
            var desktopSubGrpSpecialName = CommonStrings.DesktopGroupName + CommonStrings.SubgroupSeparator + CommonStrings.SpecialCommandsSubgroupName;
            // Mouse subgroup path, used by the scroll, move window, resize window, brightness up,
            // brightness down and toggle lights entries.
            var desktopSubGrpMouseName = CommonStrings.DesktopGroupName + CommonStrings.SubgroupSeparator + CommonStrings.MouseCommandsSubgroupName;
            // Keyboard subgroup path, used only by the undo and redo entries.
            var desktopSubGrpKeyboardName = CommonStrings.DesktopGroupName + CommonStrings.SubgroupSeparator + CommonStrings.KeyboardCommandsSubgroupName;
            // Media subgroup path, used only by the previous and next media entries.
            var desktopSubGrpMediaName = CommonStrings.DesktopGroupName + CommonStrings.SubgroupSeparator + CommonStrings.MediaCommandsSubgroupName;

            // Despite its name, this local only carries the DeviceType for the entries that
            // follow. The first block, up to the multimedia command bar entry, uses
            // DeviceType.All.
            var devicesWithDisplay = DeviceType.All;
            // GetActionParameters builds five volume parameters for this action from the entry's
            // DisplayName, GroupName and SuperGroupName. That method returns null for any name
            // ByName cannot find, so every name it handles needs an entry in this catalog.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.AdjustVolumeToggleMuteCommand,
                CommonStrings.AdjustVolumeToggleMuteCommandDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.ApplicationsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            // MakeProfileAction is chained on the new instance, and its return value is what gets
            // added. The description it receives is separate from the constructor's own strings.
            // This is one of four entries made this way, with SelectTextInfo, PowerFolderLayout
            // and PowerEmptyGroup.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.OpenApplicationCommand,
                CommonStrings.OpenApplicationCommandDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay).MakeProfileAction(CommonStrings.OpenApplicationCommandParameterDescription));
            // Its GetActionParameters case adds nothing, so this profile action's cached parameter
            // list is an empty array rather than null.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.SelectTextInfoCommand,
                CommonStrings.SelectTextInfoCommandDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay).MakeProfileAction(CommonStrings.SelectTextInfoCommandParameterDescription));
            // GotoDesktopCommand, TypeTextCommand and KeyboardShortcutCommand all fall into the
            // parameterless case of GetActionParameters, so each yields an empty array.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.GotoDesktopCommand,
                CommonStrings.GotoDesktopCommandDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            // The typing and shortcut entries here are grouped under MacroSuperGroupName, while
            // the volume, open application and go-to-desktop entries before them use the Desktop
            // label.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.TypeTextCommand,
                CommonStrings.TypeTextCommandDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                true,
                false,
                null,
                GenericActions.MacroSuperGroupName,
                devicesWithDisplay));
            // GetActionParameters gives TypeTextWithDelaysCommand five delay parameters, each
            // carrying its own description.
            allActions.Add(new PluginAction(
                false,
                CommonStrings.TypeTextWithDelaysCommand,
                CommonStrings.TypeTextWithDelaysCommandDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                true,
                false,
                null,
                GenericActions.MacroSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.KeyboardShortcutCommand,
                CommonStrings.KeyboardShortcutCommandDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                true,
                false,
                null,
                GenericActions.MacroSuperGroupName,
                devicesWithDisplay));

            // From here through the multimedia command bar entry there are sixteen contiguous
            // entries. These are exactly the sixteen names listed together in the shortcut case of
            // GetActionParameters, so they all receive the same set of shortcut-variant
            // parameters.
            allActions.Add(new PluginAction(
                false,
                CommonStrings.PreviousMediaCommand,
                CommonStrings.PreviousMediaCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpMediaName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.NextMediaCommand,
                CommonStrings.NextMediaCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpMediaName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.UndoCommand,
                CommonStrings.UndoCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpKeyboardName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.RedoCommand,
                CommonStrings.RedoCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpKeyboardName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.ScrollCommand,
                CommonStrings.ScrollCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpMouseName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.MoveWindowCommand,
                CommonStrings.MoveWindowCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpMouseName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.ResizeWindowCommand,
                CommonStrings.ResizeWindowCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpMouseName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.BrightnessUpCommand,
                CommonStrings.BrightnessUpCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpMouseName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.BrightnessDownCommand,
                CommonStrings.BrightnessDownCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpMouseName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.ToggleLightsCommand,
                CommonStrings.ToggleLightsCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpMouseName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));

            // Copy, cut and paste are placed in the general desktop commands subgroup rather than
            // the mouse or keyboard subgroups used just above.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.CopyCommand,
                CommonStrings.CopyCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.CutCommand,
                CommonStrings.CutCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PasteCommand,
                CommonStrings.PasteCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));

            // Play/pause, lock desktop and multimedia command bar close the DeviceType.All block;
            // every entry after them gets a narrower or different device type.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PlayPauseMediaCommand,
                CommonStrings.PlayPauseMediaCommandDescription,
                CommonStrings.EmptyGroupName,
                desktopSubGrpSpecialName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.LockDesktopCommand,
                CommonStrings.LockDesktopCommandDisplayName,
                CommonStrings.EmptyGroupName,
                desktopSubGrpSpecialName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.MultimediaCommandBarNavigationCommand,
                CommonStrings.MultimediaCommandBarNavigationTouchstrip,
                CommonStrings.EmptyGroupName,
                desktopSubGrpSpecialName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));

            // MXKeypad applies only to the single page-number dial entry, because the next
            // reassignment follows right after it.
            devicesWithDisplay = DeviceType.MXKeypad;
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PageNumberDialCommandName,
                CommonStrings.PageNumberDialCommandDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));

            // The Ocean block covers touch-grow navigation, the back and home buttons,
            // power-open-app, and the folder and page change entries with their reset
            // counterparts.
            devicesWithDisplay = DeviceType.Ocean;
            allActions.Add(new PluginAction(
                true,
                CommonStrings.TouchGrowPageNavigateCommandName,
                CommonStrings.TouchGrowPageNavigateCommandDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.DeviceGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.TouchGrowBackButton,
                CommonStrings.TouchGrowBackButtonDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.DeviceGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.TouchGrowHomeButton,
                CommonStrings.TouchGrowHomeButtonDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.DeviceGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerOpenApp,
                CommonStrings.PowerOpenAppDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.NavigationGroupName,
                true,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            // ChangeFolderCommandName here and ChangePageCommandName below are both among the
            // names IsChangePageAction recognizes.
            allActions.Add(new PluginAction(
                false,
                CommonStrings.ChangeFolderCommandName,
                CommonStrings.ChangeFolderCommandDisplayName,
                CommonStrings.ChangeFolderCommandDescription,
                CommonStrings.PagesGroupName,
                false,
                true,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            // GetResetActionName derives the reset entry's name from ChangeFolderCommandName, so
            // renaming the folder command also renames its reset action.
            allActions.Add(new PluginAction(
                true,
                PluginAction.GetResetActionName(CommonStrings.ChangeFolderCommandName),
                CommonStrings.ResetFolderCommandDisplayName,
                CommonStrings.ResetFolderCommandDescription,
                CommonStrings.PagesGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.ChangePageCommandName,
                CommonStrings.ChangePageCommandDisplayName,
                CommonStrings.ChangePageCommandDescription,
                CommonStrings.PagesGroupName,
                false,
                true,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            // Same derivation as the folder reset, based on ChangePageCommandName.
            allActions.Add(new PluginAction(
                true,
                PluginAction.GetResetActionName(CommonStrings.ChangePageCommandName),
                CommonStrings.ResetPageCommandDisplayName,
                CommonStrings.ResetPageCommandDescription,
                CommonStrings.PagesGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));

            // MiraBox applies to the key and dynamic command entries only.
            devicesWithDisplay = DeviceType.MiraBox;
            allActions.Add(new PluginAction(
                true,
                CommonStrings.MiraBoxKeyCommandName,
                CommonStrings.MiraBoxKeyCommandDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.DeviceGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.MiraBoxDynamicCommandName,
                CommonStrings.MiraBoxDynamicCommandDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.DeviceGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));

            // DeviceType.External covers the multi-action and page-indicator entries.
            devicesWithDisplay = DeviceType.External;
            allActions.Add(new PluginAction(
                true,
                CommonStrings.MiraBoxMultiActionCommandName,
                CommonStrings.MiraBoxMultiActionCommandDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.DeviceGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerPageIndicator,
                CommonStrings.PowerPageIndicatorDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.DeviceGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));

            // The device type comes from DeviceHelpers.GetDevicesWithDisplay when the catalog is
            // built. Because the catalog is cached, that result is captured once per process.
            devicesWithDisplay = DeviceHelpers.GetDevicesWithDisplay();
            // SetWidget(true) is chained in the same way as MakeProfileAction. The display text is
            // the name constant with " (preview)" appended.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerCyclicPage,
                CommonStrings.PowerCyclicPage + " (preview)",
                CommonStrings.EmptyGroupName,
                CommonStrings.WidgetsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay).SetWidget(true));

            // Uses Ocean when Helpers.IsInternalVersion is true and DeviceType.None otherwise,
            // evaluated once at build time. The custom-folder entry is added to the catalog in
            // both cases.
            devicesWithDisplay = Helpers.IsInternalVersion ? DeviceType.Ocean : DeviceType.None;
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerCustomFolder,
                CommonStrings.PowerCustomFolder + " (preview)",
                CommonStrings.EmptyGroupName,
                CommonStrings.PreviewGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));

            // DeviceType.None applies to this long block. These entries are still in the catalog,
            // so GetAction and ByName find them whatever device type they carry.
            devicesWithDisplay = DeviceType.None;
            allActions.Add(new PluginAction(
                true,
                CommonStrings.UpdatedActiveApplication,
                CommonStrings.GetKeyboardTypeDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            // This entry and the active-application entry above share GetKeyboardTypeDisplayName
            // as their display string but have different name constants.
            allActions.Add(new PluginAction(
                false,
                CommonStrings.PowerDevicesKeyboard,
                CommonStrings.GetKeyboardTypeDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                true,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerDevicesHidDevice,
                CommonStrings.GetDeviceNameAction,
                CommonStrings.EmptyGroupName,
                CommonStrings.DevicesInfoGroupName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerGetDateTime,
                CommonStrings.PowerGetDateTimeDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.DevicesInfoGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerGetWindowDimensions,
                CommonStrings.PowerGetWindowDimensionsDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.DevicesInfoGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            // PowerHttpRequest and PowerHttpPost use MacroSuperGroupName, unlike the Desktop label
            // on the device-info entries before them.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerHttpRequest,
                CommonStrings.PowerHttpRequestDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                true,
                false,
                null,
                GenericActions.MacroSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.PowerHttpPost,
                CommonStrings.PowerHttpPostDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                true,
                false,
                null,
                GenericActions.MacroSuperGroupName,
                devicesWithDisplay));
            // The text-file, text-file-keys, focus-app and minimize-window entries pair
            // ApplicationsGroupName with NavigationSuperGroupName.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerTextFile,
                CommonStrings.PowerTextFileDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ApplicationsGroupName,
                true,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerThresholdButton,
                CommonStrings.PowerThresholdButtonDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerTextFileKeys,
                CommonStrings.PowerTextFileKeysDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ApplicationsGroupName,
                true,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerFocusApp,
                CommonStrings.PowerFocusAppDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ApplicationsGroupName,
                true,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerMinimizeWindow,
                CommonStrings.PowerMinimizeWindowDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ApplicationsGroupName,
                true,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerGetBatteryStatus,
                CommonStrings.PowerGetBatteryStatusDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.PreviewGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerReloadOrientation,
                CommonStrings.PowerReloadOrientationDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            // This profile action is chained with its own parameter description, like the
            // open-application entry.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerFolderLayout,
                CommonStrings.PowerFolderLayoutDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay).MakeProfileAction(CommonStrings.PowerFolderLayoutParameterDescription));
            // Several entries from here pass a ...Info constant in the third string position
            // instead of EmptyGroupName.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerAudioDevice,
                CommonStrings.PowerAudioDeviceDescription,
                CommonStrings.PowerAudioDeviceInfo,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerPluginFolder,
                CommonStrings.PowerPluginFolderDescription,
                CommonStrings.PowerPluginFolderInfo,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerFilterProcess,
                CommonStrings.PowerFilterProcessDescription,
                CommonStrings.PowerFilterProcessInfo,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.PowerFileSort,
                CommonStrings.PowerFileSortDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerGlide,
                CommonStrings.PowerGlideDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerStackedLayout,
                CommonStrings.PowerStackedLayoutDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerShellScript,
                CommonStrings.PowerShellScriptDescription,
                CommonStrings.PowerShellScriptInfo,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerKeyboardMapping,
                CommonStrings.PowerKeyboardMappingDescription,
                CommonStrings.PowerKeyboardMappingInfo,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerCountdownTimer,
                CommonStrings.PowerCountdownTimerDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerTeleportMouse,
                CommonStrings.PowerTeleportMouseDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            // VolumeGroupName is passed both as the display string and as the group for this
            // entry.
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerSetVolume,
                CommonStrings.VolumeGroupName,
                CommonStrings.PowerSetVolumeInfo,
                CommonStrings.VolumeGroupName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerHueBrightness,
                CommonStrings.PowerHueBrightnessDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.LightsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerAverageColor,
                CommonStrings.PowerAverageColorDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.LightsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerEmptyGroup,
                CommonStrings.EmptyGroupDisplayName,
                CommonStrings.EmptyGroupName,
                CommonStrings.ActionsGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay).MakeProfileAction(CommonStrings.SelectTextInfoCommandParameterDescription));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerChangeWorkspace,
                CommonStrings.PowerChangeWorkspaceDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ApplicationsGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerChangePage,
                CommonStrings.PowerChangePageDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.ApplicationsGroupName,
                false,
                false,
                null,
                GenericActions.NavigationSuperGroupName,
                devicesWithDisplay));
            // The two Hue entries here use AdjustmentsGroupName, while the Hue brightness and
            // average-color entries above use LightsGroupName.
            allActions.Add(new PluginAction(
                false,
                CommonStrings.PowerHueRoom,
                CommonStrings.PowerHueRoomDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.AdjustmentsGroupName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                false,
                CommonStrings.PowerHueSwitch,
                CommonStrings.PowerHueSwitchDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.AdjustmentsGroupName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));

            // This sets DeviceType.None again for the mute, mute-with-indicator and scrub-timeline
            // entries, the same value the previous block used.
            devicesWithDisplay = DeviceType.None;
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerMuteToggle,
                CommonStrings.PowerMuteToggleDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.MuteGroupName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerMuteToggleWithIndicator,
                CommonStrings.AudioGroupName,
                CommonStrings.EmptyGroupName,
                CommonStrings.AudioGroupName,
                true,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));
            allActions.Add(new PluginAction(
                true,
                CommonStrings.PowerScrubTimeline,
                CommonStrings.PowerScrubTimelineDescription,
                CommonStrings.EmptyGroupName,
                CommonStrings.AudioGroupName,
                false,
                false,
                null,
                GenericActions.DesktopSuperGroupName,
                devicesWithDisplay));

            // Copies the list to a fixed-length array, which GetActions then stores as the cached
            // catalog.
            return allActions.ToArray();
        }

        /// <summary>
        ///     Gets the action names of all command or adjustment <see cref="PluginAction" />s of the generic plugin.
        /// </summary>
        /// <param name="isCommand">Specifies whether to return command or adjustment names.</param>
        /// <returns>The command or adjustment names of all command or adjustment <see cref="PluginAction" />s of the generic plugin.</returns>
        public static String[] GetActionNames(Boolean isCommand) => GenericActions.GetActions(isCommand).Select(a => a.Name).ToArray();

        /// <summary>
        ///     Gets the <see cref="PluginAction" /> of the generic plugin that corresponds to the provided action name, i.e.
        ///     <see cref="PluginDynamicCommand.CommandName" /> or <see cref="PluginDynamicAdjustment.AdjustmentName" /> for
        ///     commands and adjustments respectively.
        /// </summary>
        /// <param name="name">The name of the PluginAction that should be returned.</param>
        /// <returns>
        ///     The <see cref="PluginAction" /> of the generic plugin that corresponds to the provided action name, or
        ///     <c>null</c> if no corresponding <see cref="PluginAction" /> is found.
        /// </returns>
        public static PluginAction ByName(String name)
        {
            // Called only for its side effect of filling allActions. The return value is ignored
            // and the field is read directly below.
            GenericActions.GetActions();
            // Matches with HasName rather than the Name comparison GetAction uses, and returns the
            // first match in catalog order, or null. The field read happens outside the lock.
            return GenericActions.allActions?.FirstOrDefault(a => a.HasName(name));
        }

        /// <summary>
        /// Extension on String that returns true when EqualsNoCase matches the name to any of the
        /// three constants. It does not consult the catalog.
        /// </summary>
        public static Boolean IsChangePageAction(this String actionName) => actionName.EqualsNoCase(CommonStrings.ChangeFolderCommandName) ||
                                                                            actionName.EqualsNoCase(CommonStrings.ChangePageCommandName) ||
                                                                            actionName.EqualsNoCase(CommonStrings.JumpBackCommandName);

        /// <summary>
        /// Prefix test using StartsWithNoCase against EmptyGroupCommandNamePrefix, so any name
        /// beginning with that prefix counts, whatever follows it.
        /// </summary>
        public static Boolean IsEmptyGroupNameCommand(String actionName) => actionName.StartsWithNoCase(CommonStrings.EmptyGroupCommandNamePrefix);

        /// <summary>
        ///     Gets the parameter values of the generic action if applicable for the provided action name.
        /// </summary>
        /// <param name="actionName">The name of the action.</param>
        /// <returns>The parameter values of the generic action.</returns>
        public static PluginActionParameter[] GetActionParameters(String actionName)
        {
            // Same lock as GetActions, held across the lookup, the build and the cache write. Two
            // threads asking for the same name cannot build it twice, and the Init delegate runs
            // while the lock is held.
            lock (GenericActions.parameterValues)
            {
                // ByName also builds the catalog on first use, re-entering this lock on the same
                // thread.
                var pluginAction = GenericActions.ByName(actionName);
                // Unknown names are logged and return null without touching the cache, so a later
                // call with the same name repeats the lookup.
                if (pluginAction == null)
                {
                    Tracer.Warning($"Action \"{actionName}\" not found");
                    return null;
                }

                // Cache hit by case-insensitive key. Every path that reaches the end stores its
                // array, including empty ones, so each name is built at most once per process.
                if (GenericActions.parameterValues.ContainsKey(actionName))
                {
                    return GenericActions.parameterValues[actionName];
                }

                // Parameters are collected through the local functions declared at the end of this
                // block; they capture this list and pluginAction.
                var result = new List<PluginActionParameter>();
                // In a C# string switch every case label must be a constant, and each label is
                // compared ordinally with actionName as passed in.
                switch (actionName)
                {
                    case CommonStrings.OpenApplicationCommand:
                        {
                            // This is null when Init has not stored a delegate or the delegate
                            // returns null. Both cases end in a warning and an uncached null, so a
                            // call after Init can still succeed.
                            var plugins = getActivatablePluginsAction?.Invoke();
                            if (plugins == null)
                            {
                                Tracer.Warning("Activatable plugins not available");
                                return null;
                            }
                            // One parameter is added per plugin, in the order the sequence yields
                            // them. An empty sequence produces an empty array that is cached like
                            // any other, and later calls keep returning it.
                            foreach (var plugin in plugins)
                            {
                                // The parameter value is the plugin's Name, and its display text
                                // is OpenPrefix followed by the plugin's DisplayName, with no
                                // description.
                                AddParameter(plugin.Name, CommonStrings.OpenPrefix + plugin.DisplayName, null);
                            }
                            break;
                        }
                    // Five parameters whose display text places each given display name between
                    // the opening and closing strings, after the action's own display name.
                    case CommonStrings.AdjustVolumeToggleMuteCommand:
                        AddBracketedParameter(CommonStrings.AdjustVolumeParameter1, CommonStrings.AdjustVolumeParameter1DisplayName);
                        AddBracketedParameter(CommonStrings.AdjustVolumeParameter2, CommonStrings.AdjustVolumeParameter2DisplayName);
                        AddBracketedParameter(CommonStrings.AdjustVolumeParameter3, CommonStrings.AdjustVolumeParameter3DisplayName);
                        AddBracketedParameter(CommonStrings.AdjustVolumeParameter4, CommonStrings.AdjustVolumeParameter4DisplayName);
                        AddBracketedParameter(CommonStrings.AdjustVolumeParameter5, CommonStrings.AdjustVolumeParameter5DisplayName);
                        break;
                    // Five delay parameters with their own descriptions. Unlike the bracketed
                    // case, the display names are used exactly as given.
                    case CommonStrings.TypeTextWithDelaysCommand:
                        AddParameter(CommonStrings.TypeTextDelayParameter1, CommonStrings.TypeTextDelayParameter1DisplayName, CommonStrings.TypeTextDelayParameter1Description);
                        AddParameter(CommonStrings.TypeTextDelayParameter2, CommonStrings.TypeTextDelayParameter2DisplayName, CommonStrings.TypeTextDelayParameter2Description);
                        AddParameter(CommonStrings.TypeTextDelayParameter3, CommonStrings.TypeTextDelayParameter3DisplayName, CommonStrings.TypeTextDelayParameter3Description);
                        AddParameter(CommonStrings.TypeTextDelayParameter4, CommonStrings.TypeTextDelayParameter4DisplayName, CommonStrings.TypeTextDelayParameter4Description);
                        AddParameter(CommonStrings.TypeTextDelayParameter5, CommonStrings.TypeTextDelayParameter5DisplayName, CommonStrings.TypeTextDelayParameter5Description);
                        break;
                    // All sixteen names share one parameter set, built from the action's own
                    // DisplayName plus a per-variant suffix.
                    case CommonStrings.PreviousMediaCommand:
                    case CommonStrings.NextMediaCommand:
                    case CommonStrings.UndoCommand:
                    case CommonStrings.RedoCommand:
                    case CommonStrings.ScrollCommand:
                    case CommonStrings.MoveWindowCommand:
                    case CommonStrings.ResizeWindowCommand:
                    case CommonStrings.BrightnessUpCommand:
                    case CommonStrings.BrightnessDownCommand:
                    case CommonStrings.ToggleLightsCommand:
                    case CommonStrings.CopyCommand:
                    case CommonStrings.CutCommand:
                    case CommonStrings.PasteCommand:
                    case CommonStrings.PlayPauseMediaCommand:
                    case CommonStrings.LockDesktopCommand:
                    case CommonStrings.MultimediaCommandBarNavigationCommand:
                        // The first parameter has an empty value and an empty suffix, so its
                        // display text is exactly the action's DisplayName.
                        AddShortcutParameter("", "");
                        // Variant 1 is added on every platform.
                        AddShortcutParameter(CommonStrings.ShortcutVariant1, CommonStrings.ShortcutVariant1Suffix);
                        // The platform check runs only when the array is first built, and the
                        // cache keeps its outcome. On Windows the set has four parameters: empty,
                        // 1, 2 and 3. Otherwise it has five, ending with variant 4.
                        if (Helpers.IsWindows())
                        {
                            AddShortcutParameter(CommonStrings.ShortcutVariant2, CommonStrings.ShortcutVariant2Suffix);
                            AddShortcutParameter(CommonStrings.ShortcutVariant3, CommonStrings.ShortcutVariant3WindowsSuffix);
                        }
                        else
                        {
                            // Variant 2 is added identically in both branches. Variant 3 differs
                            // only in its suffix constant, and variant 4 exists only in this
                            // branch.
                            AddShortcutParameter(CommonStrings.ShortcutVariant2, CommonStrings.ShortcutVariant2Suffix);
                            AddShortcutParameter(CommonStrings.ShortcutVariant3, CommonStrings.ShortcutVariant3MacSuffix);
                            AddShortcutParameter(CommonStrings.ShortcutVariant4, CommonStrings.ShortcutVariant4Suffix);
                        }
                        break;
                    // Known actions without parameters reach the cache step with an empty list, so
                    // callers receive an empty array rather than null.
                    case CommonStrings.GotoDesktopCommand:
                    case CommonStrings.TypeTextCommand:
                    case CommonStrings.KeyboardShortcutCommand:
                    case CommonStrings.SelectTextInfoCommand:
                    case CommonStrings.PageNumberDialCommandName:
                        break;
                    // Catalog actions with no case here log this warning on their first request
                    // only, because the empty array cached afterwards answers every repeat.
                    default:
                        Tracer.Warning($"Parameters of action \"{pluginAction.Name}\" not found");
                        break;
                }

                // A fixed snapshot of the collected parameters; the cache and the caller both get
                // this same array instance.
                var values = result.ToArray();

                // Stored under the key as passed; OrdinalIgnoreCase makes later lookups match it
                // whatever its letter case.
                GenericActions.parameterValues[actionName] = values;

                return values;

                // A local function declared after the return, which C# allows; it reads result and
                // pluginAction from the enclosing scope. Each parameter inherits the action's
                // GroupName and SuperGroupName, and the object initializer sets Description, which
                // defaults to null.
                void AddParameter(string name, string displayName, string description = null) =>
                    result.Add(new PluginActionParameter(name, displayName, pluginAction.GroupName, pluginAction.SuperGroupName) { Description = description });

                // The display text is the action's DisplayName, then ParameterDisplayNameOpening,
                // the given display name, then ParameterDisplayNameClosing. For the first volume
                // parameter, AdjustVolumeParameter1DisplayName sits between the two delimiters
                // after the volume action's display name.
                void AddBracketedParameter(String name, String displayName) =>
                    AddParameter(name, pluginAction.DisplayName + CommonStrings.ParameterDisplayNameOpening + displayName + CommonStrings.ParameterDisplayNameClosing);

                // The suffix is appended directly to the action's DisplayName with no separator
                // added here, so each suffix constant must carry its own spacing.
                void AddShortcutParameter(String name, String displayNameSuffix) =>
                    AddParameter(name, pluginAction.DisplayName + displayNameSuffix);
            }
        }

        /// <summary>
        ///     Tries to get the value of an action parameter.
        /// </summary>
        /// <param name="actionName">The name of the command or adjustment.</param>
        /// <param name="parameterValue">The name of the parameter.</param>
        /// <returns>The value of the parameter, if applicable. Otherwise, <c>null</c>.</returns>
        public static PluginActionParameter GetActionParameter(String actionName, String parameterValue) => GenericActions.GetActionParameters(actionName)?
            .FirstOrDefault(a => a.Value.EqualsNoCase(parameterValue));

        /// <summary>
        ///     Tries to split switch-workspace parameter into separate mode and workspace names.
        /// </summary>
        /// <param name="actionParameter">Switch-workspace parameter.</param>
        /// <param name="modeName">The name of the mode the workspace belongs to.</param>
        /// <param name="workspaceName">The name of the workspace.</param>
        /// <returns>True if the names were successfully split.</returns>
        public static Boolean TrySplitWorkspaceChangeParameter(String actionParameter, out String modeName, out String workspaceName)
        {
            // SplitCsv is called with ';' as its only separator. A null parameter leaves values
            // null, which makes the length test below false and leads to the failure branch.
            var values = actionParameter?.SplitCsv(new[] { ';' });

            // The workspace switch parameter has the form [mode];[workspace]
            if (values?.Length == 2)
            {
                // Example: if SplitCsv returns the two fields "Edit" and "Main", modeName becomes
                // "Edit" and workspaceName "Main". A result of one field or of three fields fails
                // instead.
                modeName = values[0];
                workspaceName = values[1];
                return true;
            }

            // Out parameters must be assigned on every path, so the failure path sets both to null
            // before logging and returning false.
            modeName = null;
            workspaceName = null;

            Tracer.Warning($"Switch-workspace parameter value \"{actionParameter}\" is invalid");
            return false;
        }

        /// <summary>
        /// Tries to split switch-page parameter into separate mode, workspace, and page names.
        /// </summary>
        /// <param name="actionParameter">Switch-page parameter.</param>
        /// <param name="defaultWorkspaceName">Default workspace if no workspace name is defined.</param>
        /// <param name="modeName">The name of the mode the workspace belongs to.</param>
        /// <param name="workspaceName">The name of the workspace.</param>
        /// <param name="pageName">The name of the page.</param>
        /// <returns>True if the names were successfully split.</returns>
        public static Boolean TrySplitPageChangeParameter(String actionParameter, String defaultWorkspaceName, out String modeName, out String workspaceName, out String pageName)
        {
            // Same split as the workspace variant; a null parameter again yields null values and
            // falls to the failure branch.
            var values = actionParameter?.SplitCsv(new[] { ';' });

            // The page switch parameter can have two different forms:
            // - [mode];[workspace];[page]
            // - [mode];[page]
            if (values?.Length == 3)
            {
                // Three fields map in order to mode, workspace and page. For example
                // "Edit;Main;Page2" gives mode Edit, workspace Main and page Page2; the order of
                // the assignments does not affect this.
                modeName = values[0];
                pageName = values[2];
                workspaceName = values[1];
                return true;
            }
            // Two fields are read as mode and page. The workspace comes from defaultWorkspaceName,
            // copied without any check. For example "Edit;Page2" with default "Main" gives Edit,
            // Main and Page2.
            if (values?.Length == 2)
            {
                modeName = values[0];
                pageName = values[1];
                workspaceName = defaultWorkspaceName;
                return true;
            }

            // Any other field count, such as one or four, and a null input end here with all three
            // outputs null, a warning and a false result.
            modeName = null;
            workspaceName = null;
            pageName = null;

            Tracer.Warning($"Switch-page parameter value \"{actionParameter}\" is invalid");
            return false;
        }
    }
}
