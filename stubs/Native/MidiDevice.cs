// Stand-in for a MIDI in/out device of the Windows native layer, which is not rebuilt here. Only the
// devices that ZalbevanMidiDevices lists can be opened, and on a system without MIDI devices that is
// none: Open fails, nothing is received, and messages cannot be sent.
namespace Zalbevan.Midi
{
    using System;

    /// <summary>
    /// One MIDI in/out device of the native API.
    /// </summary>
    public class MidiDevice : IMidiDevice
    {
        private Boolean _isOpen;

        public event MidiShortMessageEventHandler ShortMessageReceived;

        public event MidiLongMessageEventHandler LongMessageReceived;

        public Boolean Open(String inputDeviceName, String outputDeviceName)
        {
            var midiDevices = new ZalbevanMidiDevices();
            if (!midiDevices.GetInputDeviceNames().ContainsNoCase(inputDeviceName) || !midiDevices.GetOutputDeviceNames().ContainsNoCase(outputDeviceName))
            {
                Tracer.Warning($"MidiDevice: cannot open input '{inputDeviceName}' and output '{outputDeviceName}': no such MIDI device");
                return false;
            }

            this._isOpen = true;
            return true;
        }

        public void Close() => this._isOpen = false;

        public void SendShortMessage(Byte status, Byte data1, Byte data2)
        {
            if (!this._isOpen)
            {
                Tracer.Warning($"MidiDevice: cannot send short message {status:X2} {data1:X2} {data2:X2}: the device is not open");
                return;
            }
            Tracer.Trace($"MidiDevice: short message {status:X2} {data1:X2} {data2:X2} sent");
        }

        public void SendLongMessage(Byte[] data)
        {
            if (!this._isOpen)
            {
                Tracer.Warning($"MidiDevice: cannot send a {data?.Length ?? 0}-byte message: the device is not open");
                return;
            }
            Tracer.Trace($"MidiDevice: {data?.Length ?? 0}-byte message sent");
        }

        public void Dispose() => this.Close();
    }
}
