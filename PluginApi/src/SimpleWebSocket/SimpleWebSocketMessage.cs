/*
 * Frames a byte payload for the WebSocket channel and checks frames coming back. Pack writes a
 * 20-byte header (signature, message ID, 64-bit payload hash, payload length) followed by the
 * payload. TryUnpack reads the same fields in the same order and accepts a frame only if the
 * signature, exact length and hash all match. Both methods log any exception and report failure
 * instead of throwing.
 */
using System;
using System.IO;

namespace Zalbevan.SimpleWebSocket
{
    public static class SimpleWebSocketMessage
    {
        private const uint Sig = 0x53f8ea07;
        /// <summary>
        /// Header size is 4 bytes of signature, 4 of message ID, 8 of hash and 4 of length, 20 in
        /// all; it is both the minimum frame size and the payload offset.
        /// </summary>
        private const Int32 NonSigBytes = sizeof(uint) + sizeof(uint) + sizeof(UInt64) + sizeof(Int32);

        public static Byte[] Pack(Byte[] payload, Int32 messageId)
        {
            try
            {
                // A null payload is framed like an empty one, with length 0 and the hash of an
                // empty array, so TryUnpack returns an empty array, not null.
                var payloadLength = payload?.Length ?? 0;

                // Capacity equals the full frame size, so GetBuffer below returns an array with no
                // unused tail; a 5-byte payload gives 25 bytes.
                using (var stream = new MemoryStream(payloadLength + NonSigBytes))
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        // Field order and widths must match the reads in TryUnpack.
                        writer.Write((UInt32)Sig);
                        writer.Write(messageId);

                        var kh = (payload ?? Array.Empty<Byte>()).GetKnuthHash();
                        writer.Write((UInt64)kh);
                        writer.Write(payloadLength);

                        if (payloadLength > 0)
                        {
                            writer.Write(payload);
                        }

                        writer.Flush();
                    }

                    stream.Flush();

                    return stream.GetBuffer();
                }
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex, "PluginApi: SimpleWebSocketMessage::Pack() failed.");

                return null;
            }
        }

        public static Boolean TryUnpack(Byte[] data, out byte[] payload, out Int32 messageId)
        {
            payload = null;
            // messageId and payload are assigned as reading proceeds, so after a later check fails
            // they can hold values from the rejected frame; only the return value signals success.
            messageId = -1;

            try
            {
                if (data == null)
                {
                    Tracer.Error("PluginApi: SimpleWebSocketMessage::Unpack() failed. Message was null.");

                    return false;
                }

                var size = data.Length;
                if (size < NonSigBytes)
                {
                    Tracer.Error($"PluginApi: SimpleWebSocketMessage::Unpack() failed. Message only contained {size} bytes. Expected at least {NonSigBytes}");

                    return false;
                }

                using (var stream = new MemoryStream(data))
                {
                    using (var reader = new BinaryReader(stream))
                    {
                        if (reader.ReadUInt32() != Sig)
                        {
                            Tracer.Error("PluginApi: SimpleWebSocketMessage::Unpack() failed. Signature mismatch.");

                            return false;
                        }

                        messageId = reader.ReadInt32();

                        var knuthHash = reader.ReadUInt64();
                        var payloadLength = reader.ReadInt32();

                        // An exact match rejects both truncated frames and frames with trailing
                        // bytes: a 25-byte frame must declare exactly 5 payload bytes.
                        if (payloadLength != (size - NonSigBytes))
                        {
                            Tracer.Error("PluginApi: SimpleWebSocketMessage::Unpack() failed. Payload length mismatch.");

                            return false;
                        }

                        payload = reader.ReadBytes(payloadLength);

                        if (payload.Length != payloadLength)
                        {
                            Tracer.Error("PluginApi: SimpleWebSocketMessage::Unpack() failed. Message read fewer bytes than expected.");

                            return false;
                        }

                        // The hash is recomputed with the function Pack used, catching corruption
                        // that leaves the length intact.
                        if (knuthHash != payload.GetKnuthHash())
                        {
                            Tracer.Error("PluginApi: SimpleWebSocketMessage::Unpack() failed. Message corrupt due to Knuth hash mismatch.");

                            return false;
                        }

                        return true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex, "PluginApi: SimpleWebSocketMessage::Unpack() failed.");
            }

            return false;
        }
    }
}
