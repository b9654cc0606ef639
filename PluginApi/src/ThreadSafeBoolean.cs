/*
 * Holds a boolean as an Int64 of 0 or 1 and reads and writes it through Interlocked, so each
 * access is atomic even on 32-bit platforms. A null instance converts to false.
 */
using System;
using System.Threading;

// Source: https://stackoverflow.com/questions/1539363/whats-the-c-sharp-thread-safe-bool-idiom
namespace Zalbevan
{
    public class ThreadSafeBoolean
    {
        private Int64 Bool;

        // Initialize to False
        public ThreadSafeBoolean() { this.Bool = 0; }
        public ThreadSafeBoolean(Boolean initialValue) { this.Bool = initialValue ? 1 : 0; }

        public Boolean Get() { return Interlocked.Read(ref this.Bool) == 1; }
        public void Set(Boolean newValue) { _ = Interlocked.Exchange(ref this.Bool, newValue ? 1 : 0); }
        public static implicit operator Boolean(ThreadSafeBoolean threadSafeBoolean) { return threadSafeBoolean?.Get() ?? default; }
        /// <summary>
        /// Converting from a bool builds a new instance, so assigning a bool to a shared field
        /// replaces the object instead of setting the existing flag.
        /// </summary>
        public static implicit operator ThreadSafeBoolean(Boolean value) { return new ThreadSafeBoolean(value); }

        public Boolean ToBoolean() => this.Get();
        public static ThreadSafeBoolean ToThreadSafeBoolean(Boolean value) => new(value);

    }
}
