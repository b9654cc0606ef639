/*
 * Immutable event data with one flag, set by the constructor, that tells handlers whether the
 * power event is a system resume.
 */
namespace Zalbevan
{
    using System;

    public class NativeSystemPowerModeEventArgs : EventArgs
    {
        private readonly bool isSystemResumed;

        public bool IsSystemResumed
        {
            get
            {
                return this.isSystemResumed;
            }
        }

        public NativeSystemPowerModeEventArgs(bool isSystemResumed)
        {
            this.isSystemResumed = isSystemResumed;
        }
    }
}
