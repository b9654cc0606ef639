/*
 * Wraps raw MIDI bytes; Data returns the same array the constructor received, not a copy.
 */
namespace Zalbevan.Midi
{
    using System;

    public class MidiDeviceEventArgs : EventArgs
    {
        private readonly Byte[] _data;

        public MidiDeviceEventArgs(Byte[] data) => this._data = data;

        public Byte[] Data => this._data;
    }
}
