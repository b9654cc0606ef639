/*
 * Runs an action only if no other thread is inside Execute on this instance; a caller that finds
 * it busy returns at once without running or queueing its action.
 */
using System;
using System.Threading;

namespace Zalbevan
{
    public class RunSingle
    {
        public void Execute(Action action) => this.Execute(action, -1);

        public void Execute(Action action, int millisecondsDelay)
        {
            // Monitor is reentrant, so a nested call made by the action on the same thread still
            // runs.
            if (action != null && Monitor.TryEnter(this.LockObject))
            {
                try
                {
                    if (millisecondsDelay >= 0)
                    {
                        Thread.Sleep(millisecondsDelay);
                    }
                    action();
                }
                finally
                {
                    Monitor.Exit(this.LockObject);
                }
            }
        }

        private readonly Object LockObject = new();
    }
}
