// The example plugin's peer: a program on this machine that talks to the plugin's web-socket
// server (press the example's Socket command; its status gives the URL) with SimpleWebSocketClient.
//
// Start: dotnet run --project examples/SocketPeer -- <url> request <text>   (prints the reply, or the timeout)
//                                                  <url> event <text>     (sends an event, prints the server's event)
//                                                  <url> badframe <text>  (sends a frame with a bad marker, then a request)
namespace Zalbevan.Example.Peer
{
    using System;
    using System.Text;
    using System.Threading;

    using Zalbevan.SimpleWebSocket;

    public static class Program
    {
        public static Int32 Main(String[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: SocketPeer <url> request|event|badframe <text>");
                return 2;
            }

            var (url, kind, text) = (args[0], args[1], String.Join(" ", args, 2, args.Length - 2));
            using (var client = new SimpleWebSocketClient())
            {
                var serverEvent = new ManualResetEventSlim();
                client.EventReceived += (s, e) =>
                {
                    Console.WriteLine($"Event from the server: '{Encoding.UTF8.GetString(e.Data)}'");
                    serverEvent.Set();
                };

                if (!client.Connect(url))
                {
                    Console.WriteLine($"Cannot connect to {url}");
                    return 1;
                }

                switch (kind)
                {
                    case "event":
                        Console.WriteLine($"Event sent: {client.Send(text)}");
                        Console.WriteLine(serverEvent.Wait(5000) ? "Done" : "No event from the server");
                        return 0;

                    case "badframe":
                        var frame = SimpleWebSocketMessage.Pack(Encoding.UTF8.GetBytes(text), 1);
                        frame[0] ^= 0xFF;
                        using (var raw = new WebSocketSharp.WebSocket(url))
                        {
                            raw.Connect();
                            raw.Send(frame);
                            Console.WriteLine($"Frame with a bad marker sent ({frame.Length} bytes)");
                        }

                        text = "name";
                        goto case "request";

                    case "request":
                        var replied = client.SendAndReceive(text, out var reply);
                        Console.WriteLine(replied ? $"Reply to '{text}': '{reply}'" : $"No reply to '{text}' within {client.MessageTimeout} ms");
                        return replied ? 0 : 1;

                    default:
                        Console.WriteLine($"Unknown kind '{kind}'");
                        return 2;
                }
            }
        }
    }
}
