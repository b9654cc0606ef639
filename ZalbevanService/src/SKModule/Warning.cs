namespace SKModule
{
    using System;

    /// <summary>
    /// A failure that callers log as a warning rather than as an error, such as a process snapshot
    /// that cannot be taken.
    /// </summary>
    public class Warning : Exception
    {
        public Warning(String message) : base(message)
        {
        }
    }
}
