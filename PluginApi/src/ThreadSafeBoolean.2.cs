namespace Zalbevan
{
    using System.Threading;

    /// <summary>
    /// Wrapper class for using for extremely lightweight locking mechanism (no CPU cycles are consumed by the locking).
    /// </summary>
    public class ThreadSafeBoolean
    {
        /// <summary>
        /// Int64 because Interlocked.Read exists only for 64-bit values, keeping reads atomic in
        /// 32-bit processes. A null instance converts to false.
        /// </summary>
        private System.Int64 _value;

        public ThreadSafeBoolean()
        {
            this._value = 0;
        }

        /// <summary>
        /// The implicit conversion from Boolean creates a new object, so assigning true to a
        /// variable replaces the instance instead of setting it; other holders keep the old value.
        /// </summary>
        public ThreadSafeBoolean(System.Boolean initialValue)
        {
            this._value = initialValue ? 1 : 0;
        }

        /// <summary>
        /// Return the current boolean value.
        /// </summary>
        /// <returns>True or false.</returns>
        public System.Boolean Get() => Interlocked.Read(ref this._value) != 0;

        /// <summary>
        /// Set a new boolean value.
        /// </summary>
        /// <param name="newValue">New value to set.</param>
        public void Set(System.Boolean newValue) => Interlocked.Exchange(ref this._value, newValue ? 1 : 0);

        /// <summary>
        /// Cast into a boolean.
        /// </summary>
        /// <param name="threadSafeBoolean"></param>
        public static implicit operator System.Boolean(ThreadSafeBoolean threadSafeBoolean) => threadSafeBoolean?.Get() ?? false;

        /// <summary>
        /// Cast from boolean.
        /// </summary>
        /// <param name="value">Value to set.</param>
        public static implicit operator ThreadSafeBoolean(System.Boolean value) => new ThreadSafeBoolean(value);

        /// <summary>
        /// Convert to boolean.
        /// </summary>
        /// <returns></returns>
        public System.Boolean ToBoolean() => this.Get();

        /// <summary>
        /// Convert from boolean.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <returns>New ThreadSafeBoolean object.</returns>
        public static ThreadSafeBoolean ToThreadSafeBoolean(System.Boolean value) => new ThreadSafeBoolean(value);
    }
}
