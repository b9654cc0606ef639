/*
 * Runs an action on one thread at a time per instance, dropping rather than queuing any call that
 * arrives while another is still in progress.
 */
namespace Zalbevan
{
    using System;
    using System.Threading;

    public class RunSingle
    {
        private readonly Object _lock = new Object();

        public void Execute(Action action) => this.Execute(action, -1);

        public void Execute(Action action, Int32 millisecondsDelay)
        {
            if (action != null)
            {
                // A zero timeout returns at once when the lock is busy, and the delay below runs
                // while the lock is held, so calls made during it are dropped too.
                if (Monitor.TryEnter(this._lock, 0))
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
                        Monitor.Exit(this._lock);
                    }
                }
            }
        }
    }
}
