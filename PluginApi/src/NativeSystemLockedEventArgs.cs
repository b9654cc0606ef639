/*
 * Immutable event data with one flag, set at construction: true when the system is locked, false
 * otherwise.
 */
namespace Zalbevan
{
    using System;

    public class NativeSystemLockedEventArgs : EventArgs
    {
        private readonly bool isSystemLocked;

        public bool IsSystemLocked
        {
            get
            {
                return this.isSystemLocked;
            }
        }

        public NativeSystemLockedEventArgs(bool isSystemLocked)
        {
            this.isSystemLocked = isSystemLocked;
        }
    }
}
