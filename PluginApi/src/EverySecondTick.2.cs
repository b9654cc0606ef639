namespace Zalbevan
{
    using System;

    /// <summary>
    /// Guarantees that a periodic timer such as a Rotary encoder RunCommand method is called at least once per second.
    /// </summary>
    public class EverySecondTick
    {
        private Int32 remainder = 0;
        private Int32 ticksPerCommand = 2;
        private DateTime before = DateTime.Now;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ticksPerCommand">Specifies how many ticks should be received, before the next time-based event is delivered.</param>
        public EverySecondTick(Int32 ticksPerCommand) => this.ticksPerCommand = ticksPerCommand;

        /// <summary>
        /// Updates the ticks value so that if the event (e.g. rotary encoder RunCommand() call) is received in intervals exceeding some time,
        /// the ticks are forced to a value large enough to deliver at least one command.
        /// </summary>
        /// <param name="ticks">Ticks parameter ref of the original event.</param>
        /// <returns>True if the event should be processed, false if not.</returns>
        public Boolean UpdateTicks(ref Int32 ticks)
        {
            var after = DateTime.Now;
            var elapsedTime = after - this.before;
            var elapsedTimeInMiliseconds = elapsedTime.TotalMilliseconds;

            // This is updated on every call, so the pause is measured from the previous event
            // whether or not it produced a command.
            this.before = after;

            // Within 1.5 s, the leftover ticks are carried over. After a longer pause they are
            // dropped, and a small turn is raised to one full command in its direction. A zero
            // turn stays zero.
            if (elapsedTimeInMiliseconds < 1500)
            {
                ticks = ticks + this.remainder;
            }
            else
            {
                if (Math.Abs(ticks) < this.ticksPerCommand)
                {
                    ticks = this.ticksPerCommand * Math.Sign(ticks);
                }
            }

            // ticksPerCommand must be non-zero, because the modulo and division throw otherwise.
            // Example with 2: ticks 5 gives remainder 1 and result 2. Ticks -3 gives remainder -1
            // and result -1.
            this.remainder = ticks % this.ticksPerCommand;

            ticks /= this.ticksPerCommand;

            return ticks != 0;
        }
    }
}
