/*
 * Runs a user action on a long-running task whenever one of its waiting events is set, and ends
 * that task through a separate shutdown event. The constructors build an array of auto-reset
 * events with the shutdown event at index 0 and the action events at 1 to waitingEventCount. Start
 * launches Loop, the Invoke methods set events from any thread, and Stop sets the shutdown event.
 * A single one-shot timer turns a delayed signal into an ordinary signal on event 1. Derived
 * classes store the argument for the generic action through SetUserObject before they signal.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Zalbevan
{
    /// <summary>
    /// Abstract base class handling a background task.
    /// </summary>
    /// <typeparam name="T">Type of the user object passed to the action.</typeparam>
    public abstract class BackgroundTaskBase<T> : IDisposable
    {
        private readonly EventWaitHandle _shutdownEvent;
        /// <summary>
        /// Index 0 is always _shutdownEvent, and indices 1 and up are the action events. Stays null
        /// when waitingEventCount is zero or less.
        /// </summary>
        private readonly EventWaitHandle[] _WaitHandles;
        private readonly Object _userObjectLock = new();    // for synchronized access to _currentUserObject.
        private readonly Action _action;
        private readonly Action<T> _actionT;
        private readonly String _ownerName;
        private readonly System.Timers.Timer _delayTimer = new();

        private Task _backgroundTask;
        /// <summary>
        /// One slot only: a newer SetUserObject overwrites an object the loop has not yet read.
        /// </summary>
        private T _currentUserObject;
        /// <summary>
        /// Set by Start and cleared by Stop, so repeated calls to either return at once; it is read
        /// and written without a lock.
        /// </summary>
        private Boolean _run;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundTaskBase{T}"/> class.
        /// </summary>
        protected BackgroundTaskBase(Action action, String ownerName, Int32 waitingEventCount)
            : this(ownerName, waitingEventCount)
        {
            this._action = action.CheckNullArgument(nameof(action));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundTaskBase{T}"/> class.
        /// </summary>
        protected BackgroundTaskBase(Action<T> action, String ownerName, Int32 waitingEventCount)
            : this(ownerName, waitingEventCount)
        {
            this._actionT = action.CheckNullArgument(nameof(action));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundTaskBase{T}"/> class.
        /// </summary>
        private BackgroundTaskBase(String ownerName, Int32 waitingEventCount)
        {
            this._ownerName = ownerName;

            // The event at position zero is the shutdown event that is always added:
            this._shutdownEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

            // With a count of zero or less no array is made, the following loop does not run, and
            // Start later throws InvalidOperationException.
            if (waitingEventCount > 0)
            {
                this._WaitHandles = new EventWaitHandle[waitingEventCount + 1];
                this._WaitHandles[0] = this._shutdownEvent;
            }

            for (var i = 1; i <= waitingEventCount; i++)
            {
                this._WaitHandles[i] = new EventWaitHandle(false, EventResetMode.AutoReset);
            }

            // Without auto-reset the timer fires once per Start, and Enabled then turns false, so
            // the next InvokeSignalDelayed can arm it again.
            this._delayTimer.AutoReset = false;
            this._delayTimer.Elapsed += this.OnDelayTimerElapsed;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Stop comes first so the loop is told to end before its events are disposed.
            this.Stop();
            this._shutdownEvent.Dispose();
            for (var i = 1; i < this._WaitHandles.Length; i++)
            {
                this._WaitHandles[i].Dispose();
            }
            this._delayTimer.Dispose();
        }

        /// <summary>
        /// True from Start until Stop; the same flag that makes repeated Start and Stop calls
        /// return at once.
        /// </summary>
        public Boolean IsRunning => this._run;

        /// <summary>
        /// Starts the background task.
        /// </summary>
        public void Start()
        {
            if (this._run)
            {
                return;
            }
            if (this._WaitHandles == null)
            {
                throw new InvalidOperationException($"BackgroundTask <{this._ownerName}>. Call Start(true) to allow waiting handles.");
            }
            // Lets a loop that an earlier Stop did not see end consume its shutdown signal first;
            // the loop's own thread can't wait for itself.
            if (this._backgroundTask != null && this._backgroundTask.Id != Task.CurrentId)
            {
                this._backgroundTask.Wait();
            }
            // Clears a shutdown signal left by an earlier Stop that the loop never consumed, which
            // would otherwise end the new loop at once.
            this._shutdownEvent.Reset();
            this._backgroundTask = Helpers.StartNewTask(this.Loop, TaskCreationOptions.LongRunning);
            this._backgroundTask.ConfigureAwait(false);
            this._run = true;
        }

        /// <summary>
        /// Stops the background task.
        /// </summary>
        public void Stop()
        {
            if (!this._run)
            {
                return;
            }
            this._shutdownEvent.Set();
            // Waits at most 100 ms for the loop to end and then goes on, whether or not it has
            // ended.
            // A loop that has not ended yet is kept so that Start can wait for it.
            if (this._backgroundTask == null || this._backgroundTask.Wait(100))
            {
                this._backgroundTask = null;
            }
            this._run = false;
        }

        /// <summary>
        /// Returns the index of a signaled event without blocking. Only for testing.
        /// </summary>
        public Int32 WaitAnyNonBlocking() => EventWaitHandle.WaitAny(this._WaitHandles, 0);

        /// <summary>
        /// Sets the user object passed to the action.
        /// </summary>
        protected void SetUserObject(T userObject)
        {
            lock (this._userObjectLock)
            {
                this._currentUserObject = userObject;
            }
        }

        /// <summary>
        /// Signals the call to the action to be delayed. The action call will be performed after the specified interval.
        /// If the action call has already been delayed, the call is ignored.
        /// </summary>
        protected void InvokeSignalDelayed(Int32 delay)
        {
            // While a delay is pending, later calls change neither the interval nor the due time.
            // Example: a call with 500 and another with 200 made 100 ms later still fire once, 500
            // ms after the first call.
            if (!this._delayTimer.Enabled)
            {
                this._delayTimer.Interval = delay;
                this._delayTimer.Start();
            }
        }

        /// <summary>
        /// Deals with the delay timer.
        /// </summary>
        private void OnDelayTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread and only sets the event, so the action itself still runs on
            // the loop's thread.
            InvokeSignal();
        }

        /// <summary>
        /// Signals a call to the action delegate passed to the constructor.
        /// </summary>
        protected void InvokeSignal() => this.InvokeSignal(1);

        /// <summary>
        /// Signals an indexed event. When the background task exited its WaitAny method because
        /// this signal decides to do something else, when all tasks loop around, the background task will invoke
        /// the action which was passed to the constructor in any case.
        /// </summary>
        /// <param name="waitingEventIndex">The index of the waiting event, starting from 1.</param>
        protected void InvokeSignal(Int32 waitingEventIndex)
        {
            // Valid indices run from 1 to _WaitHandles.Length - 1, so the shutdown event at 0
            // cannot be set this way. Example: with waitingEventCount 2 the array has length 3,
            // and only 1 and 2 pass.
            if (waitingEventIndex < 1 || waitingEventIndex >= this._WaitHandles.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(waitingEventIndex), $"BackgroundTask <{this._ownerName}>: Index {waitingEventIndex} must be >= 1 and <= {this._WaitHandles.Length - 1}");
            }
            // An auto-reset event stays set until a wait consumes it, so a signal that arrives
            // while the action runs causes one more run afterwards.
            this._WaitHandles[waitingEventIndex].Set();
        }

        /// <summary>
        /// The main loop for the async-thread.
        /// </summary>
        private void Loop()
        {
            Tracer.Trace($"Loop <{this._ownerName}> Start");
            for (; ; )
            {
                // Wait for eighter the shutdown event or an action signal event:
                var eventIndex = EventWaitHandle.WaitAny(this._WaitHandles);
                // WaitAny returns the lowest signalled index, so a pending shutdown wins over
                // pending action signals.
                if (eventIndex == 0) //when the shutdown event is in position 0, it has been signaled already
                {
                    Tracer.Trace($"Loop <{this._ownerName}> End");
                    break; // stop signaled
                }

                // Reset event before processing
                for (var i = 1; i < this._WaitHandles.Length; i++)
                {
                    // All action events are cleared, not only the one that woke the loop, so
                    // signals on several indices before this point merge into one run. Example:
                    // events 1 and 2 both set give one action call, not two.
                    this._WaitHandles[i].Reset();
                }

                // Execute action
                try
                {
                    // Exactly one of the two delegates is set, depending on which constructor ran.
                    if (this._action != null)
                    {
                        this._action();
                    }
                    else if (this._actionT != null)
                    {
                        T localUserObject;
                        lock (this._userObjectLock)
                        {
                            // Copied under the lock so the action gets one consistent value even
                            // if a signal method stores a new object meanwhile.
                            localUserObject = this._currentUserObject;
                        }
                        this._actionT(localUserObject);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and the loop goes back to waiting, so a failing
                    // action does not end the task.
                    Tracer.Warning($"Loop <{this._ownerName}> User Action", ex);
                }
            }
        }
    }
}
