/*
 * Base for timestamped events. A missing or non-positive timestamp becomes the current local time
 * in ticks, and a copied event keeps its source's timestamp.
 */
namespace Zalbevan
{
    using System;

    public abstract class ZalbevanEvent
    {
        public long TimeStamp { get; }

        public ZalbevanEvent()
            : this(-1)
        {
        }

        public ZalbevanEvent(Int64 timeStamp) => this.TimeStamp = timeStamp <= 0 ? System.DateTime.Now.Ticks : timeStamp;

        protected ZalbevanEvent(ZalbevanEvent deviceEvent) : this(deviceEvent.TimeStamp) { }
    }
}
