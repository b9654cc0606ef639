// Part of the stand-in for the telemetry ingestion service (see Program.cs): the loopback listener that takes the posts.
namespace Zalbevan.TelemetryReceiver
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A loopback HTTP listener that takes the telemetry client's posts to .../track (a gzip'd or
    /// plain body of one JSON item per line), answers with the ingestion service's summary and
    /// raises ItemReceived for each item.
    /// </summary>
    public sealed class TelemetryReceiver : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        private readonly List<JObject> _items = new List<JObject>();

        private Thread _thread;

        public event EventHandler<JObject> ItemReceived;

        /// <summary>
        /// Port 0 takes a free one.
        /// </summary>
        public TelemetryReceiver(Int32 port)
        {
            this.Port = port > 0 ? port : GetFreePort();
            this.Endpoint = $"http://127.0.0.1:{this.Port}/";
            this._listener.Prefixes.Add(this.Endpoint);
        }

        public Int32 Port { get; }

        public String Endpoint { get; }

        /// <summary>
        /// The connection string that points the telemetry client here.
        /// </summary>
        public String ConnectionString => $"InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint={this.Endpoint}";

        public JObject[] Items
        {
            get
            {
                lock (this._items)
                {
                    return this._items.ToArray();
                }
            }
        }

        public void Start()
        {
            this._listener.Start();
            this._thread = new Thread(this.Serve) { IsBackground = true, Name = "TelemetryReceiver" };
            this._thread.Start();
        }

        public void Dispose()
        {
            if (this._listener.IsListening)
            {
                this._listener.Stop();
            }

            this._listener.Close();
        }

        /// <summary>
        /// Waits until an item that matches has arrived (or has already), or the timeout passes.
        /// </summary>
        public JObject WaitForItem(Func<JObject, Boolean> match, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (this._items)
            {
                while (true)
                {
                    var item = this._items.FirstOrDefault(match);
                    var left = deadline - DateTime.UtcNow;
                    if (item != null || left <= TimeSpan.Zero)
                    {
                        return item;
                    }

                    Monitor.Wait(this._items, left);
                }
            }
        }

        /// <summary>
        /// One line for an item: its kind, name (or exception), properties and measurements.
        /// </summary>
        public static String Describe(JObject item)
        {
            var baseData = item.SelectToken("data.baseData") as JObject ?? new JObject();
            var exception = baseData["exceptions"]?.FirstOrDefault();
            var name = exception != null ? $"{exception["typeName"]}: {exception["message"]}" : baseData.Value<String>("name");
            var properties = (baseData["properties"] as JObject)?.Properties().Select(p => $"{p.Name}={p.Value}") ?? Enumerable.Empty<String>();
            var measurements = (baseData["measurements"] as JObject)?.Properties().Select(p => $"{p.Name}={p.Value}") ?? Enumerable.Empty<String>();
            return $"[item] {item.SelectToken("data.baseType")} '{name}' properties: {String.Join(", ", properties)}; measurements: {String.Join(", ", measurements)}";
        }

        private static Int32 GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void Serve()
        {
            while (this._listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this._listener.GetContext();
                }
                catch (Exception) when (!this._listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }

                this.Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var lines = Array.Empty<String>();
            var status = 200;
            if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/track", StringComparison.OrdinalIgnoreCase))
            {
                status = 404;
            }
            else
            {
                var body = request.InputStream;
                if (String.Equals(request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
                {
                    body = new GZipStream(body, CompressionMode.Decompress);
                }

                using (var reader = new StreamReader(body, Encoding.UTF8))
                {
                    lines = reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                }
            }

            var accepted = 0;
            foreach (var line in lines)
            {
                JObject item;
                try
                {
                    // Dates stay as sent, not turned into this machine's date format.
                    item = JsonConvert.DeserializeObject<JObject>(line, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[receiver] not a JSON item: {ex.Message}");
                    continue;
                }

                accepted++;
                lock (this._items)
                {
                    this._items.Add(item);
                    Monitor.PulseAll(this._items);
                }

                this.ItemReceived?.Invoke(this, item);
            }

            var answer = Encoding.UTF8.GetBytes(new JObject { ["itemsReceived"] = lines.Length, ["itemsAccepted"] = accepted, ["errors"] = new JArray() }.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
