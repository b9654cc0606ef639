/*
 * A System.Timers.Timer that carries one caller-supplied object, so an Elapsed handler can read
 * context back from the sender.
 */
namespace Zalbevan
{
    using System;
    using System.Timers;

    public class TaggedTimer : Timer
    {
        private Object _tag;

        public TaggedTimer() : base()
        {
        }

        public TaggedTimer(Double interval) : base(interval)
        {
        }

        public Object Tag
        {
            get => this._tag;
            set => this._tag = value;
        }
    }
}
