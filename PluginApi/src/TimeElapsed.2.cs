/*
 * Measures wall-clock time since construction, or since the last Start, from DateTime.Now ticks.
 * It also keeps a text log of per-step durations, which TraceSteps writes out as one trace line.
 */
namespace Zalbevan
{
    using System;
    using System.Text;

    public class TimeElapsed
    {
        private Int64 _startTicks;

        private Int64 _previousTicks;

        private StringBuilder _stepLines;

        /// <summary>
        /// TotalNanoseconds converts ticks as ticks × 1000 / 10 = ticks × 100, one tick being 100
        /// ns.
        /// </summary>
        public const Int32 TicksInNanosecond = 10;

        public const Int32 TicksInMillisecond = 10 * 1000;

        public TimeElapsed()
        {
            this.Start();
        }

        public override String ToString()
        {
            // Dividing nanoseconds by 10,000 × 100 × 1000 = 1e9 gives seconds, so 2.5e9 ns prints
            // as 2.50s.
            return $"{this.TotalNanoseconds / (TicksInMillisecond * 100 * 1000.0):0.00}s";
        }

        public Double TotalNanoseconds => (DateTime.Now.Ticks - this._startTicks) * (1000.0 / TicksInNanosecond);

        public Int64 TotalMilliseconds => (Int64)Math.Round((DateTime.Now.Ticks - this._startTicks) / (Double)TicksInMillisecond);

        public Int64 TotalSeconds => this.TotalMilliseconds / 1000;

        public void Start()
        {
            this._startTicks = DateTime.Now.Ticks;
            this._previousTicks = this._startTicks;
        }

        public void AddStep(String stepName)
        {
            var endTicks = DateTime.Now.Ticks;
            // Integer division truncates, so 19,999 ticks counts as 1 ms.
            var ms = (endTicks - this._previousTicks) / (TicksInMillisecond);
            this._previousTicks = endTicks;

            if (this._stepLines == null)
            {
                this._stepLines = new StringBuilder();
                // The leading empty line starts the step list on a fresh line when it is traced.
                this._stepLines.AppendLine();
            }

            this._stepLines.AppendLine($"{stepName}  {ms} ms");
        }

        public void TraceSteps()
        {
            if (this._stepLines != null)
            {
                Tracer.Trace(this._stepLines.ToString());
            }
        }
    }
}
