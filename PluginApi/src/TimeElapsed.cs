/*
 * Measures wall-clock time from DateTime.Now ticks taken at construction or Start. It can also
 * record named steps, each timed from the previous one, into a text block that TraceSteps writes
 * to Tracer in one piece. TimeElapsedReporter wraps one TimeElapsed so that a using block traces
 * the time spent inside it.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Zalbevan
{
    /// <summary>
    /// Measures elapsed time.
    /// </summary>
    public class TimeElapsed
    {
        private Int64 TickBase;
        /// <summary>
        /// Holds the mark of the last step; Start resets it together with the base, so the first
        /// step is measured from the start.
        /// </summary>
        private Int64 TickHelper;

        private StringBuilder Steps;

        /// <summary>
        /// https://docs.microsoft.com/en-us/dotnet/api/system.timespan.ticksinmicrosecond
        /// </summary>
        public const Int32 TicksInNanosecond = 10;
        public const Int32 TicksInMillisecond = 10000;

        public TimeElapsed()
        {
            this.Start();
        }

        public override String ToString()
        {
            return $"{this.TotalNanoseconds / 1000000.0:0.0###}ms";
        }

        /// <summary>
        /// Returns value in nanoseconds.
        /// </summary>
        public Double TotalNanoseconds => (DateTime.Now.Ticks - this.TickBase) * 100.0;

        /// <summary>
        /// Returns value in milliseconds.
        /// </summary>
        public Int64 TotalMilliseconds => (Int64)Math.Round(this.TotalNanoseconds / 1000000.0);

        /// <summary>
        /// Returns value in seconds.
        /// </summary>
        public Int64 TotalSeconds => this.TotalMilliseconds / 1000;

        /// <summary>
        /// Starts time measuring.
        /// </summary>
        public void Start()
        {
            this.TickBase = DateTime.Now.Ticks;
            this.TickHelper = this.TickBase;
        }

        public void AddStep(String stepName)
        {
            const Int32 NanoSecondsInMillisecond = TicksInMillisecond;

            if (this.Steps == null)
            {
                this.Steps = new StringBuilder();
                // The leading blank line puts the step list on a line of its own when it is
                // traced.
                this.Steps.AppendLine();
            }

            var tickNow = DateTime.Now.Ticks;
            // Integer division by 10,000 ticks per millisecond truncates, so a 15,000-tick step is
            // reported as 1ms.
            var tickResult = (tickNow - this.TickHelper) / NanoSecondsInMillisecond;
            // Moving the mark here makes the next step measure only its own span.
            this.TickHelper = tickNow;

            this.Steps.AppendLine($"{stepName} Elapsed={tickResult}ms");
        }

        /// <summary>
        /// Outputs all the added steps to trace.
        /// </summary>
        public void TraceSteps()
        {
            if (this.Steps != null)
            {
                Tracer.Trace(this.Steps.ToString());
            }
        }
    }

    public class TimeElapsedReporter : IDisposable
    {
        private readonly TraceType TraceType;

        /// <summary>
        /// The instance is created with the reporter, and its constructor starts the clock, so
        /// timing begins when the reporter is constructed.
        /// </summary>
        private readonly TimeElapsed TimeElapsed = new TimeElapsed();

        public TimeElapsedReporter()
        {
            this.TraceType = TraceType.Info;
        }

        public TimeElapsedReporter(TraceType traceType)
        {
            this.TraceType = traceType;
        }

        public void Dispose()
        {
            // Each Dispose call traces again, and the clock keeps running, so a second call
            // reports a longer total.
            Tracer.Trace($"Time elapsed: {this.TimeElapsed}.", this.TraceType);
            GC.SuppressFinalize(this);
        }
    }
}
