namespace Zalbevan.Midi
{
    using System;

    /// <summary>
    /// One MIDI in/out device.
    /// </summary>
    public interface IMidiDevice : IDisposable
    {
        event MidiShortMessageEventHandler ShortMessageReceived;

        event MidiLongMessageEventHandler LongMessageReceived;

        Boolean Open(String inputDeviceName, String outputDeviceName);

        void Close();

        void SendShortMessage(Byte status, Byte data1, Byte data2);

        void SendLongMessage(Byte[] data);
    }
}
