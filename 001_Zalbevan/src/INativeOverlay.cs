namespace Zalbevan
{
    using System;

    /// <summary>
    /// The on-screen overlay window that shows short notices (texts and icons) above all windows.
    /// </summary>
    public interface INativeOverlay
    {
        void Show(String[] texts, BitmapImage[] icons);

        void Hide();
    }
}
