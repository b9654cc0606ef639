/*
 * Keeps actions of type T in a DictionaryNoCase keyed by each action's Name, and forwards run,
 * display-name, image and device-event requests to the action found by name. Each request first
 * looks the action up through TryGetAction. It then calls a method on that action by its string
 * name through TryInvokeMethod or TryInvokeBooleanMethod. The result is false when the name is
 * unknown or the call fails, and for names and images also when the result is null. Image requests
 * first turn the PluginImageSize into a square pixel size. Subclasses add their own lookups on top
 * of this shared store.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    using SkiaSharp;

    /// <summary>
    /// T is limited to ActionEditorAction so that the method-invoking extensions can be called on
    /// every stored action.
    /// </summary>
    public abstract class ActionEditorActionCollection<T>
        where T : ActionEditorAction
    {
        /// <summary>
        /// Filled only through AddAction and emptied only by Clear; the Try methods only read from
        /// it.
        /// </summary>
        private readonly DictionaryNoCase<T> _actions = new DictionaryNoCase<T>();

        public void Clear()
        {
            this._actions.Clear();
        }

        public virtual void AddAction(T action)
        {
            // Null is rejected before action.Name is read for the key.
            action.CheckNullArgument(nameof(action));

            // Stored by indexer under action.Name, so the key always comes from the action itself.
            this._actions[action.Name] = action;
        }

        public IEnumerable<T> GetActions() =>
            this._actions.Values;

        public bool TryGetAction(string actionName, out T action) =>
            this._actions.TryGetValue(actionName, out action);

        /// <summary>
        /// Runs the action's RunCommand by name. A name with the reset prefix that matches no action
        /// runs the reset of the action it names, if that action has one.
        /// </summary>
        public bool TryRunCommand(string actionName, ActionEditorActionParameters actionParameters)
        {
            if (!this.TryGetAction(actionName, out var action) &&
                !(PluginAction.TryRemoveResetPrefix(ref actionName) && this.TryGetAction(actionName, out action) && action.HasReset))
            {
                return false;
            }

            return action.TryInvokeBooleanMethod("RunCommand", actionParameters);
        }

        public bool TryGetCommandDisplayName(string actionName, ActionEditorActionParameters actionParameters, out String displayName)
        {
            // Cleared first so that every false return leaves displayName null.
            displayName = null;

            if (!this.TryGetAction(actionName, out var action))
            {
                return false;
            }

            if (!action.TryInvokeMethod<String>("GetCommandDisplayName", out displayName, actionParameters))
            {
                return false;
            }

            // A method that runs but returns null still counts as failure.
            return displayName != null;
        }

        /// <summary>
        /// Passes stateName as an extra argument, so the action's method that takes a state is the
        /// one called. Unlike the stateful image overload, this one does not reject an empty
        /// stateName.
        /// </summary>
        public bool TryGetCommandDisplayName(string actionName, ActionEditorActionParameters actionParameters, String stateName, out String displayName)
        {
            displayName = null;

            if (!this.TryGetAction(actionName, out var action))
            {
                return false;
            }

            if (!action.TryInvokeMethod<String>("GetCommandDisplayName", out displayName, actionParameters, stateName))
            {
                return false;
            }

            return displayName != null;
        }

        public bool TryGetCommandImage(string actionName, ActionEditorActionParameters actionParameters, PluginImageSize imageSize, out BitmapImage image)
        {
            image = null;

            // The size is worked out before the lookup but is used only when an action is found.
            this.GetImageWidthAndHeight(imageSize, out var width, out var height);

            if (!this.TryGetAction(actionName, out var action))
            {
                return false;
            }

            if (!action.TryInvokeMethod<BitmapImage>("GetCommandImage", out image, actionParameters, width, height))
            {
                return false;
            }

            return image != null;
        }

        public bool TryGetCommandImage(string actionName, ActionEditorActionParameters actionParameters, String stateName, PluginImageSize imageSize, out BitmapImage image)
        {
            image = null;

            this.GetImageWidthAndHeight(imageSize, out var width, out var height);

            // A null or empty state name fails at once, before any lookup, and leaves image null.
            if (String.IsNullOrEmpty(stateName))
            {
                return false;
            }

            if (!this.TryGetAction(actionName, out var action))
            {
                return false;
            }

            if (!action.TryInvokeMethod<BitmapImage>("GetCommandImage", out image, actionParameters, stateName, width, height))
            {
                return false;
            }

            return image != null;
        }

        public bool TryProcessButtonEvent(string actionName, ActionEditorActionParameters actionParameters, DeviceButtonEvent2 deviceButtonEvent)
        {
            if (this.TryGetAction(actionName, out var action))
            {
                // First tries ProcessButtonEvent2 with the DeviceButtonEvent2 argument. When that
                // returns false, it calls ProcessButtonEvent with a DeviceButtonEvent built from
                // the same event, and that second result becomes the answer.
                if (!action.TryInvokeBooleanMethod("ProcessButtonEvent2", actionParameters, deviceButtonEvent))
                {
                    // Try the old name for the method (backward compatibility)
                    return action.TryInvokeBooleanMethod("ProcessButtonEvent", actionParameters, new DeviceButtonEvent(deviceButtonEvent));
                }

                // Reached only when the first call returned true.
                return true;
            }

            return false;
        }

        public bool TryProcessEncoderEvent(string actionName, ActionEditorActionParameters actionParameters, DeviceEncoderEvent deviceEncoderEvent)
        {
            if (this.TryGetAction(actionName, out var action))
            {
                return action.TryInvokeBooleanMethod("ProcessEncoderEvent", actionParameters, deviceEncoderEvent);
            }

            return false;
        }

        public bool TryProcessTouchEvent(string actionName, ActionEditorActionParameters actionParameters, DeviceTouchEvent deviceTouchEvent)
        {
            if (this.TryGetAction(actionName, out var action))
            {
                return action.TryInvokeBooleanMethod("ProcessTouchEvent", actionParameters, deviceTouchEvent);
            }

            return false;
        }

        protected void GetImageWidthAndHeight(PluginImageSize imageSize, out int imageWidth, out int imageHeight)
        {
            // Only Width60 gives 60; every other PluginImageSize gives 90. Height always equals
            // width, so Width60 yields 60 by 60.
            imageWidth = imageSize == PluginImageSize.Width60 ? 60 : 90;
            imageHeight = imageWidth;
        }
    }
}
