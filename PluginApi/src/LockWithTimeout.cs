/*
 * Runs an action under a private monitor only if that monitor is acquired within the timeout, and
 * returns whether it ran; exceptions from the action are logged and swallowed, so true means the
 * lock was taken even when the action threw.
 */
namespace Zalbevan;

using System;
using System.Threading;

public class LockWithTimeout
{
    private readonly Object _userLock = new Object();

    public Boolean TryExecute(Int32 millisecondsTimeout, Action action)
    {
        ObjectExtensions.CheckNullArgument(action, nameof(action));

        var lockWasTaken = false;
        try
        {
            // lockWasTaken is passed by ref so the finally block knows whether to release, even if
            // TryEnter throws.
            Monitor.TryEnter(this._userLock, millisecondsTimeout, ref lockWasTaken);
            if (lockWasTaken)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, "LockWithTimeout:TryExecute() Failed to execute action");
                }
            }
            else
            {
                Tracer.Warning($"LockWithTimeout:TryExecute() Failed to acquire lock after {millisecondsTimeout}ms");
            }

            return lockWasTaken;
        }
        finally
        {
            // Monitor.Exit on an unheld lock throws, so release only when acquired.
            if (lockWasTaken)
            {
                Monitor.Exit(this._userLock);
            }
        }
    }
}
