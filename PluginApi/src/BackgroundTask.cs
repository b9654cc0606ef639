/*
 * Background worker that runs one parameterless action on its own thread each time it is
 * signalled. The waiting, shutdown and delay handling are in BackgroundTaskBase, and this class
 * only exposes the signal methods. With the two-argument constructor there is one waiting event,
 * so only Signal() and Signal(1) are valid.
 */
using System;

namespace Zalbevan
{
    /// <summary>
    /// Shortcut for a simple background action.
    /// </summary>
    public sealed class BackgroundTask : BackgroundTaskBase<Object>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundTask"/> class.
        /// </summary>
        /// <param name="action">The background action.</param>
        /// <param name="ownerName">The owner name. Used only for logging/debugging.</param>
        public BackgroundTask(Action action, String ownerName)
            : base(action, ownerName, 1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundTask"/> class.
        /// </summary>
        /// <param name="action">The background action.</param>
        /// <param name="ownerName">The owner name. Used only for logging/debugging.</param>
        /// <param name="waitingEventCount">The number of waiting events with index starting from 1.</param>
        public BackgroundTask(Action action, String ownerName, Int32 waitingEventCount) : base(action, ownerName, waitingEventCount)
        {
        }

        /// <summary>
        /// Signals a delayed action invokation. If a delayed invokation is already pending, 
        /// the call is ignored.
        /// </summary>
        /// <param name="interval">Interval in milliseconds.</param>
        public void SignalDelayed(Int32 interval)
        {
            // The timer is armed only if no delay is pending; when it elapses it signals event 1.
            base.InvokeSignalDelayed(interval);
        }

        /// <summary>
        /// Signals an action invokation.
        /// </summary>
        public void Signal()
        {
            // Uses waiting event 1. Several calls made before the loop wakes lead to a single
            // action run.
            base.InvokeSignal();
        }

        /// <summary>
        /// Signals an action invokation.
        /// </summary>
        /// <param name="waitingEventIndex">The index of the waiting event, starting from 1.</param>
        public void Signal(Int32 waitingEventIndex)
        {
            // Any index from 1 to waitingEventCount wakes the same action, which is not told which
            // index was used; other values throw ArgumentOutOfRangeException.
            base.InvokeSignal(waitingEventIndex);
        }
    }
}
