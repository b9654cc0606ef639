/*
 * Named system event that releases one waiter per Set, then resets itself.
 */
namespace Zalbevan;

using System;
using System.Threading;

public sealed class NamedAutoResetEvent : NamedEventWaitHandle
{
    public NamedAutoResetEvent(Boolean initialState, String name) : base(initialState, EventResetMode.AutoReset, name) { }
}
