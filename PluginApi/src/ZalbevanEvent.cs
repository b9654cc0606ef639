/*
 * Base for timestamped events: a stamp of zero or less, including the default -1, becomes
 * DateTime.Now.Ticks, and copies keep the source event's stamp.
 */
namespace Zalbevan
{
    using System;

    public abstract class ZalbevanEvent
    {
        public Int64 TimeStamp { get; }

        public ZalbevanEvent() : this(-1)
        {
        }

        public ZalbevanEvent(Int64 timeStamp)
        {
            this.TimeStamp = timeStamp <= 0 ? DateTime.Now.Ticks : timeStamp;
        }

        protected ZalbevanEvent(ZalbevanEvent deviceEvent) : this(deviceEvent.TimeStamp)
        {
        }
    }
}
