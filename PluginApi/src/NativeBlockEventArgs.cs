namespace Zalbevan
{
    using System;

    /// <summary>
    /// NativeBlockEvent Arguments
    /// </summary>
    public abstract class NativeBlockEventArgs : EventArgs
    {
        /// <summary>
        /// Set once by the constructor and never changed, so the args can be shared between
        /// handlers; a null id is stored as given.
        /// </summary>
        private readonly String _deviceId;

        /// <summary>
        /// Gets the Device Id.
        /// </summary>
        public String DeviceId => this._deviceId;

        /// <summary>
        /// Constructor NativeBlockEventArgs
        /// </summary>
        /// <param name="deviceId"></param>
        public NativeBlockEventArgs(String deviceId)
        {
            this._deviceId = deviceId;
        }
    }
    /// <summary>
    /// NativeBlock Control Event Arguments
    /// </summary>
    public abstract class NativeBlockControlEventArgs : NativeBlockEventArgs
    {
        /// <summary>
        /// Holds the control id passed down by each derived adjustment event, so all three events
        /// for one control carry the same value.
        /// </summary>
        private readonly Int32 _controlId;

        /// <summary>
        /// Gets the _controlId
        /// </summary>
        public Int32 ControlId => this._controlId;

        /// <summary>
        /// Constructor NativeBlockControlEventArgs
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="controlId"></param>
        public NativeBlockControlEventArgs(String deviceId, Int32 controlId) : base(deviceId)
        {
            this._controlId = controlId;
        }
    }
    /// <summary>
    ///  Event Args for Adjustment Changed
    /// </summary>
    public class NativeBlockAdjustmentChangedEventArgs : NativeBlockControlEventArgs
    {
        /// <summary>
        /// Movement reported for this change event only; each value stands on its own and is not a
        /// running total since the adjustment started.
        /// </summary>
        private readonly Int32 _dx;
        private readonly Int32 _dy;

        /// <summary>
        /// Gets the _dx
        /// </summary>
        public Int32 DX => this._dx;
        /// <summary>
        /// Gets the _dy
        /// </summary>
        public Int32 DY => this._dy;
        /// <summary>
        /// Constructor NativeBlockAdjustmentChangedEventArgs
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="controlId"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public NativeBlockAdjustmentChangedEventArgs(String deviceId, Int32 controlId, Int32 dx, Int32 dy)
            : base(deviceId, controlId)
        {
            // Both axes are stored as given, with no range check, so zero or negative values reach
            // handlers unchanged.
            this._dx = dx;
            this._dy = dy;
        }
    }
    /// <summary>
    /// Event Args for Adjustment Started
    /// </summary>
    public class NativeBlockAdjustmentStartedEventArgs : NativeBlockControlEventArgs
    {
        /// <summary>
        /// Constructor NativeBlockAdjustmentStartedEventArgs
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="controlId"></param>
        public NativeBlockAdjustmentStartedEventArgs(String deviceId, Int32 controlId) : base(deviceId, controlId)
        {
        }
    }
    /// <summary>
    /// Adjustment Stopped Event Args
    /// </summary>
    public class NativeBlockAdjustmentStoppedEventArgs : NativeBlockControlEventArgs
    {
        /// <summary>
        /// Constructor NativeBlockAdjustmentStoppedEventArgs
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="controlId"></param>
        public NativeBlockAdjustmentStoppedEventArgs(String deviceId, Int32 controlId) : base(deviceId, controlId)
        {
        }
    }
}
