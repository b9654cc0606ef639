namespace Zalbevan.Tests
{
    using System;
    using System.Text;
    using System.Threading;

    using Xunit;

    using Zalbevan.SimpleWebSocket;

    public class WebSocketTests
    {
        /// <summary>
        /// A server as a plugin writes one: it answers "ping", leaves other requests unanswered
        /// and acknowledges each event with an event.
        /// </summary>
        private sealed class PingServer : SimpleWebSocketServer
        {
            public readonly ManualResetEventSlim EventReceived = new ManualResetEventSlim();

            public PingServer()
                : base(Encoding.UTF8)
            {
            }

            public Int32 FixedPort { get; set; }

            public override Boolean Start() => this.StartServer(this.FixedPort, "/ping", null);

            protected override String ProcessMessage(String message) => message == "ping" ? "pong" : null;

            protected override void ProcessEvent(String message)
            {
                this.EventReceived.Set();
                this.SendEvent("ack " + message);
            }
        }

        [Fact]
        public void RequestsRepliesAndEventsGoBothWays()
        {
            using (var server = new PingServer { FixedPort = NetworkHelpers.GetFreeTcpPort() })
            using (var client = new SimpleWebSocketClient { MessageTimeout = 5000 })
            {
                Assert.True(server.Start());
                Assert.Equal(server.FixedPort, server.Port);
                var serverEvent = new ManualResetEventSlim();
                String eventText = null;
                client.EventReceived += (s, e) => { eventText = Encoding.UTF8.GetString(e.Data); serverEvent.Set(); };
                Assert.True(client.Connect($"ws://127.0.0.1:{server.Port}/ping"));

                Assert.True(client.SendAndReceive("ping", out var reply));
                Assert.Equal("pong", reply);

                Assert.True(client.Send("hello"));
                Assert.True(server.EventReceived.Wait(5000));
                Assert.True(serverEvent.Wait(5000));
                Assert.Equal("ack hello", eventText);

                // A request the server doesn't answer times out.
                client.MessageTimeout = 300;
                Assert.False(client.SendAndReceive("unknown", out reply));
                Assert.Null(reply);
            }
        }

        [Fact]
        public void FramesCarryMarkerIdHashAndLength()
        {
            var payload = Encoding.UTF8.GetBytes("hello");
            var frame = SimpleWebSocketMessage.Pack(payload, 7);

            Assert.Equal(25, frame.Length);
            Assert.True(SimpleWebSocketMessage.TryUnpack(frame, out var unpacked, out var id));
            Assert.Equal(7, id);
            Assert.Equal(payload, unpacked);
            Assert.True(SimpleWebSocketMessage.TryUnpack(SimpleWebSocketMessage.Pack(Array.Empty<Byte>(), 0), out unpacked, out _));
            Assert.Empty(unpacked);

            Assert.False(SimpleWebSocketMessage.TryUnpack(Damaged(frame, 0), out _, out _));   // marker
            Assert.False(SimpleWebSocketMessage.TryUnpack(Damaged(frame, 8), out _, out _));   // hash
            Assert.False(SimpleWebSocketMessage.TryUnpack(Damaged(frame, 16), out _, out _));  // length
            Assert.False(SimpleWebSocketMessage.TryUnpack(Damaged(frame, 22), out _, out _));  // payload
            Assert.False(SimpleWebSocketMessage.TryUnpack(frame[..24], out _, out _));
            Assert.False(SimpleWebSocketMessage.TryUnpack(frame[..19], out _, out _));
            Assert.False(SimpleWebSocketMessage.TryUnpack(null, out _, out _));
        }

        private static Byte[] Damaged(Byte[] frame, Int32 index)
        {
            var copy = (Byte[])frame.Clone();
            copy[index] ^= 0x5A;
            return copy;
        }
    }
}
