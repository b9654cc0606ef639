// Stand-in for the telemetry ingestion service, which can't be had here: a console program that
// listens on loopback, accepts what the telemetry client (ZalbevanTelemetry, through the
// Application Insights SDK) posts to <IngestionEndpoint>/v2/track - gzip'd, newline-delimited JSON
// items - answers as the service does, and prints each item.
//
// Start: dotnet run --project stubs/TelemetryReceiver -- [-port=PORT]
// then point the telemetry at it, in the environment of the program that sends:
//   APPLICATIONINSIGHTS_CONNECTION_STRING="InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=http://127.0.0.1:PORT/"
namespace Zalbevan.TelemetryReceiver
{
    using System;

    public static class Program
    {
        public static Int32 Main(String[] args)
        {
            var port = 0;
            foreach (var arg in args)
            {
                if (arg.StartsWith("-port=", StringComparison.OrdinalIgnoreCase) && !Int32.TryParse(arg.Substring(6), out port))
                {
                    Console.WriteLine($"Bad port in '{arg}'");
                    return 1;
                }
            }

            using (var receiver = new TelemetryReceiver(port))
            {
                receiver.ItemReceived += (s, item) => Console.WriteLine(TelemetryReceiver.Describe(item));
                receiver.Start();
                Console.WriteLine($"Telemetry receiver listening on {receiver.Endpoint} (connection string: {receiver.ConnectionString})");
                Console.WriteLine("Press Enter or close the input to stop.");
                Console.ReadLine();
            }

            return 0;
        }
    }
}
