// Stand-in for the on-screen overlay window of the Windows native layer, which is not rebuilt here.
// There is no screen: what the overlay would show, and when it would hide, is written to the trace.
namespace Zalbevan
{
    using System;

    /// <summary>
    /// The overlay window of the native API.
    /// </summary>
    public class NativeOverlay : INativeOverlay
    {
        public void Show(String[] texts, BitmapImage[] icons)
            => Tracer.Trace($"NativeOverlay: shows \"{String.Join("\", \"", texts ?? Array.Empty<String>())}\" with {icons?.Length ?? 0} icons");

        public void Hide() => Tracer.Trace("NativeOverlay: hidden");
    }
}
