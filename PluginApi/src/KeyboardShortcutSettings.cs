/*
 * A plain, mutable settings object holding the timing and key-up options used when sending
 * keyboard shortcuts. Nothing is checked or clamped when a value is set.
 */
namespace Zalbevan
{
    public class KeyboardShortcutSettings
    {
        /// <summary>
        /// Both delays start from the same initial value. The setters store any int unchanged,
        /// including negative ones.
        /// </summary>
        private int delayBetweenShortcuts = global::p.vb(27);
        private int delayBetweenKeyDownAndUp = global::p.vb(27);
        /// <summary>
        /// Defaults to false until it is set.
        /// </summary>
        private bool sendKeyUpEvent;

        public int DelayBetweenShortcuts
        {
            get
            {
                return this.delayBetweenShortcuts;
            }

            set
            {
                this.delayBetweenShortcuts = value;
            }
        }

        public int DelayBetweenKeyDownAndUp
        {
            get
            {
                return this.delayBetweenKeyDownAndUp;
            }

            set
            {
                this.delayBetweenKeyDownAndUp = value;
            }
        }

        public bool SendKeyUpEvent
        {
            get
            {
                return this.sendKeyUpEvent;
            }

            set
            {
                this.sendKeyUpEvent = value;
            }
        }
    }
}
