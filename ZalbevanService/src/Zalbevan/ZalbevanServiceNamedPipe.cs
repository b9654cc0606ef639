/*
 * Client side of a line-based request/reply exchange with a service over a local named pipe. Each
 * public helper sends one fixed text command and reads a single reply line. All traffic goes
 * through TrySendPipeMessage, which opens a fresh connection per call. Numeric queries turn a
 * failed exchange or an unparseable reply into -1, and command helpers only report whether the
 * exchange completed.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace Zalbevan
{
    public static class ZalbevanServiceNamedPipe
    {
        public static readonly String Name = "zalbevanservice";

        public static Int32 GetWebSocketPort()
        {
            return GetPort("getwebsocketport");
        }

        private static Int32 GetPort(String message)
        {
            if (ZalbevanServiceNamedPipe.TrySendPipeMessage(message, out String response))
            {
                if (Int32.TryParse(response, out Int32 port))
                {
                    return port;
                }
            }

            // For example, a reply of "abc" or a failed send both end here as -1.
            return -1;
        }

        public static Boolean StartConfigurationUi()
        {
            return ZalbevanServiceNamedPipe.TrySendPipeMessage("startui", out _);
        }

        public static Boolean StopConfigurationUi()
        {
            return ZalbevanServiceNamedPipe.TrySendPipeMessage("stopui", out _);
        }

        public static Boolean StopZalbevanService()
        {
            return ZalbevanServiceNamedPipe.TrySendPipeMessage("stopzalbevanservice", out _);
        }

        public static Int32 Ping()
        {
            if (ZalbevanServiceNamedPipe.TrySendPipeMessage("ping", out String response))
            {
                if (Int32.TryParse(response, out Int32 reply))
                {
                    return reply;
                }
            }

            return -1;
        }

        public static Boolean TrySendPipeMessage(String request, out String response)
        {
            try
            {
                using (var pipeClient = new NamedPipeClientStream(Name))
                {
                    // Waits at most 10 milliseconds for the server. If none is listening, this
                    // throws, and the catch returns false.
                    pipeClient.Connect(10);
                    using (var reader = new StreamReader(pipeClient))
                    {
                        using (var writer = new StreamWriter(pipeClient))
                        {
                            Tracer.Trace("ZalbevanServiceNamedPipe: Sending " + request);

                            writer.WriteLine(request);
                            // Flushing before reading pushes the request out of the writer's
                            // buffer; otherwise ReadLine could block waiting on a reply to a
                            // request the server never received.
                            writer.Flush();

                            // If the server closes without sending a line, response is null but
                            // the method still returns true.
                            response = reader.ReadLine()?.Trim();

                            Tracer.Trace("ZalbevanServiceNamedPipe: Received " + response);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning("ZalbevanServiceNamedPipe Error", ex);
                response = null;
                return false;
            }
        }
    }
}
