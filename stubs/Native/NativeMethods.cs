// Stand-in for the mouse injection and process queries of the Windows native layer, which is not
// rebuilt here. Mouse input goes to InputSender, which records it instead of sending it; process ids
// come from this machine's real processes.
namespace Zalbevan
{
    using System;

    using Zalbevan.NewInputSender;

    /// <summary>
    /// Mouse input and process queries of the native API.
    /// </summary>
    public class NativeMethods : INativeMethods
    {
        public void MouseClick(MouseButton mouseButton)
            => InputSender.Send(this, $"Mouse click: {mouseButton} button");

        public void MouseDoubleClick(MouseButton mouseButton)
            => InputSender.Send(this, $"Mouse double click: {mouseButton} button");

        public void MouseMove(Int32 dx, Int32 dy)
            => InputSender.Send(this, $"Mouse move: by {dx}, {dy} pixels");

        public void MouseWheelMove(Int32 clicks)
            => InputSender.Send(this, $"Mouse wheel: {clicks} clicks");

        public Int32 GetProcessId(String processNameOrBundleId)
        {
            foreach (var process in NativeApiHelpers.GetProcesses())
            {
                if (process.ProcessName.EqualsNoCase(processNameOrBundleId))
                {
                    return process.ProcessId;
                }
            }
            return 0;
        }
    }
}
