namespace Zalbevan.Midi
{
    using System;

    /// <summary>
    /// The MIDI devices of the system.
    /// </summary>
    public interface IZalbevanMidiDevices
    {
        String[] GetInputDeviceNames();

        String[] GetOutputDeviceNames();
    }
}
