/*
 * Wraps a raw MIDI message for event handlers, returning the same array it was given.
 */
using System;

namespace Zalbevan.Midi
{
    public class MidiDeviceEventArgs : EventArgs
    {
        private readonly Byte[] _data;

        public MidiDeviceEventArgs(Byte[] data) => this._data = data;

        public Byte[] Data => this._data;
    }
}
