/*
 * Adds adjustment-only lookups to the shared action store. These follow the same path as the
 * inherited command lookups: find the adjustment by name, then call its adjustment method by
 * string name. They report false on an unknown name, a failed call or a null result.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorAdjustmentCollection : ActionEditorActionCollection<ActionEditorAdjustment>
    {
        public bool TryApplyAdjustment(string actionName, ActionEditorActionParameters actionParameters, Int32 diff)
        {
            if (!this.TryGetAction(actionName, out var action))
            {
                return false;
            }

            return action.TryInvokeBooleanMethod("ApplyAdjustment", actionParameters, diff);
        }

        public bool TryGetAdjustmentDisplayName(string actionName, ActionEditorActionParameters actionParameters, out string displayName)
        {
            // Set to null first so every false path leaves it null.
            displayName = null;

            if (!this.TryGetAction(actionName, out var action))
            {
                return false;
            }

            if (!action.TryInvokeMethod<String>("GetAdjustmentDisplayName", out displayName, actionParameters))
            {
                return false;
            }

            return displayName != null;
        }

        public bool TryGetAdjustmentImage(string actionName, ActionEditorActionParameters actionParameters, PluginImageSize imageSize, out BitmapImage image)
        {
            image = null;

            // Uses the same size mapping as the command images: Width60 gives 60 by 60, all other
            // sizes 90 by 90.
            this.GetImageWidthAndHeight(imageSize, out var width, out var height);

            if (!this.TryGetAction(actionName, out var action))
            {
                return false;
            }

            if (!action.TryInvokeMethod<BitmapImage>("GetAdjustmentImage", out image, actionParameters, width, height))
            {
                return false;
            }

            return image != null;
        }
    }
}
