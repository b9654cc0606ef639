/*
 * Carries the image a tool sends with DrawRequest; Draw disposes it after the event returns.
 */
namespace Zalbevan.Devices.Zalbevan2Devices;

using System;

public class WheelToolDrawRequestEventArgs : EventArgs
{
    private readonly BitmapImage _image;

    public BitmapImage Image => this._image;

    public WheelToolDrawRequestEventArgs(BitmapImage image) => this._image = image;
}
