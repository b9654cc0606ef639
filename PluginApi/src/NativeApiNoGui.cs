/*
 * Gives process-wide, lazily created access to the native API loaded without a GUI object, and to
 * its native methods. The first read of NativeApi runs NativeApiLoader.Load(null), and the first
 * read of NativeMethods forces that load too.
 */
namespace Zalbevan
{
    using System;

    public static class NativeApiNoGui
    {
        /// <summary>
        /// The second argument sets Lazy's thread-safety mode. Once a value is created, including
        /// null from a failed load, it is kept and Load is not run again.
        /// </summary>
        private static readonly Lazy<INativeApi> nativeApi = new Lazy<INativeApi>(() => { return NativeApiLoader.Load(null); }, global::p.vb(0) != 0);
        private static readonly Lazy<INativeMethods> nativeMethods = new Lazy<INativeMethods>(() => { return NativeApi.GetNativeMethods(); }, global::p.vb(0) != 0);

        public static INativeApi NativeApi
        {
            get
            {
                return nativeApi.Value;
            }
        }

        public static INativeMethods NativeMethods
        {
            get
            {
                return nativeMethods.Value;
            }
        }
    }
}
