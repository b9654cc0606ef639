namespace Zalbevan
{
    using System;
    /// <summary>
    /// INativeBlock interface
    /// </summary>
    public interface INativeBlock
    {
        /// <summary>
        /// Reports success as a Boolean rather than throwing, so callers must check the result when
        /// the process has no main window.
        /// </summary>
        Boolean SetMainWindowTopMostAndNoActive(Int32 processId);

        /// <summary>
        /// Event for adjustment Started
        /// </summary>
        event EventHandler<NativeBlockAdjustmentStartedEventArgs> AdjustmentStarted;

        /// <summary>
        /// Event for adjustment Changed
        /// </summary>
        event EventHandler<NativeBlockAdjustmentChangedEventArgs> AdjustmentChanged;

        /// <summary>
        /// Event to raise adjustment stopped
        /// </summary>
        event EventHandler<NativeBlockAdjustmentStoppedEventArgs> AdjustmentStopped;

        /// <summary>
        /// Start Adjustment of the control
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="controlId"></param>
        /// <returns></returns>
        Boolean StartAdjustment(String deviceId, Int32 controlId);

        /// <summary>
        /// Edge values match NativeBlockEdge; None is zero, so it is the value of a default edge.
        /// </summary>
        Boolean DockWindow(Int32 processId, NativeBlockEdge edge);
    }

    /// <summary>
    /// Numbering starts at None = 0 so an unset field or a default value means no edge, never Left.
    /// </summary>
    public enum NativeBlockEdge
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 3,
        Bottom = 4
    }
}
