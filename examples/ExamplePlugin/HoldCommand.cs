namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// A command that takes the device's button and touch events itself: a press holds it, a
    /// release lets it go, and a touch is shown with its kind and movement.
    /// </summary>
    public class HoldCommand : PluginDynamicCommand
    {
        private String _state = "Released";

        public HoldCommand()
            : base("Hold", "Shows presses, releases and touches", "Example")
        {
        }

        protected override Boolean OnLoad()
        {
            this.IsEnabled = true;
            return true;
        }

        protected override Boolean ProcessButtonEvent2(String actionParameter, DeviceButtonEvent2 buttonEvent)
        {
            if (buttonEvent.EventType != DeviceButtonEventType.Press && buttonEvent.EventType != DeviceButtonEventType.Release)
            {
                return false;
            }

            this._state = buttonEvent.EventType == DeviceButtonEventType.Press ? "Held" : "Released";
            this.ActionImageChanged();
            return true;
        }

        protected override Boolean ProcessTouchEvent(String actionParameter, DeviceTouchEvent touchEvent)
        {
            this._state = $"{touchEvent.EventType} {touchEvent.DeltaX},{touchEvent.DeltaY}";
            this.ActionImageChanged();
            return true;
        }

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => this._state;
    }
}
