/*
 * Carries a VibrateRequest; the waveform index is passed on unchanged and defaults to -1 in
 * Vibrate.
 */
namespace Zalbevan.Devices.Zalbevan2Devices;

using System;

public class WheelToolVibrateRequestEventArgs
{
    private readonly Int32 _waveformIndex;

    public Int32 WaveformIndex => this._waveformIndex;

    public WheelToolVibrateRequestEventArgs(Int32 waveformIndex) => this._waveformIndex = waveformIndex;
}
