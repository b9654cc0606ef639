/*
 * Named system event that stays signaled after Set, releasing every waiter until it is reset.
 */
namespace Zalbevan;

using System;
using System.Threading;

public sealed class NamedManualResetEvent : NamedEventWaitHandle
{
    public NamedManualResetEvent(Boolean initialState, String name) : base(initialState, EventResetMode.ManualReset, name) { }
}
