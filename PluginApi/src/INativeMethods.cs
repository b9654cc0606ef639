namespace Zalbevan
{
    using System;

    /// <summary>
    /// Mouse injection and process queries of the operating system.
    /// </summary>
    public interface INativeMethods
    {
        void MouseClick(MouseButton mouseButton);

        void MouseDoubleClick(MouseButton mouseButton);

        /// <summary>
        /// Moves the pointer by the given number of pixels.
        /// </summary>
        void MouseMove(Int32 dx, Int32 dy);

        /// <summary>
        /// Turns the mouse wheel by the given number of clicks; positive turns up.
        /// </summary>
        void MouseWheelMove(Int32 clicks);

        /// <summary>
        /// The id of the first running process with this name (or bundle id), 0 when none runs.
        /// </summary>
        Int32 GetProcessId(String processNameOrBundleId);
    }
}
