/*
 * Turns bursts of rotation ticks into whole commands, one per ticksPerCommand ticks. The leftover
 * is kept between calls as long as they arrive within 750 ms of each other; after a longer pause
 * the leftover is dropped and a small movement is rounded up to one command.
 */
namespace Zalbevan
{
    using System;

    /// <summary>
    /// Ensures a command is triggered once per given number of ticks.
    /// </summary>
    public class EverySecondTick
    {
        private Int32 _remainingTicks;
        private Int32 _ticksPerCommand = 1;
        /// <summary>
        /// Set at construction, so a first call within 750 ms of creating the instance takes the
        /// fast path with a leftover of zero.
        /// </summary>
        private DateTime _lastTickTime = DateTime.Now;

        /// <summary>
        /// Creates a new <see cref="EverySecondTick"/> instance.
        /// </summary>
        /// <param name="ticksPerCommand">The number of ticks which count as a command.</param>
        public EverySecondTick(Int32 ticksPerCommand)
        {
            this._ticksPerCommand = ticksPerCommand;
        }

        /// <summary>
        /// Returns true if enough ticks have been accumulated for a command.<br />
        /// If period from last tick is longer than 750 milliseconds, ticks are set to at least one command.
        /// </summary>
        /// <param name="ticks">Ticks to add and check. Will be set to exact number of commands when longer than _ticksPerCommand.</param>
        public Boolean UpdateTicks(ref Int32 ticks)
        {
            var now = DateTime.Now;
            var delta = now - this._lastTickTime;
            var deltaMs = delta.TotalMilliseconds;
            this._lastTickTime = now;

            // Example with 3 ticks per command: a leftover of 2 plus 2 new ticks gives 4, so one
            // command and a leftover of 1.
            if (deltaMs < 750)
            {
                ticks += this._remainingTicks;
            }
            else
            {
                // After a pause, 1 tick becomes 3 and yields one command; 0 stays 0 and returns
                // false.
                if (Math.Abs(ticks) < this._ticksPerCommand)
                {
                    ticks = this._ticksPerCommand * Math.Sign(ticks);
                }
            }

            // Both the remainder and the truncating division keep the sign, so -4 gives a leftover
            // of -1 and a command count of -1.
            this._remainingTicks = ticks % this._ticksPerCommand;
            ticks = (Int32)(ticks / (Double)this._ticksPerCommand);
            return ticks != 0;
        }
    }
}
