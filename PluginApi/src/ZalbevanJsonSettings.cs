/*
 * Base for all Zalbevan settings classes: enums as strings, compact output and no type names.
 * Serializer errors and trace messages are routed to Tracer. The object serves as its own trace
 * writer.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Converters;
    using global::Newtonsoft.Json.Serialization;

    public class ZalbevanJsonSettings : JsonSerializerSettings, ITraceWriter
    {
        public ZalbevanJsonSettings()
        {
            this.Converters.Add(new StringEnumConverter());
            this.Formatting = Formatting.None;
            this.TypeNameHandling = TypeNameHandling.None;
            this.ConstructorHandling = ConstructorHandling.Default;

            // The handler only logs and leaves Handled unset, so the exception still reaches the
            // caller.
            this.Error += (_, args) =>
            {
                Tracer.Warning(
                    $"JSON Error: {args.ErrorContext.Error.Message}. " +
                    $"Path: '{args.ErrorContext.Path}'");
            };

            this.TraceWriter = this;
        }

        #region ITraceWriter implementation

        /// <summary>
        /// Info and verbose messages are dropped; only warnings and errors reach Trace.
        /// </summary>
        public TraceLevel LevelFilter => TraceLevel.Warning;

        public void Trace(TraceLevel level, String message, Exception ex)
        {
            Tracer.Trace(level, message, ex);

            // Sometimes errors are not thrown ouside, we use this:
            Helpers.BreakInDebug();
        }

        #endregion
    }
}
