/*
 * Connects WebSocketSharp logging to the program's Tracer. EnableTraces points a Logger's output
 * at WebSocketTrace, which maps each library log level to a TraceType. IsConnected gives an
 * open-state check that accepts null.
 */
namespace Zalbevan
{
    using System;

    using WebSocketSharp;

    public static class WebSocketSharpExtensions
    {
        /// <summary>
        /// Activate logs in our trace facilities
        /// </summary>
        public static void EnableTraces(this Logger logger)
        {
            // Nothing changes when the logger is null or tracing is off. When not verbose, the
            // level is Info, so Trace and Debug messages are filtered out.
            if (logger is not null && Tracer.IsEnabled())
            {
                logger.Output = WebSocketTrace;
                logger.Level = Tracer.IsVerboseEnabled() ? LogLevel.Trace : LogLevel.Info;
            }
        }

        // Map WebSocketSharp logs to our tracing facility
        private static void WebSocketTrace(LogData ev, String msg)
        {
            var level = TraceType.Debug;
            // Trace and Debug both map to Debug, and a level not listed keeps the Debug default.
            switch (ev.Level)
            {
                case LogLevel.Trace:
                    level = TraceType.Debug;
                    break;
                case LogLevel.Debug:
                    level = TraceType.Debug;
                    break;
                case LogLevel.Info:
                    level = TraceType.Info;
                    break;
                case LogLevel.Warn:
                    level = TraceType.Warning;
                    break;
                case LogLevel.Error:
                    level = TraceType.Error;
                    break;
                case LogLevel.Fatal:
                    level = TraceType.Fatal;
                    break;
            }
            Tracer.Trace("WebSocket: " + ev.Message, level);
        }

        public static Boolean IsConnected(this WebSocket webSocket)
        {
            if (webSocket is null)
            {
                return false;
            }
            // Only Open counts; Connecting, Closing and Closed all return false.
            return webSocket.ReadyState == WebSocketState.Open;
        }
    }
}
