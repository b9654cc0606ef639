/*
 * Background worker like BackgroundTask, but its action receives an argument of type T. Each
 * signal method stores the argument in the base class's single user-object slot before setting an
 * event. The loop reads that slot under a lock just before it calls the action.
 */
using System;

namespace Zalbevan
{
    /// <summary>
    /// Shortcut for a simple background action that takes a parameter.
    /// </summary>
    /// <typeparam name="T">Type of the parameter.</typeparam>
    public sealed class BackgroundTask<T> : BackgroundTaskBase<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundTask{T}"/> class.
        /// </summary>
        /// <param name="action">The background action.</param>
        /// <param name="ownerName">The owner name. Used only for logging/debugging.</param>
        public BackgroundTask(Action<T> action, String ownerName)
            : base(action, ownerName, 1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundTask{T}"/> class.
        /// </summary>
        /// <param name="action">The background action.</param>
        /// <param name="ownerName">The owner name. Used only for logging/debugging.</param>
        /// <param name="waitingEventCount">The number of waiting events with index starting from 1.</param>
        public BackgroundTask(Action<T> action, String ownerName, Int32 waitingEventCount) : base(action, ownerName, waitingEventCount)
        {
        }

        /// <summary>
        /// Signals a delayed action invokation. If a delayed invokation is already pending, 
        /// the delay is not restarted.
        /// </summary>
        /// <param name="userObject">The parameter.</param>
        /// <param name="interval">Interval in milliseconds.</param>
        public void SignalDelayed(T userObject, Int32 interval)
        {
            // The object is stored even when a delay is already pending, so the pending run
            // receives the newest object, not the one passed when the delay began.
            base.SetUserObject(userObject);
            base.InvokeSignalDelayed(interval);
        }

        /// <summary>
        /// Signals an action invokation.
        /// </summary>
        /// <param name="userObject">The parameter.</param>
        public void Signal(T userObject)
        {
            // Storing before signalling makes sure the woken loop sees this object. If several
            // calls arrive before the loop runs, only the last object reaches the action.
            base.SetUserObject(userObject);
            base.InvokeSignal();
        }

        /// <summary>
        /// Signals an action invokation.
        /// </summary>
        /// <param name="waitingEventIndex">The index of the waiting event, starting from 1.</param>
        /// <param name="userObject">The parameter.</param>
        public void Signal(T userObject, Int32 waitingEventIndex)
        {
            // The index only chooses which event wakes the loop; all indices share the same object
            // slot.
            base.SetUserObject(userObject);
            base.InvokeSignal(waitingEventIndex);
        }
    }
}
