using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbevan
{
    /// <summary>
    /// Static so it can also hold extension methods, such as GetUnixTime on DateTime and
    /// BeginInvoke on event handlers.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Used together with ApplicationDirectoryName as the last two levels of both data folder
        /// paths, so those paths end in two folders with the same name.
        /// </summary>
        public static readonly String CompanyDirectoryName = "Zalbevan";
        public static readonly String ApplicationDirectoryName = "Zalbevan";

        private static readonly Random random = new Random();

        /// <summary>
        /// Field initializers run in declaration order before the static constructor body, so these
        /// two flags must stay above operatingSystem and zalbevanBinaryDirectoryName, which read
        /// them.
        /// </summary>
        private static readonly Boolean isWindows = PlatformID.Win32NT == Environment.OSVersion.Platform;
        private static readonly Boolean isMacintosh = PlatformID.Unix == Environment.OSVersion.Platform;
        /// <summary>
        /// Windows is tested first; otherwise isMacintosh selects Macintosh, and Linux is the
        /// remaining choice.
        /// </summary>
        private static readonly ZalbevanOperatingSystem operatingSystem = isWindows
            ? ZalbevanOperatingSystem.Windows
            : (isMacintosh ? ZalbevanOperatingSystem.Macintosh : ZalbevanOperatingSystem.Linux);

        /// <summary>
        /// Null when there is no entry assembly, because the null-conditional stops before the
        /// target-framework attribute is read.
        /// </summary>
        private static readonly String processDotNetVersion = Assembly.GetEntryAssembly()?.GetCustomAttribute<TargetFrameworkAttribute>().FrameworkName;
        /// <summary>
        /// Takes the file version of the loaded core library whose full name starts with
        /// System.Private.CoreLib; it is null if that assembly or its file-version attribute is not
        /// found.
        /// </summary>
        private static readonly String runtimeDotNetVersion = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.StartsWithNoCase("System.Private.CoreLib"))?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;

        /// <summary>
        /// On Macintosh, when the process name starts with the application name, the result is a
        /// bin folder beside the executable's folder, so an executable in /a/b gives /a/bin; in
        /// every other case it is the executable's own folder.
        /// </summary>
        private static readonly String zalbevanBinaryDirectoryName = IsMacintosh() && Process.GetCurrentProcess().ProcessName.StartsWithNoCase("Zalbevan")
            ? Path.Combine(Directory.GetParent(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName)).FullName, "bin")
            : Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

        /// <summary>
        /// Per-user data root: the roaming application-data folder on Windows, otherwise
        /// Library/Application Support under the home folder, followed by the company and
        /// application folder names.
        /// </summary>
        private static readonly String zalbevanDataDirectoryName = Path.Combine(
            IsWindows() ? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support"),
            CompanyDirectoryName, ApplicationDirectoryName);

        /// <summary>
        /// Machine-wide counterpart of the data folder, fixed under /usr/local/share off Windows;
        /// unlike the per-user folders, the static constructor does not create it.
        /// </summary>
        private static readonly String zalbevanCommonDataDirectoryName = Path.Combine(IsWindows() ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) : "/usr/local/share",
            CompanyDirectoryName, ApplicationDirectoryName);

        /// <summary>
        /// Assigned in the static constructor because it is built from zalbevanDataDirectoryName.
        /// </summary>
        private static readonly String zalbevanTempDirectoryName;

        /// <summary>
        /// Runs once, after every field initializer above and before any member is first used; if
        /// it throws, the runtime reports a type initialization failure on every later use of the
        /// class.
        /// </summary>
        static Helpers()
        {
            ReadZalbevanSoftwareInfo();

            zalbevanTempDirectoryName = Path.Combine(zalbevanDataDirectoryName, "temp");
            // The data folder is created before the temp folder that is nested inside it.
            IoHelpers.EnsureDirectoryExists(zalbevanDataDirectoryName);
            IoHelpers.EnsureDirectoryExists(zalbevanTempDirectoryName);
        }

        public static Random Random => random;
        public static Boolean IsWindows() => isWindows;
        public static Boolean IsMacintosh() => isMacintosh;
        public static ZalbevanOperatingSystem GetOperatingSystem() => operatingSystem;
        public static String ProcessDotNetVersion() => processDotNetVersion;
        public static String RuntimeDotNetVersion() => runtimeDotNetVersion;
        /// <summary>
        /// Pointer size in bytes times eight, so a 64-bit process gives 64 and a 32-bit process
        /// gives 32.
        /// </summary>
        public static Int32 ProcessBitness => IntPtr.Size * 8;
        public static String GetZalbevanBinaryDirectory() => zalbevanBinaryDirectoryName;
        public static String GetZalbevanDataDirectory() => zalbevanDataDirectoryName;
        public static String GetZalbevanCommonDataDirectory() => zalbevanCommonDataDirectoryName;
        public static String GetZalbevanTempDirectory() => zalbevanTempDirectoryName;

        /// <summary>
        /// Obtains the version of the Zalbevan Software.
        /// </summary>
        public static Version ZalbevanSoftwareVersion { get; private set; }

        /// <summary>
        /// Obtains the type of the Zalbevan Software.
        /// </summary>
        public static ZalbevanSoftwareType ZalbevanSoftwareType { get; private set; }

        /// <summary>
        /// Determines whether the Zalbevan Software is considered an external version.
        /// </summary>
        public static Boolean IsExternalVersion { get; private set; }

        /// <summary>
        /// Determines whether the Zalbevan Software is considered a beta version.
        /// </summary>
        public static Boolean IsBetaVersion { get; private set; }

        /// <summary>
        /// Determines whether the Zalbevan Software is considered an internal version.
        /// </summary>
        public static Boolean IsInternalVersion { get; private set; }

        /// <summary>
        /// Obtains the Copyright string of the Zalbevan Software.
        /// </summary>
        public static String ZalbevanSoftwareCopyrightString { get; private set; }

        private static void ReadZalbevanSoftwareInfo()
        {
            try
            {
                // Reads the version of the assembly that contains this class, not the entry
                // assembly; any failure is logged and leaves a default Version instead.
                ZalbevanSoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version;
            }
            catch (Exception exception)
            {
                Tracer.Warning(exception, "Failed to determine the Zalbevan Software Version");
                ZalbevanSoftwareVersion = new Version();
            }

            // The year comes from the local clock at the moment the class is initialized.
            ZalbevanSoftwareCopyrightString =
                $"Â© {DateTime.Now:yyyy}, Zalbevan Oy.\r\nAll rights reserved.";
        }

        /// <summary>
        /// Must be called before the edition flags are read, because all three are false until
        /// then. Afterwards exactly one is true: Beta sets IsBetaVersion, Internal sets
        /// IsInternalVersion, and any other value sets IsExternalVersion.
        /// </summary>
        public static void SetZalbevanSoftwareType(ZalbevanSoftwareType zalbevanSoftwareType)
        {
            ZalbevanSoftwareType = zalbevanSoftwareType;
            IsBetaVersion = ZalbevanSoftwareType.Beta == ZalbevanSoftwareType;
            IsInternalVersion = ZalbevanSoftwareType.Internal == ZalbevanSoftwareType;
            IsExternalVersion = IsBetaVersion == false && IsInternalVersion == false;
        }

        public static String GetZalbevanApplicationFilePath()
        {
            // Off Windows the application is a bundle folder at a fixed path, which is why the
            // installation check below tests a directory there and a file on Windows.
            if (IsWindows() == false)
            {
                return "/Applications/Zalbevan.app"; // On Macintosh, the Zalbevan Software is a directory
            }

            return Win32Helpers.GetZalbevanApplicationFilePath();
        }

        public static Boolean IsZalbevanApplicationInstalled()
        {
            if (IsWindows() == false)
            {
                return IoHelpers.DirectoryExists(GetZalbevanApplicationFilePath());
            }

            return IoHelpers.FileExists(GetZalbevanApplicationFilePath());
        }

        public static String GetZalbevanApplicationVersion()
        {
            if (IsZalbevanApplicationInstalled() == false)
            {
                return null;
            }

            // On Windows the version file sits in a Services folder beside the executable;
            // elsewhere it sits at the bundle root.
            var path = IsWindows()
                ? Path.Combine(Path.GetDirectoryName(Win32Helpers.GetZalbevanApplicationFilePath()), @"Services/Version.txt")
                : "/Applications/Zalbevan.app/Version.txt";

            // A missing or unreadable file gives null, just as a missing installation does above;
            // text that is read is returned trimmed of surrounding whitespace.
            if (IoHelpers.FileExists(path) == false || IoHelpers.TryReadTextFile(path, out var text) == false)
            {
                return null;
            }

            return text?.Trim();
        }

        /// <summary>
        /// Same lookup as the main application's path, applied to a second installed application: a
        /// fixed bundle folder off Windows, otherwise the path that Win32Helpers reports.
        /// </summary>
        public static String GetOptionsPlusApplicationFilePath()
        {
            if (IsWindows() == false)
            {
                return "/Applications/Logi Options+.app"; // On Macintosh, the Logi Options+ Software is a directory
            }

            return Win32Helpers.GetOptionsPlusApplicationFilePath();
        }

        public static Boolean IsOptionsPlusApplicationInstalled()
        {
            if (IsWindows() == false)
            {
                return IoHelpers.DirectoryExists(GetOptionsPlusApplicationFilePath());
            }

            return IoHelpers.FileExists(GetOptionsPlusApplicationFilePath());
        }

        /// <summary>
        /// Builds a shell-executed start request so that documents and other non-executable targets
        /// open through the shell, then passes it to the overload below; hidden asks for a hidden
        /// window. Any failure returns false instead of throwing.
        /// </summary>
        public static Boolean StartProcess(String fileName, String arguments = "", Boolean hidden = false)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
                    UseShellExecute = true,
                };

                return StartProcess(startInfo);
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Failed to start a process");
            }

            return false;
        }

        /// <summary>
        /// Returns true once a start succeeds without an exception, even when Process.Start returns
        /// null, which happens when the shell hands the request to a process that is already
        /// running.
        /// </summary>
        public static Boolean StartProcess(ProcessStartInfo processStartInfo)
        {
            try
            {
                processStartInfo.CheckNullArgument(nameof(processStartInfo));
                Tracer.Trace($"Starting process; Filename='{processStartInfo.FileName}', Arguments='{processStartInfo.Arguments}' and UseShellExecute={processStartInfo.UseShellExecute}");
                Process process = null;
                try
                {
                    process = Process.Start(processStartInfo);
                }
                catch (Exception exception)
                {
                    Tracer.Error(exception, "Failed to start a process");
                    // The retry changes the caller's ProcessStartInfo, so UseShellExecute stays
                    // true on it afterwards; if the retry also throws, the outer handler returns
                    // false.
                    if (processStartInfo.UseShellExecute == false)
                    {
                        // Failed without shell, retry with shell
                        processStartInfo.UseShellExecute = true;
                        process = Process.Start(processStartInfo);
                    }
                    else
                    {
                        return false;
                    }
                }

                // The process id and name are logged only on Windows; the null-conditional keeps a
                // null process from throwing here.
                Tracer.Trace(isWindows
                    ? $"Process started with Id: {process?.Id} and ProcessName: {process?.ProcessName}"
                    : $"Process started");
                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Failed to start a process");
            }

            return false;
        }

        /// <summary>
        /// Creates a new UTC DateTime at the UNIX epoch on each call for both conversions below.
        /// GetUnixTime converts to UTC first and rounds the elapsed seconds through
        /// Convert.ToUInt32, so 90.6 s after the epoch gives 91, while an instant before the epoch
        /// or past the UInt32 range throws an OverflowException. FromUnixTime adds the seconds and
        /// returns local time.
        /// </summary>
        private static DateTime GetUnixEpoch() => DateTime.UnixEpoch;

        /// <summary>
        /// Converts a DateTime to UNIX time.
        /// </summary>
        /// <param name="dateTime">Source time.</param>
        /// <returns>The UNIX time value.</returns>
        public static UInt32 GetUnixTime(this DateTime dateTime) => Convert.ToUInt32((dateTime.ToUniversalTime() - GetUnixEpoch()).TotalSeconds);

        /// <summary>
        /// Converts UNIX time to DateTime.
        /// </summary>
        /// <param name="unixTime">Source timestamp.</param>
        /// <returns>The UNIX time value as a DateTime object in local time.</returns>
        public static DateTime FromUnixTime(UInt32 unixTime) => GetUnixEpoch().AddSeconds(unixTime).ToLocalTime();

        /// <summary>
        /// Raises the event without waiting: the handler runs later on a thread-pool task, so the
        /// order among several raised events is not fixed, and an exception from a subscriber stays
        /// in that task instead of reaching the caller. A null handler raises nothing.
        /// </summary>
        public static void BeginInvoke<T>(this EventHandler<T> eventHandler, Object sender, T eventArgs)
            where T : EventArgs
        {
            if (eventHandler != null)
            {
                StartNewTask(() => eventHandler(sender, eventArgs), TaskCreationOptions.PreferFairness);
            }
        }

        /// <summary>
        /// Formats a new GUID with CommonStrings.GuidFormat and the shared culture, then turns
        /// every letter upper case.
        /// </summary>
        public static String NewGuid() => Guid.NewGuid().ToString(CommonStrings.GuidFormat, StringExtensions.CultureInfo).ToUpperInvariant();

        /// <summary>
        /// Creates a new class instance.
        /// </summary>
        public static T CreateInstance<T>(params Object[] args)
            where T : class => TypeExtensions.CreateInstance(typeof(T), args) as T;

        /// <summary>
        /// Tries to create a new class instance.
        /// </summary>
        public static Boolean TryCreateInstance<T>(out T instance, params Object[] args)
            where T : class
        {
            // The as cast gives null both when creation yields nothing and when the created object
            // is not a T; both cases are logged and reported as false.
            instance = TypeExtensions.CreateInstance(typeof(T), args) as T;
            if (instance == null)
            {
                Tracer.Error($"Failed to create a new instance of an object; Type='{typeof(T).FullName}' and ArgumentsCount='{args.Length}'");
                return false;
            }

            return true;
        }

        public static void BreakInDebug()
        {
        }

        /// <summary>
        /// Checks the entry assembly, which is the host program, rather than this library.
        /// </summary>
        public static Boolean IsDebugBuild() => Assembly.GetEntryAssembly().IsDebugBuild();

        public static Boolean IsDebuggerAttached() => Debugger.IsAttached;

        /// <summary>
        /// Clamps by taking the smaller of value and maxValue, then the larger of that and
        /// minValue: MinMax(15, 0, 10) gives 10 and MinMax(-3, 0, 10) gives 0. If minValue exceeds
        /// maxValue, minValue wins, so MinMax(5, 10, 0) gives 10.
        /// </summary>
        public static Int32 MinMax(Int32 value, Int32 minValue, Int32 maxValue) => Math.Max(Math.Min(value, maxValue), minValue);

        /// <summary>
        /// Same clamp for floating point; a NaN value stays NaN, because Math.Min and Math.Max
        /// return NaN when either argument is NaN.
        /// </summary>
        public static Single MinMax(Single value, Single minValue, Single maxValue) => Math.Max(Math.Min(value, maxValue), minValue);

        public static Double MinMax(Double value, Double minValue, Double maxValue) => Math.Max(Math.Min(value, maxValue), minValue);

        /// <summary>
        /// Searches only assemblies already loaded into the current domain, comparing simple names
        /// with EqualsNoCase; the result is null if none matches.
        /// </summary>
        public static Assembly GetPluginApiAssembly() => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name.EqualsNoCase(CommonStrings.PluginApiAssemblyName));

        /// <summary>
        /// Every overload passes TaskScheduler.Default, so the work runs on the thread pool even
        /// when the caller runs under another scheduler. The DenyChildAttach default keeps tasks
        /// started inside the action from attaching as children.
        /// </summary>
        public static Task StartNewTask(Action action, TaskCreationOptions taskCreationOptions = TaskCreationOptions.DenyChildAttach)
            => Task.Factory.StartNew(action, CancellationToken.None, taskCreationOptions, TaskScheduler.Default);

        /// <summary>
        /// The factory checks the token only before the task starts: if it is already cancelled,
        /// the task is cancelled without running the action. A running action sees the token only
        /// if it captures the token itself.
        /// </summary>
        public static Task StartNewTask(Action action, CancellationToken cancellationToken, TaskCreationOptions taskCreationOptions = TaskCreationOptions.DenyChildAttach)
            => Task.Factory.StartNew(action, cancellationToken, taskCreationOptions, TaskScheduler.Default);

        public static Task<T> StartNewTask<T>(Func<T> action, TaskCreationOptions taskCreationOptions = TaskCreationOptions.DenyChildAttach)
            => Task.Factory.StartNew(action, CancellationToken.None, taskCreationOptions, TaskScheduler.Default);

        public static Task<T> StartNewTask<T>(Func<T> action, CancellationToken cancellationToken, TaskCreationOptions taskCreationOptions = TaskCreationOptions.DenyChildAttach)
            => Task.Factory.StartNew(action, cancellationToken, taskCreationOptions, TaskScheduler.Default);

        /// <summary>
        /// True only when the function ran without throwing and returned true, so an exception and
        /// a false result look the same to the caller.
        /// </summary>
        public static Boolean TryExecuteBooleanFunc(Func<Boolean> func) => TryExecuteFunc(func, out var result) && result;

        public static Boolean TryExecuteBooleanFunc(Func<Boolean> func, Int32 timeout) => TryExecuteFunc(func, timeout, out var result) && result;

        /// <summary>
        /// Null on failure, which the caller cannot tell apart from a function that returned null.
        /// </summary>
        public static String TryExecuteStringFunc(Func<String> func) => TryExecuteFunc(func, out var result) ? result : null;

        public static String TryExecuteStringFunc(Func<String> func, Int32 timeout) => TryExecuteFunc(func, timeout, out var result) ? result : null;

        public static Boolean TryExecuteFunc<T>(Func<T> func, out T result)
        {
            // Set before anything else so the out value is defined on every return path, including
            // a null function.
            result = default(T);

            if (func == null)
            {
                Tracer.Error("Failed to execute an anonymous function; Callback is null");
                return false;
            }

            try
            {
                result = func();

                return true;
            }
            catch (Exception exception)
            {
                // Logs the delegate's display name so the failing callback can be identified.
                Tracer.Error($"Failed to execute an anonymous function; Callback='{func.GetDisplayName()}'", exception);
                return false;
            }
        }

        public static Boolean TryExecuteFunc<T>(Func<T> func, Int32 timeout, out T result)
        {
            var success = false;
            result = default(T);
            var functionResult = default(T);

            // The function runs on a thread-pool task through the untimed overload, and
            // Wait(timeout) blocks the caller for up to timeout milliseconds, where -1 means no
            // limit. If the wait ends first, the task is not stopped; it keeps running, and its
            // later result only reaches the captured local.
            var timedOut = StartNewTask(() => success = TryExecuteFunc(func, out functionResult)).Wait(timeout) == false;
            if (success == false)
            {
                return false;
            }

            if (timedOut)
            {
                Tracer.Error($"Failed to execute an anonymous function; Timeout='{timeout}' ms; Callback='{func.GetDisplayName()}'");
                return false;
            }

            // The result is copied out only after a successful wait, so a task that finishes late
            // cannot change what the caller received.
            result = functionResult;
            return success;
        }

        public static Boolean TryExecuteAction(Action action)
        {
            try
            {
                // Unlike the function variant, this null check sits inside the try; both return
                // false with a log entry instead of throwing.
                if (action == null)
                {
                    Tracer.Error("Failed to execute an anonymous action; Callback is null");
                    return false;
                }

                action();

                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error($"Failed to execute an anonymous action; Callback='{action.GetDisplayName()}'", exception);
                return false;
            }
        }

        public static Boolean TryExecuteAction(Action action, Int32 timeout)
        {
            var success = false;

            // Works like the timed function runner: after the wait gives up, the action keeps
            // running on its task and the caller gets false.
            var timedOut = StartNewTask(() => success = TryExecuteAction(action)).Wait(timeout) == false;
            if (success == false)
            {
                return false;
            }

            if (timedOut)
            {
                Tracer.Error($"Failed to execute an anonymous action; Timeout='{timeout}' ms; Callback='{action.GetDisplayName()}'");
                return false;
            }

            return true;
        }

        public static Boolean TryExecuteSafe(Action action)
        {
            try
            {
                // Returns false with a log entry when the action is null or throws, and true once
                // it completes.
                if (action == null)
                {
                    Tracer.Error("Failed to execute an anonymous action in a safe way; Callback is null");
                    return false;
                }

                action();

                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error($"Failed to execute an anonymous action in a safe way; Callback='{action.GetDisplayName()}'", exception);
                return false;
            }
        }

        public static Boolean TryExecuteSafe<T>(Func<T> func, out T result)
        {
            result = default(T);

            if (func == null)
            {
                Tracer.Error("Failed to execute an anonymous function in a safe way; Callback is null");
                return false;
            }

            try
            {
                result = func();

                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error($"Failed to execute an anonymous function in a safe way; Callback='{func.GetDisplayName()}'", exception);
                return false;
            }
        }

        internal static Assembly GetCallingAssembly()
        {
            // Frame 0 is this method, so the walk starts inside PluginApi and moves outward. The
            // first frame whose declaring type belongs to an assembly whose main module name is
            // not PluginApi is taken as the caller; if every frame belongs to PluginApi, the
            // method logs and returns null.
            var stackTrace = new StackTrace();
            for (var frameIndex = 0; frameIndex < stackTrace.FrameCount; frameIndex++)
            {
                var immediateCallerAssembly = stackTrace.GetFrame(frameIndex).GetMethod().DeclaringType.Assembly;
                if (immediateCallerAssembly.GetMainModuleName().EqualsNoCase("PluginApi") == false)
                {
                    return immediateCallerAssembly;
                }
            }

            Tracer.Error($"Failed to determine the calling assembly");
            return null;
        }

        /// <summary>
        /// True when the main module of that first outside caller is named PluginService, compared
        /// with EqualsNoCase.
        /// </summary>
        internal static Boolean IsServiceCalling() => Helpers.GetCallingAssembly().GetMainModuleName().EqualsNoCase("PluginService");

        /// <summary>
        /// Core wrapper for Thread.Sleep
        /// </summary>
        public static void Sleep(Int32 millisecondsTimeout)
        {
            // Exceptions from Thread.Sleep, such as an interrupt or a negative delay other than
            // -1, are logged instead of passed on, so the call may return before the delay has
            // passed.
            try
            {
                Thread.Sleep(millisecondsTimeout);
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, $"Operation was aborted; Delay='{millisecondsTimeout}'ms");
            }
        }

        /// <summary>
        /// Core wrapper for Thread.Sleep
        /// </summary>
        public static Boolean Sleep(Int32 millisecondsTimeout, WaitHandle cancellationWaitHandle)
        {
            // WaitOne returns true when the handle is signalled before the delay ends, and that is
            // negated to false, while a full delay returns true. With a 1000 ms delay and a handle
            // set after 200 ms, the call returns false after about 200 ms. A handle that is
            // already set returns false at once, and any exception, including one from a null
            // handle, also gives false.
            try
            {
                // returns false if aborted
                return cancellationWaitHandle.WaitOne(millisecondsTimeout) == false;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, $"Operation was aborted; Delay='{millisecondsTimeout}'ms");
                return false;
            }
        }

        /// <summary>
        /// Core wrapper for Thread.Sleep
        /// </summary>
        public static Boolean Sleep(Int32 millisecondsTimeout, CancellationToken cancellationToken) => Sleep(millisecondsTimeout, cancellationToken.WaitHandle);

        public static Boolean TryEncodeUtf8String(String text, out Byte[] bytes)
        {
            try
            {
                // A null string makes GetBytes throw, which is caught and reported as false with
                // bytes set to null. Unpaired surrogates do not throw, because Encoding.UTF8
                // replaces them.
                bytes = System.Text.Encoding.UTF8.GetBytes(text);
                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Failed to encode a UTF-8 string");
                bytes = null;
                return false;
            }
        }

        public static Boolean TryDecodeUtf8String(Byte[] bytes, out String text)
        {
            try
            {
                // Invalid byte sequences decode to the replacement character instead of failing,
                // so only a null array reaches the catch branch.
                text = System.Text.Encoding.UTF8.GetString(bytes);
                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Failed to decode a UTF-8 string");
                text = null;
                return false;
            }
        }

        public static void PerformServiceCrash()
        {
            // Returns at once. The exception is thrown later on a thread-pool thread where nothing
            // catches it, so the runtime ends the whole process.
            Tracer.Warning("Forcing an unrecoverable exception");

            // This will cause unhandled exception and crash the process.
            // Using this versus Environment.FailFast() because it causes "UnhandledException" server error report to be sent.
            ThreadPool.QueueUserWorkItem((state) =>
            {
                throw new ApplicationException("Zalbevan plugin exception handling test");
            });
        }

        /// <summary>
        /// Divides local wall-clock ticks by 10,000 ticks per millisecond, so the count runs from
        /// DateTime.MinValue. It jumps when the system clock or the daylight-saving offset changes.
        /// </summary>
        public static Int64 GetCurrentMilliseconds() => DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

        private static Boolean IsDeviceVendorIdentifier(String fileName, ref DeviceId deviceId)
        {
            if (IoHelpers.TryReadTextFile(fileName, out var text))
            {
                foreach (var line in text.SplitLines())
                {
                    var values = line.SplitCsv(',');
                    if (2 != values.Length)
                    {
                        continue;
                    }

                    if (!values[0].EqualsNoCase(deviceId.ProductName))
                    {
                        continue;
                    }

                    return values[1].EqualsNoCase("Supported");
                }
            }

            return false;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct DeviceId
        {
            public String ProductName;
        }
    }
}
