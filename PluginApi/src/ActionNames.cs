/*
 * Holds the fixed string keys used to look up built-in actions by name. Each is a static readonly
 * field, so callers read its value at run time instead of copying it in as they would a const.
 */
using System;

namespace Zalbevan
{
    public static class ActionNames
    {
        /// <summary>
        /// Every key shares one prefix. The suffix does not always match the field name.
        /// </summary>
        public static readonly String PotentiometerVideoScrub = "zalbevan.constants.actionName.PotentiometerVideoScrub";

        public static readonly String IsoHistoryHelper = "zalbevan.constants.actionName.IsoHistory";

        public static readonly String VideoTimecodesHelper = "zalbevan.constants.actionName.VideoTimecodes";

        public static readonly String FalseClickSwitcherHelper = "zalbevan.constants.actionName.FalseClickSwitcher";

        public static readonly String FalseDoubleclickSwitcherHelper = "zalbevan.constants.actionName.FalseDoubleclickSwitcher";

        public static readonly String ScrollWindowsHelper = "zalbevan.constants.actionName.ScrollWindows";

        public static readonly String GesturesHelper = "zalbevan.constants.actionName.Gestures";

        public static readonly String ToggleSwitchAction = "zalbevan.constants.actionName.ToggleSwitchAction";

        public static readonly String WindowsControlAction = "zalbevan.constants.actionName.WindowsControlAction";
    }
}
