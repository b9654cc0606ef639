/*
 * Adds IsZalbevanRunning, which looks up the service's process id by process name on Windows and by
 * bundle identifier elsewhere. A null nativeMethods or a null result becomes -1.
 */
namespace Zalbevan
{
    public static class NativeApiExtensions
    {
        public static bool IsZalbevanRunning(this INativeMethods nativeMethods)
        {
            return (nativeMethods?.GetProcessId(Helpers.IsWindows() ? CommonStrings.ZalbevanProcessName : CommonStrings.ZalbevanBundleIdentifier) ?? -1) > global::p.vb(4);
        }
    }
}
