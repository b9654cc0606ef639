// Stand-in for the on-screen overlay window of the Windows native layer, which is not rebuilt here.
// There is no screen: the project's OverlayBase paints each notice onto a surface in memory, which
// is written to a PNG file (its path is printed); hiding is written to the trace.
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using SkiaSharp;

    /// <summary>
    /// The overlay window of the native API.
    /// </summary>
    public class NativeOverlay : OverlayBase, INativeOverlay
    {
        public NativeOverlay()
            : base(new List<Byte[]>(), SKData.Create(SKTypeface.Default.OpenStream()).AsStream(), 1.0f)
        {
            this.Surface = SKSurface.Create(new SKImageInfo((Int32)this.Size.Width, (Int32)this.Size.Height));
        }

        public String ImageFilePath { get; } = Path.Combine(Path.GetTempPath(), "zalbevan-overlay.png");

        public override void Show(String primaryText, Byte[] primaryIcon = null, String secondaryText = null, Int32 secondaryIconIndex = -1)
        {
            base.Show(primaryText, primaryIcon, secondaryText, secondaryIconIndex);
            this.OnPaint();
            using (var image = this.Surface.Snapshot())
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            {
                File.WriteAllBytes(this.ImageFilePath, data.ToArray());
            }

            Console.WriteLine($"[overlay] \"{primaryText}\" {secondaryText} painted to {this.ImageFilePath}");
        }

        public override void Hide() => Tracer.Trace("NativeOverlay: hidden");
    }
}
