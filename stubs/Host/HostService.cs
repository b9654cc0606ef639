// Part of the stand-in for the host software (see Program.cs): its background service, with the named pipe and the control bus.
namespace Zalbevan.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Newtonsoft.Json.Linq;

    using Zalbevan.Service;
    using Zalbevan.SimpleWebSocket;

    /// <summary>
    /// The host's background service: the named pipe (ping, getwebsocketport, startui, stopui,
    /// stopzalbevanservice) and the control bus on a loopback web socket, where packages are
    /// installed and plugins uninstalled by name; each finishes with a PluginInstallationFinished
    /// event.
    /// </summary>
    public class HostService : SimpleWebSocketServer
    {
        private readonly PluginHost _host;

        private readonly ManualResetEventSlim _stopRequested = new ManualResetEventSlim();

        private Thread _pipeThread;

        public HostService(PluginHost host)
            : base(Encoding.UTF8)
        {
            this._host = host;
        }

        public Int32 WebSocketPort => this.Port;

        public Boolean IsStopRequested => this._stopRequested.IsSet;

        public WaitHandle StopRequestedWaitHandle => this._stopRequested.WaitHandle;

        public void RequestStop() => this._stopRequested.Set();

        public override Boolean Start()
        {
            // One service per machine: a running one answers on the pipe.
            if (ZalbevanServiceNamedPipe.Ping() >= 0 || !this.StartServer(0, ControlBusClient.WebSocketPath, null))
            {
                return false;
            }

            // The pipe listens before Start returns, so a client that comes right after finds it.
            var pipe = Helpers.IsWindows() ? null : CreatePipe();
            this._pipeThread = new Thread(() => this.ServePipe(pipe)) { IsBackground = true, Name = "HostService pipe" };
            this._pipeThread.Start();
            return true;
        }

        /// <summary>
        /// Off Windows, also ends the pipe loop, woken by one last ping, so the pipe is free for the next service.
        /// </summary>
        public override void Stop()
        {
            this.RequestStop();
            if (this._pipeThread != null)
            {
                ZalbevanServiceNamedPipe.Ping();
                this._pipeThread.Join(1000);
            }

            base.Stop();
        }

        /// <summary>
        /// On Windows the project's NamedPipeServer serves the pipe; elsewhere its access-control
        /// calls can't run, so the same line-in, line-out loop runs here on a plain pipe.
        /// </summary>
        private void ServePipe(NamedPipeServerStream firstPipe)
        {
            if (Helpers.IsWindows())
            {
                new NamedPipeServer(ZalbevanServiceNamedPipe.Name).Run(this.OnPipeMessage);
                return;
            }

            while (!this.IsStopRequested)
            {
                try
                {
                    using (var pipe = firstPipe ?? CreatePipe())
                    {
                        firstPipe = null;
                        // One pipe for every client, disconnected after each as NamedPipeServer does:
                        // it keeps listening, so a client that connects before the next wait still
                        // gets through within its short connect timeout.
                        while (!this.IsStopRequested)
                        {
                            pipe.WaitForConnection();
                            var reader = new StreamReader(pipe);
                            var writer = new StreamWriter(pipe);
                            String message;
                            while ((message = reader.ReadLine()) != null)
                            {
                                this.OnPipeMessage(message.Trim(), reader, writer);
                                writer.Flush();
                            }

                            pipe.Disconnect();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Warning(ex, "HostService: pipe client failed");
                }
            }
        }

        private static NamedPipeServerStream CreatePipe() => new NamedPipeServerStream(ZalbevanServiceNamedPipe.Name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte);

        private void OnPipeMessage(String message, StreamReader reader, StreamWriter writer)
        {
            switch (message.ToLowerInvariant())
            {
                case "ping":
                    writer.WriteLine(Environment.ProcessId);
                    break;
                case "getwebsocketport":
                    writer.WriteLine(this.Port);
                    break;
                case "startui":
                case "stopui":
                    Console.WriteLine($"[service] {message}: the configuration UI is not part of this stand-in");
                    writer.WriteLine("OK");
                    break;
                case "stopzalbevanservice":
                    Console.WriteLine("[service] stop requested");
                    writer.WriteLine("OK");
                    this.RequestStop();
                    break;
                default:
                    writer.WriteLine("ERROR");
                    break;
            }
        }

        protected override String ProcessMessage(String text)
        {
            if (!JsonHelpers.TryDeserializeObject<WebExtensionMessage>(text, out var message) || message?.Name == null)
            {
                return Reply(false);
            }

            Console.WriteLine($"[service] {message.Name}");
            switch (message.Name)
            {
                case ControlBusClient.IsPluginInstalledMessageName:
                    var reply = new JObject { ["ok"] = true, ["installed"] = this._host.IsInstalled(message.Parameters.GetValueOrDefault("pluginName") ?? "") };
                    return reply.ToString(Newtonsoft.Json.Formatting.None);

                case ControlBusClient.InstallPluginFromFileMessageName:
                    var path = message.Parameters.GetValueOrDefault("path");
                    Task.Run(() => this.SendFinished("install", this._host.Install(path, out var pluginName), pluginName));
                    return Reply(true);

                case ControlBusClient.UninstallPluginFromNameMessageName:
                    var name = message.Parameters.GetValueOrDefault("pluginName");
                    Task.Run(() => this.SendFinished("uninstall", this._host.Uninstall(name), name));
                    return Reply(true);

                default:
                    return Reply(false);
            }
        }

        private static String Reply(Boolean ok) => new JObject { ["ok"] = ok }.ToString(Newtonsoft.Json.Formatting.None);

        private void SendFinished(String action, Int32 errorCode, String pluginName)
        {
            var message = new WebExtensionMessage(ControlBusClient.PluginInstallationFinishedMessageName);
            message.Parameters[ControlBusClient.EventKeyParameterName] = action;
            message.Parameters["pluginName"] = pluginName;
            message.Parameters["errorCode"] = errorCode.ToString();
            Console.WriteLine($"[service] {action} of '{pluginName}' finished with error code {errorCode}");
            this.SendEvent(JsonHelpers.SerializeObject(message));
        }
    }
}
