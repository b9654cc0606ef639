/*
 * Connects websocket-sharp's Logger to the app's Tracer and shifts each library level one step
 * down. It also checks, null-tolerantly, whether a WebSocket is open. WebSocketTrace only receives
 * output after EnableTraces has been called on a logger.
 */
namespace Zalbevan
{
    using WebSocketSharp;

    public static class WebSocketSharpExtensions
    {
        public static void EnableTraces(this Logger logger)
        {
            // When tracing is off, the logger keeps whatever Output and Level it already had.
            if ((logger == null) || !Tracer.IsEnabled())
            {
                return;
            }
            logger.Output = WebSocketTrace;
            logger.Level = Tracer.IsVerboseEnabled() ? LogLevel.Trace : LogLevel.Error;
        }

        private static void WebSocketTrace(LogData logData, string logFilePath)
        {
            LogLevel level = logData.Level;

            TraceType traceType = TraceType.None;
            // Each library level is traced one step lower; for example, an Error arrives as a
            // Warning, and Trace and Debug go out as TraceType.None.
            switch (level)
            {
                case LogLevel.Trace:
                case LogLevel.Debug:
                    traceType = TraceType.None;
                    break;

                case LogLevel.Info:
                    traceType = TraceType.Verbose;
                    break;

                case LogLevel.Warn:
                    traceType = TraceType.Info;
                    break;

                case LogLevel.Error:
                    traceType = TraceType.Warning;
                    break;

                case LogLevel.Fatal:
                    traceType = TraceType.Error;
                    break;
            }
            Tracer.Trace("WebSocket ws> " + logData.Message, traceType);
        }

        public static bool IsConnected(this WebSocket webSocket)
        {
            // A null socket yields null, which does not equal Open, so the result is false.
            return webSocket?.ReadyState == WebSocketState.Open;
        }
    }
}
