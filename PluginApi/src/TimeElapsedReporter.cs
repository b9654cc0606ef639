/*
 * Starts timing at construction and, on Dispose, traces the elapsed seconds to the chosen trace
 * type (Main by default), so a using block reports its own duration.
 */
namespace Zalbevan
{
    using System;

    public class TimeElapsedReporter : IDisposable
    {
        private readonly TimeElapsed _timeElapsed = new TimeElapsed();

        private readonly TraceType _traceType;

        public TimeElapsedReporter()
        {
            this._traceType = TraceType.Main;
        }

        public TimeElapsedReporter(TraceType traceType)
        {
            this._traceType = traceType;
        }

        public void Dispose()
        {
            Tracer.Trace($"ElapsedTime: {this._timeElapsed}", this._traceType);
            GC.SuppressFinalize(this);
        }
    }
}
