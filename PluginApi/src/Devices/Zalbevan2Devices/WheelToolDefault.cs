/*
 * Simplest tool: shows a fixed embedded image and keeps every base hook's default behavior.
 */
namespace Zalbevan.Devices.Zalbevan2Devices;


public class WheelToolDefault : WheelTool
{
    public WheelToolDefault() : base("Stare", null) { }

    /// <summary>
    /// Each call reads a new image, which matches Draw disposing every image it sends.
    /// </summary>
    protected override BitmapImage CreateImage() => EmbeddedResources.ReadImage("Zalbevan.Devices.Zalbevan2Devices.Tools.Stare.png");
}
