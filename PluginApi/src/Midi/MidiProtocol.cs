/*
 * Declares MIDI callback signatures: a short message as status plus two data bytes, a packed
 * 32-bit message with two parameters, and a byte array.
 */
namespace Zalbevan.Midi
{
    using System;

    public delegate void MidiShortMessageEventHandler(Byte status, Byte data1, Byte data2);

    public delegate void MidiMessageEventHandler(UInt32 message, UInt32 param1, UInt32 param2);

    public delegate void MidiLongMessageEventHandler(Byte[] data);
}
