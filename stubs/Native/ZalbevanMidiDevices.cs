// Stand-in for the MIDI device list of the Windows native layer, which is not rebuilt here. It answers
// as a system without MIDI devices would: both lists are empty.
namespace Zalbevan.Midi
{
    using System;

    /// <summary>
    /// The MIDI devices of the system, for the native API.
    /// </summary>
    public class ZalbevanMidiDevices : IZalbevanMidiDevices
    {
        public String[] GetInputDeviceNames() => Array.Empty<String>();

        public String[] GetOutputDeviceNames() => Array.Empty<String>();
    }
}
