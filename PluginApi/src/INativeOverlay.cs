namespace Zalbevan
{
    using System;

    /// <summary>
    /// The on-screen overlay window that shows short notices above all windows: a primary text with
    /// an optional icon, and an optional secondary text and icon (an index into the overlay's own
    /// icons), as OverlayBase paints them.
    /// </summary>
    public interface INativeOverlay
    {
        void Show(String primaryText, Byte[] primaryIcon = null, String secondaryText = null, Int32 secondaryIconIndex = -1);

        void Hide();
    }
}
