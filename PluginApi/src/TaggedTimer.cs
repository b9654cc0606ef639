/*
 * Extends System.Timers.Timer with a settable Tag object, so an Elapsed handler can read per-timer
 * data from its sender.
 */
using System;
using System.Timers;

namespace Zalbevan
{
    /// <summary>
    /// A timer that contains an object property called Tag.
    /// </summary>
    public class TaggedTimer : Timer
    {
        private Object TimerTag;

        public TaggedTimer() : base()
        { }

        public TaggedTimer(Double interval) : base(interval)
        { }

        public Object Tag
        {
            get => this.TimerTag;
            set => this.TimerTag = value;
        }
    }
}
