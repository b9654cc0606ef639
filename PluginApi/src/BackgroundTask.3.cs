/*
 * Runs an action on a long-running loop once per wake-up, until stopped. BackgroundTaskBase keeps
 * an exit event at index 0, followed by one or more auto-reset wake events. A wake comes from
 * Signal, from a one-shot delay timer or from a caller-chosen wake event index. The loop then
 * clears every wake event and invokes either the plain action or the user-object action. The
 * generic front end stores the latest user object before signalling, and Dispose stops the loop
 * before releasing the handles.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;

    public sealed class BackgroundTask : BackgroundTaskBase<Object>
    {
        /// <summary>
        /// Builds one wake event, so only index 1 is valid for Signal.
        /// </summary>
        public BackgroundTask(Action action, String ownerName)
            : base(action, ownerName, waitingEventCount: 1)
        {
        }

        /// <summary>
        /// A waitingEventCount of zero or less builds no wake events, and Start then throws
        /// InvalidOperationException.
        /// </summary>
        public BackgroundTask(Action action, String ownerName, Int32 waitingEventCount)
            : base(action, ownerName, waitingEventCount)
        {
        }

        public void SignalDelayed(Int32 interval)
        {
            this.InvokeSignalDelayed(interval);
        }

        public void Signal()
        {
            this.InvokeSignal();
        }

        public void Signal(Int32 waitingEventIndex)
        {
            this.InvokeSignal(waitingEventIndex);
        }
    }

    /// <summary>
    /// Generic version
    /// </summary>
    public sealed class BackgroundTask<T> : BackgroundTaskBase<T>
    {
        public BackgroundTask(Action<T> action, String ownerName)
            : base(action, ownerName, waitingEventCount: 1)
        {
        }

        public BackgroundTask(Action<T> action, String ownerName, Int32 waitingEventCount)
            : base(action, ownerName, waitingEventCount)
        {
        }

        /// <summary>
        /// The user object is stored at once, even when the delayed signal itself is ignored, so
        /// the run that follows sees the latest object.
        /// </summary>
        public void SignalDelayed(T userObject, Int32 interval)
        {
            this.SetUserObject(userObject);
            this.InvokeSignalDelayed(interval);
        }

        /// <summary>
        /// Objects set by signals that arrive before the loop reads _userObject are overwritten,
        /// and only the last one reaches the action.
        /// </summary>
        public void Signal(T userObject)
        {
            this.SetUserObject(userObject);
            this.InvokeSignal();
        }

        public void Signal(T userObject, Int32 waitingEventIndex)
        {
            this.SetUserObject(userObject);
            this.InvokeSignal(waitingEventIndex);
        }
    }

    public abstract class BackgroundTaskBase<T> : IDisposable
    {
        private readonly EventWaitHandle _exitLoopEvent;        // Exit the run loop thread
        /// <summary>
        /// Index 0 is _exitLoopEvent and indexes 1..n are the wake events; the field is null when
        /// waitingEventCount is zero or less.
        /// </summary>
        private readonly EventWaitHandle[] _waitingEvents;
        private readonly Object _lock;

        private readonly Action _action;                        // Task to execute
        private readonly Action<T> _userObjectAction;           // Task to execute with the given user object
        private T _userObject;

        private readonly System.Timers.Timer _delayTimer;

        private readonly String _name;

        private Task _task;
        /// <summary>
        /// Set by Start and cleared by Stop, so a repeated call of either returns at once.
        /// </summary>
        private Boolean _isRunning;

        protected BackgroundTaskBase(Action action, String ownerName, Int32 waitingEventCount)
            : this(ownerName, waitingEventCount)
        {
            _action = action.CheckNullArgument(nameof(action));
        }

        protected BackgroundTaskBase(Action<T> action, String ownerName, Int32 waitingEventCount)
            : this(ownerName, waitingEventCount)
        {
            _userObjectAction = action.CheckNullArgument(nameof(action));
        }

        private BackgroundTaskBase(String ownerName, Int32 waitingEventCount)
        {
            _exitLoopEvent = new EventWaitHandle(initialState: false, EventResetMode.AutoReset);
            _lock = new Object();
            _delayTimer = new System.Timers.Timer();

            _name = ownerName;

            if (waitingEventCount > 0)
            {
                // Example: a waitingEventCount of 2 gives length 3, with the exit event at 0 and
                // wake events at 1 and 2. WaitAny reports the lowest signalled index, so the exit
                // event wins over pending wake signals.
                _waitingEvents = new EventWaitHandle[waitingEventCount + 1];
                _waitingEvents[0] = _exitLoopEvent;
                for (var i = 1; i <= waitingEventCount; i++)
                {
                    _waitingEvents[i] = new EventWaitHandle(initialState: false, EventResetMode.AutoReset);
                }
            }
            _delayTimer.Elapsed += this.OnDelayTimerElapsed;
            // One-shot: after it fires, Enabled returns to false, and the next delayed signal can
            // arm it again.
            _delayTimer.AutoReset = false;
        }

        public void Dispose()
        {
            this.Stop();

            _exitLoopEvent.Dispose();
            if (_waitingEvents != null)
            {
                // Starts at 1 because index 0 is _exitLoopEvent, already disposed above.
                for (var i = 1; i < _waitingEvents.Length; i++)
                {
                    _waitingEvents[i].Dispose();
                }
            }
            _delayTimer.Dispose();
        }

        public void Start()
        {
            if (_isRunning)
            {
                return;
            }
            if (_waitingEvents == null)
            {
                throw new InvalidOperationException("Cannot start BackgroundTask " + _name + " as NULL waiting event caught. Reinitialize properly background task");
            }

            // Lets a loop that an earlier Stop did not see end consume its exit request first; the
            // loop's own thread can't wait for itself.
            if (_task != null && _task.Id != Task.CurrentId)
            {
                _task.Wait();
            }

            // Clears any leftover exit request, so the new loop does not end on its first wait.
            _exitLoopEvent.Reset();
            _task = Helpers.StartNewTask(this.Loop, TaskCreationOptions.LongRunning);
            _task.ConfigureAwait(false);
            _isRunning = true;
        }

        public void Stop()
        {
            if (!_isRunning)
            {
                return;
            }

            _exitLoopEvent.Set();

            // Waits at most 5 s. If the action is still running, Stop returns anyway and the
            // thread finishes on its own; a loop that has not ended yet is kept so that Start can
            // wait for it.
            if (_task == null || _task.Wait(5000))
            {
                _task = null;
            }

            _isRunning = false;
        }

        public Int32 WaitAnyNonBlocking()
        {
            // Polls without blocking. It returns the index of a set handle, consuming that
            // auto-reset event, or WaitHandle.WaitTimeout if none is set; 0 means an exit request.
            return WaitHandle.WaitAny(_waitingEvents, 0);
        }

        protected void SetUserObject(T userObject)
        {
            lock (_lock)
            {
                _userObject = userObject;
            }
        }

        protected void InvokeSignalDelayed(Int32 delay)
        {
            // An armed timer keeps its first interval. Example: 500 ms is requested, then 100 ms
            // two hundred ms later; one signal fires at 500 ms.
            if (_delayTimer.Enabled)
            {
                return;
            }
            _delayTimer.Interval = delay;
            _delayTimer.Start();
        }

        private void OnDelayTimerElapsed(Object obj, ElapsedEventArgs ev)
        {
            this.InvokeSignal();
        }

        protected void InvokeSignal()
        {
            this.InvokeSignal(1);
        }

        protected void InvokeSignal(Int32 waitingEventIndex)
        {
            // Valid indexes run from 1 to waitingEventCount; 0 is rejected because it is the exit
            // event.
            if (waitingEventIndex < 1 || waitingEventIndex >= _waitingEvents.Length)
            {
                var message = $"Out of range for Task {_name}: waiting event index {waitingEventIndex} with user extra waiting event handles count {_waitingEvents.Length - 1}";
                throw new ArgumentOutOfRangeException("waitingEventIndex", message);
            }
            _waitingEvents[waitingEventIndex].Set();
        }

        private void Loop()
        {
            Tracer.Trace("Loop: " + _name + " task started");
            while (true)
            {
                var availableEventWaitHandles = _waitingEvents;
                // Blocks until a handle is set; the wait itself resets the auto-reset event that
                // woke it.
                if (WaitHandle.WaitAny(availableEventWaitHandles) == 0) // Exit event is set
                {
                    Tracer.Trace("Loop: " + _name + " task exited");
                    break;
                }

                // Reset all user waiting event handles
                for (var k = 1; k < _waitingEvents.Length; k++)
                {
                    // Clearing the wake events before the action folds already pending signals
                    // into this run. A signal set during the action survives and causes one more
                    // run.
                    _waitingEvents[k].Reset();
                }

                try
                {
                    // Each protected constructor sets exactly one of the two delegates, so only
                    // one branch can apply.
                    if (_action != null)
                    {
                        // Task
                        _action.Invoke();
                    }
                    else if (_userObjectAction != null)
                    {
                        // Task + user object
                        T userObject;
                        lock (_lock)
                        {
                            // Copied under the lock, so the action gets one consistent value while
                            // Signal may be overwriting it.
                            userObject = _userObject;
                        }
                        _userObjectAction.Invoke(userObject);
                    }
                }
                catch (System.Exception e)
                {
                    // An exception ends only this run, and the loop goes back to waiting.
                    Tracer.Warning("Loop: " + _name + " task exception", e);
                }
            }
        }
    }
}
