namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Threading;
    using System.Threading.Tasks;

    using Xunit;

    using Zalbevan.Host;

    /// <summary>
    /// The service's named pipe: the client against the host's service, then the client's failure
    /// paths against no server and against a server that answers badly.
    /// </summary>
    [Collection("HostService")]
    public class ServicePipeTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        [Fact]
        public void ClientTalksToTheService()
        {
            var directory = TestPaths.NewTemporaryDirectory();
            var host = new PluginHost(Path.Combine(directory, "plugins"), Path.Combine(directory, "settings.json"));
            using var service = new HostService(host);
            Assert.True(service.Start(), "The service could not start (is another host running?)");
            try
            {
                Assert.Equal(Environment.ProcessId, ZalbevanServiceNamedPipe.Ping());
                Assert.Equal(service.WebSocketPort, ZalbevanServiceNamedPipe.GetWebSocketPort());
                Assert.True(ZalbevanServiceNamedPipe.StartConfigurationUi());
                Assert.True(ZalbevanServiceNamedPipe.StopConfigurationUi());
                Assert.False(service.IsStopRequested);
            }
            finally
            {
                // Stopping through the pipe also ends the pipe.
                Assert.True(ZalbevanServiceNamedPipe.StopZalbevanService());
                Assert.True(service.IsStopRequested);
                Assert.True(SpinWait.SpinUntil(() => ZalbevanServiceNamedPipe.Ping() == -1, Timeout));
                host.UnloadAll();
            }
        }

        [Fact]
        public void ClientFailsWithoutAGoodAnswer()
        {
            // No server: nothing is sent.
            Assert.Equal(-1, ZalbevanServiceNamedPipe.Ping());
            Assert.Equal(-1, ZalbevanServiceNamedPipe.GetWebSocketPort());
            Assert.False(ZalbevanServiceNamedPipe.StopZalbevanService());
            Assert.False(ZalbevanServiceNamedPipe.TrySendPipeMessage("ping", out var response));
            Assert.Null(response);

            // A server that answers each request with the next reply; null closes without one.
            var replies = new[] { "port 1", " 42 ", null, null };
            using var pipe = new NamedPipeServerStream(ZalbevanServiceNamedPipe.Name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte);
            var server = Task.Run(() =>
            {
                foreach (var reply in replies)
                {
                    pipe.WaitForConnection();
                    var reader = new StreamReader(pipe);
                    reader.ReadLine();
                    if (reply != null)
                    {
                        var writer = new StreamWriter(pipe);
                        writer.WriteLine(reply);
                        writer.Flush();
                        reader.ReadLine();
                    }
                    pipe.Disconnect();
                }
            });

            Assert.Equal(-1, ZalbevanServiceNamedPipe.GetWebSocketPort());
            Assert.Equal(42, ZalbevanServiceNamedPipe.Ping());
            Assert.Equal(-1, ZalbevanServiceNamedPipe.Ping());
            // A server that closes without a reply still counts as sent.
            Assert.True(ZalbevanServiceNamedPipe.StopConfigurationUi());
            Assert.True(server.Wait(Timeout));
        }
    }
}
