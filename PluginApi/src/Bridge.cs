/*
 * Relays change notifications from plugin actions to the host through four callbacks handed in at
 * construction. The four cover parameter changes, image changes, adjustment-value changes and
 * multistate changes. Each forwarding method passes its arguments straight to the matching
 * delegate, with no queuing or filtering, so the callback runs synchronously on the caller's
 * thread. PluginDynamicAction receives a Bridge in Init and calls it from its change helpers.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;
    using System.Runtime.CompilerServices;
    internal class Bridge
    {
        private readonly Action<bool, bool> _parametersChangedCallback;
        private readonly Action<string, string> _actionImageChanged;
        private readonly Action<string, string, PluginAdjustmentValue> _actionAdjustmentValueChanged;
        private readonly Action<string, string, int, PluginMultistateDynamicCommandState> _actionStateChanged;

        /// <summary>
        /// Every callback is required: a null argument throws ArgumentNullException, so after
        /// construction each field holds a delegate.
        /// </summary>
        public Bridge(Action<bool, bool> parametersChangedCallback, Action<string, string> actionImageChanged, Action<string, string, PluginAdjustmentValue> actionAdjustmentValueChanged, Action<string, string, int, PluginMultistateDynamicCommandState> actionStateChanged)
        {
            this._parametersChangedCallback = parametersChangedCallback ?? throw new ArgumentNullException(nameof(parametersChangedCallback));
            this._actionImageChanged = actionImageChanged ?? throw new ArgumentNullException(nameof(actionImageChanged));
            this._actionAdjustmentValueChanged = actionAdjustmentValueChanged ?? throw new ArgumentNullException(nameof(actionAdjustmentValueChanged));
            this._actionStateChanged = actionStateChanged ?? throw new ArgumentNullException(nameof(actionStateChanged));
        }

        /// <summary>
        /// busy and synchronous are forwarded unchanged; what they mean is decided by the receiving
        /// callback.
        /// </summary>
        public void ParametersChanged(bool busy, bool synchronous)
        {
            this._parametersChangedCallback?.Invoke(busy, synchronous);
        }

        public void ActionImageChanged(string action, string actionParameter)
        {
            this._actionImageChanged.Invoke(action, actionParameter);
        }

        public void ActionAdjustmentValueChanged(string action, string actionParameter, PluginAdjustmentValue adjustmentValue)
        {
            this._actionAdjustmentValueChanged.Invoke(action, actionParameter, adjustmentValue);
        }

        /// <summary>
        /// actionStateIndex and actionState are passed on as given; the index is not range-checked
        /// here.
        /// </summary>
        public void ActionStateChanged(string action, string actionParameter, int actionStateIndex, PluginMultistateDynamicCommandState actionState)
        {
            this._actionStateChanged.Invoke(action, actionParameter, actionStateIndex, actionState);
        }
    }
}
