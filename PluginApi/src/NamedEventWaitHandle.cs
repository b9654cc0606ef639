/*
 * Base wrapper that pairs an EventWaitHandle with the name it was created under; subclasses fix
 * only the reset mode, and disposing releases the handle at most once.
 */
namespace Zalbevan;

using System;
using System.Threading;

public abstract class NamedEventWaitHandle : IDisposable
{
    public String Name { get; }

    public EventWaitHandle Handle { get; }

    public NamedEventWaitHandle(Boolean initialState, EventResetMode mode, String name)
    {
        name.CheckNullArgument(nameof(name));

        this.Name = name;
        // If an event with this name already exists, it is opened instead and initialState is
        // ignored.
        this.Handle = new EventWaitHandle(initialState, mode, name);
    }

    #region IDisposable Support

    private Boolean _isDisposed;

    protected virtual void Dispose(Boolean disposing)
    {
        // The flag makes repeated Dispose calls do nothing.
        if (!this._isDisposed)
        {
            if (disposing)
            {
                this.Handle.Dispose();
            }

            this._isDisposed = true;
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
