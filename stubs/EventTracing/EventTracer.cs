// Stand-in for the maker's event-tracing library (not served by any registry): only the members
// Plugin.cs calls. It writes each event as one line to System.Diagnostics.Trace, where the host's
// trace listeners (Tracer's log file among them) pick it up.
namespace LogiEventTracing
{
    using System;
    using System.Diagnostics;

    public enum LogiEventTracerEventType
    {
        Begin,
        End,
        Instantaneous,
    }

    public enum LogiEventTracerEventId
    {
        Plugins,
    }

    public class LogiEventTracer
    {
        public static LogiEventTracer Instance { get; } = new LogiEventTracer();

        public void AddEvent(String name, LogiEventTracerEventType eventType, LogiEventTracerEventId eventId)
        {
            Trace.WriteLine($"{DateTime.UtcNow:HH:mm:ss.fff} {eventId} {eventType} {name}");
        }
    }
}
