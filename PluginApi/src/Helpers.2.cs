/*
 * Process-wide helpers for a desktop service: platform detection, per-user and shared data
 * folders, build-type flags, paths and versions of companion applications, process launching, Unix
 * time conversion, bounded or exception-swallowing execution of delegates, and interruptible
 * sleeps. Static initialization runs once, on first use of the class. Field initializers capture
 * the platform and runtime versions, then the static constructor reads the assembly version and
 * creates the data and temp folders. The getters return those cached values afterwards. Most
 * operations that can fail log through Tracer and return false or null instead of throwing.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Threading;
    using System.Threading.Tasks;

    public static class Helpers
    {
        public static readonly String CompanyDirectoryName = "Zalbevan";

        public static readonly String ApplicationDirectoryName = "Zalbevan.Service";

        [StructLayout(LayoutKind.Auto)]
        private struct DisplayWatcherDataHolder
        {
            public String SerialNumber;
        }

        /// <summary>
        /// One shared generator for all callers; System.Random instance methods are not
        /// thread-safe, so callers on different threads must coordinate their use of it.
        /// </summary>
        private static readonly Random random = new Random();

        private static Version softwareVersion;

        private static ZalbevanSoftwareType softwareType = ZalbevanSoftwareType.None;

        private static Boolean isExternalVersion;

        private static Boolean isBetaVersion;

        private static Boolean isInternalVersion;

        private static String softwareCopyrightString;

        private static readonly Boolean isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Set for any PlatformID.Unix process, so every non-Windows Unix-like host is treated as
        /// Macintosh by the checks below.
        /// </summary>
        private static readonly Boolean isMacintosh = Environment.OSVersion.Platform == PlatformID.Unix;

        /// <summary>
        /// Windows is tested first, then the Unix flag; any other platform id maps to Unknown.
        /// </summary>
        private static readonly ZalbevanOperatingSystem operatingSystem = isWindows
                                                                               ? ZalbevanOperatingSystem.Windows
                                                                               : isMacintosh ? ZalbevanOperatingSystem.Macintosh : ZalbevanOperatingSystem.Unknown;

        private static readonly String processDotNetVersion = Assembly.GetEntryAssembly()?.GetCustomAttribute<TargetFrameworkAttribute>().FrameworkName;

        /// <summary>
        /// File version of the loaded System.Private.CoreLib assembly. It is null when no such
        /// assembly is loaded or the attribute is absent.
        /// </summary>
        private static readonly String runtimeDotNetVersion = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.StartsWithNoCase("System.Private.CoreLib"))
                                                    ?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;

        private static readonly String binaryDirectory;

        private static readonly String dataDirectory;

        private static readonly String commonDataDirectory;

        private static readonly String tempDirectory;

        /// <summary>
        /// Field initializers above run before this body, so the platform flags are already set
        /// when IsMacintosh and IsWindows are called here. If any step throws, the runtime reports
        /// TypeInitializationException on this and every later use of the class.
        /// </summary>
        static Helpers()
        {
            ReadZalbevanSoftwareInfo();

            var processName = Process.GetCurrentProcess().ProcessName;

            // Find Zalbevan Binary directory
            if (processName.StartsWithNoCase("ZalbevanService") && IsMacintosh())
            {
                Helpers.binaryDirectory = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName)).FullName, "Zalbevan.app", "Contents", "Library", "Zalbevan-service", "Zalbevan.Service.app", "Contents", "MacOs");
            }
            else
            {
                Helpers.binaryDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            }

            // Find the Zalbevan Data directory
            Helpers.dataDirectory = IsWindows()
                            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Helpers.CompanyDirectoryName, Helpers.ApplicationDirectoryName)
                            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Library", "Preferences", Helpers.CompanyDirectoryName, Helpers.ApplicationDirectoryName);

            commonDataDirectory = Path.Combine(IsWindows() ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) : "/Library/Application Support",
                             Helpers.CompanyDirectoryName,
                             Helpers.ApplicationDirectoryName);

            // The data folder must exist before the temp folder is created beneath it.
            IoHelpers.EnsureDirectoryExists(Helpers.dataDirectory);

            Helpers.tempDirectory = Path.Combine(Helpers.dataDirectory, "Temporary");

            IoHelpers.EnsureDirectoryExists(Helpers.tempDirectory);
        }

        public static Random Random => random;

        public static Boolean IsWindows()
        {
            return isWindows;
        }

        public static Boolean IsMacintosh()
        {
            return isMacintosh;
        }

        public static ZalbevanOperatingSystem GetOperatingSystem()
        {
            return operatingSystem;
        }

        public static String ProcessDotNetVersion()
        {
            return Helpers.processDotNetVersion;
        }

        public static String RuntimeDotNetVersion()
        {
            return Helpers.runtimeDotNetVersion;
        }

        /// <summary>
        /// Pointer size in bytes times eight: 8 gives 64 in a 64-bit process, 4 gives 32.
        /// </summary>
        public static Int32 ProcessBitness => IntPtr.Size * 8;

        public static String GetZalbevanBinaryDirectory()
        {
            return Helpers.binaryDirectory;
        }

        public static String GetZalbevanDataDirectory()
        {
            return Helpers.dataDirectory;
        }

        public static String GetZalbevanCommonDataDirectory()
        {
            return Helpers.commonDataDirectory;
        }

        public static String GetZalbevanTempDirectory()
        {
            return Helpers.tempDirectory;
        }

        public static Version ZalbevanSoftwareVersion
        {
            get => softwareVersion;
            private set => softwareVersion = value;
        }

        public static ZalbevanSoftwareType ZalbevanSoftwareType
        {
            get => softwareType;
            private set => softwareType = value;
        }

        public static Boolean IsExternalVersion
        {
            get => isExternalVersion;
            private set => isExternalVersion = value;
        }

        public static Boolean IsBetaVersion
        {
            get => isBetaVersion;
            private set => isBetaVersion = value;
        }

        public static Boolean IsInternalVersion
        {
            get => isInternalVersion;
            private set => isInternalVersion = value;
        }

        public static String ZalbevanSoftwareCopyrightString
        {
            get => softwareCopyrightString;
            private set => softwareCopyrightString = value;
        }

        /// <summary>
        /// A failure to read the assembly version is logged and replaced by an empty Version (0.0),
        /// so the property is never left null after type initialization.
        /// </summary>
        private static void ReadZalbevanSoftwareInfo()
        {
            try
            {
                Helpers.ZalbevanSoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Unable to determine Zalbevan Software Version!");
                Helpers.ZalbevanSoftwareVersion = new Version();
            }

            // The year is taken from the local clock once, when the class initializes.
            Helpers.ZalbevanSoftwareCopyrightString = $"Copyright 2006-{DateTime.Now:yyyy} Zalbevan Inc. All rights reserved.";
        }

        /// <summary>
        /// Beta and Internal each set their own flag; every other value, None included, counts as
        /// external. Until this is first called all three flags are false, because they keep their
        /// default values.
        /// </summary>
        public static void SetZalbevanSoftwareType(ZalbevanSoftwareType zalbevanSoftwareType)
        {
            Helpers.ZalbevanSoftwareType = zalbevanSoftwareType;
            Helpers.IsBetaVersion = ZalbevanSoftwareType.Beta == Helpers.ZalbevanSoftwareType;
            Helpers.IsInternalVersion = ZalbevanSoftwareType.Internal == Helpers.ZalbevanSoftwareType;
            Helpers.IsExternalVersion = !Helpers.IsBetaVersion && !Helpers.IsInternalVersion;
        }

        public static String GetZalbevanApplicationFilePath()
        {
            // On Windows the path comes from Win32Helpers; elsewhere it is a fixed app bundle
            // folder under /Applications.
            return IsWindows() ? Win32Helpers.GetZalbevanApplicationFilePath() : "/Applications/Logi Tune.app";
        }

        public static Boolean IsZalbevanApplicationInstalled()
        {
            // An app bundle on a non-Windows host is a directory, so the check switches from
            // FileExists to DirectoryExists.
            return IsWindows() ? IoHelpers.FileExists(GetZalbevanApplicationFilePath()) : IoHelpers.DirectoryExists(GetZalbevanApplicationFilePath());
        }

        /// <summary>
        /// Returns the trimmed text of a Version.txt file, or null when the application is missing,
        /// the file is missing, or the read fails.
        /// </summary>
        public static String GetZalbevanApplicationVersion()
        {
            if (!IsZalbevanApplicationInstalled())
            {
                return null;
            }

            // On Windows the file sits beside the executable; elsewhere it lives in the bundle's
            // Contents/Resources folder.
            var versionPath = IsWindows() ? Path.Combine(Path.GetDirectoryName(Win32Helpers.GetZalbevanApplicationFilePath()), "Version.txt") :
                              "/Applications/Logi Tune.app/Contents/Resources/Version.txt";
            if (!IoHelpers.FileExists(versionPath))
            {
                return null;
            }

            if (IoHelpers.TryReadTextFile(versionPath, out var result))
            {
                return result?.Trim();
            }
            else
            {
                return null;
            }
        }

        public static String GetOptionsPlusApplicationFilePath()
        {
            // Same split as the other application path: Win32Helpers on Windows, a fixed bundle
            // folder under /Applications elsewhere.
            return IsWindows() ? Win32Helpers.GetOptionsPlusApplicationFilePath() : "/Applications/Logi Options+.app";
        }

        public static Boolean IsOptionsPlusApplicationInstalled()
        {
            return IsWindows() ? IoHelpers.FileExists(GetOptionsPlusApplicationFilePath()) : IoHelpers.DirectoryExists(GetOptionsPlusApplicationFilePath());
        }

        public static Boolean StartProcess(String fileName, String arguments = "", Boolean hidden = false)
        {
            try
            {
                // Shell execute is always on here, so the retry branch of the overload below is
                // never taken for calls from this method.
                return StartProcess(new ProcessStartInfo { FileName = fileName, Arguments = arguments, WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Start process failure!");
                return false;
            }
        }

        /// <summary>
        /// Returns true once Process.Start has returned, even when it returns null because no new
        /// process was started; false on any failure, which is logged.
        /// </summary>
        public static Boolean StartProcess(ProcessStartInfo processStartInfo)
        {
            try
            {
                processStartInfo.CheckNullArgument(nameof(processStartInfo));

                Tracer.Trace($"Executing process: '{processStartInfo.FileName}', Arguments: '{processStartInfo.Arguments}', UseShellExecute: {processStartInfo.UseShellExecute}");

                Process p = null;
                try
                {
                    p = System.Diagnostics.Process.Start(processStartInfo);
                }
                catch (Exception ex)
                {
                    // A failed start with shell execute off is retried once with it on. This
                    // changes the caller's ProcessStartInfo. A second failure falls through to the
                    // outer catch.
                    Tracer.Error(ex, "Start process failed, retrying...");
                    if (!processStartInfo.UseShellExecute)
                    {
                        processStartInfo.UseShellExecute = true;
                        p = System.Diagnostics.Process.Start(processStartInfo);
                    }
                    else
                    {
                        return false;
                    }
                }

                // Process id and name are logged only on Windows; p may be null, hence the
                // null-conditional access.
                Tracer.Trace(!IsWindows() ? "Start process success!" : $"Start process success! NativeHandle: {p?.Id}, Name: {p?.ProcessName}");

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Start process exception!");
                return false;
            }
        }

        private static DateTime GetUnixEpoch()
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Convert.ToUInt32 rounds the seconds to the nearest whole number, so 90.6 seconds after
        /// the epoch gives 91. A time before the epoch, or beyond the UInt32 range, throws
        /// OverflowException.
        /// </summary>
        public static UInt32 GetUnixTime(this DateTime dateTime)
        {
            return Convert.ToUInt32((dateTime.ToUniversalTime() - GetUnixEpoch()).TotalSeconds);
        }

        /// <summary>
        /// The epoch is UTC, so the result is shifted to local time; 0 gives the epoch expressed in
        /// local time.
        /// </summary>
        public static DateTime FromUnixTime(UInt32 unixTime)
        {
            return Helpers.GetUnixEpoch().AddSeconds(unixTime).ToLocalTime();
        }

        /// <summary>
        /// Runs the handler on a thread-pool task and returns at once without waiting. Exceptions
        /// thrown by the handler stay inside that task and never reach the caller; a null handler
        /// does nothing.
        /// </summary>
        public static void BeginInvoke<T>(this EventHandler<T> eventHandler, Object sender, T eventArgs)
            where T : EventArgs
        {
            if (eventHandler != null)
            {
                Helpers.StartNewTask(() => eventHandler.Invoke(sender, eventArgs), TaskCreationOptions.PreferFairness);
            }
        }

        public static String NewGuid()
        {
            // Format D gives 36 characters with hyphens; upper-casing makes the hex digits
            // capitals.
            return Guid.NewGuid().ToString("D", StringExtensions.CultureInfo).ToUpperInvariant();
        }

        public static T CreateInstance<T>(params Object[] args)
                where T : class
        {
            // The "as" cast yields null when creation returns nothing or an object that is not a
            // T.
            return TypeExtensions.CreateInstance(typeof(T), args) as T;
        }

        public static Boolean TryCreateInstance<T>(out T instance, params Object[] args)
                where T : class
        {
            instance = TypeExtensions.CreateInstance(typeof(T), args) as T;
            if (instance != null)
            {
                return true;
            }

            // Only the argument count is logged, not the argument values.
            Tracer.Error($"TryCreateInstance<{typeof(T).FullName}>() failed with arguments: {args.Length}");
            return false;
        }

        public static void BreakInDebug()
        {
        }

        public static Boolean IsDebugBuild()
        {
            return Assembly.GetEntryAssembly().IsDebugBuild();
        }

        public static Boolean IsDebuggerAttached()
        {
            return Debugger.IsAttached;
        }

        /// <summary>
        /// Clamps by applying the upper bound first: value 15, min 0, max 10 gives Min(15,10)=10
        /// then Max(10,0)=10. If min exceeds max the min wins: value 5, min 8, max 3 gives 8.
        /// </summary>
        public static Int32 MinMax(Int32 value, Int32 minValue, Int32 maxValue)
        {
            return Math.Max(Math.Min(value, maxValue), minValue);
        }

        public static Single MinMax(Single value, Single minValue, Single maxValue)
        {
            return Math.Max(Math.Min(value, maxValue), minValue);
        }

        public static Double MinMax(Double value, Double minValue, Double maxValue)
        {
            return Math.Max(Math.Min(value, maxValue), minValue);
        }

        public static Assembly GetPluginApiAssembly()
        {
            // First loaded assembly whose simple name matches ignoring case; null if it has not
            // been loaded into this domain.
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name.EqualsNoCase(CommonStrings.PluginApiAssemblyName));
        }

        /// <summary>
        /// The default scheduler is passed explicitly so work goes to the thread pool even when
        /// called from a task running on another scheduler. DenyChildAttach keeps tasks started
        /// inside the action from attaching to this one.
        /// </summary>
        public static Task StartNewTask(Action action, TaskCreationOptions taskCreationOptions = TaskCreationOptions.DenyChildAttach)
        {
            return Task.Factory.StartNew(action, CancellationToken.None, taskCreationOptions, TaskScheduler.Default);
        }

        public static Task StartNewTask(Action action, CancellationToken cancellationToken, TaskCreationOptions taskCreationOptions = TaskCreationOptions.DenyChildAttach)
        {
            return Task.Factory.StartNew(action, cancellationToken, taskCreationOptions, TaskScheduler.Default);
        }

        public static Task<T> StartNewTask<T>(Func<T> action, TaskCreationOptions taskCreationOptions = TaskCreationOptions.DenyChildAttach)
        {
            return Task.Factory.StartNew(action, CancellationToken.None, taskCreationOptions, TaskScheduler.Default);
        }

        public static Task<T> StartNewTask<T>(Func<T> action, CancellationToken cancellationToken, TaskCreationOptions taskCreationOptions = TaskCreationOptions.DenyChildAttach)
        {
            return Task.Factory.StartNew(action, cancellationToken, taskCreationOptions, TaskScheduler.Default);
        }

        /// <summary>
        /// A failure and a genuine false result both come back as false, so callers cannot tell
        /// them apart.
        /// </summary>
        public static Boolean TryExecuteBooleanFunc(Func<Boolean> func)
        {
            return TryExecuteFunc(func, out Boolean result) ? result : false;
        }

        public static Boolean TryExecuteBooleanFunc(Func<Boolean> func, Int32 timeout)
        {
            return TryExecuteFunc(func, timeout, out Boolean result) ? result : false;
        }

        /// <summary>
        /// A failure and a genuine null result both come back as null.
        /// </summary>
        public static String TryExecuteStringFunc(Func<String> func)
        {
            return TryExecuteFunc(func, out var result) ? result : null;
        }

        public static String TryExecuteStringFunc(Func<String> func, Int32 timeout)
        {
            return TryExecuteFunc(func, timeout, out var result) ? result : null;
        }

        /// <summary>
        /// A null func is logged and reported as false with a default result; any exception from
        /// func is logged and swallowed the same way.
        /// </summary>
        public static Boolean TryExecuteFunc<T>(Func<T> func, out T result)
        {
            try
            {
                if (func == null)
                {
                    Tracer.Error("TryExecuteFunc<T> failed due to null argument!");
                    result = default;
                    return false;
                }

                result = func();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error($"TryExecuteFunc<T> '{func.GetDisplayName()}' exception!", ex);
                result = default;
                return false;
            }
        }

        /// <summary>
        /// Runs func on a pool thread and waits up to timeout milliseconds; -1 waits indefinitely.
        /// The wait does not stop the work, so a func still running after the timeout keeps going
        /// in the background.
        /// </summary>
        public static Boolean TryExecuteFunc<T>(Func<T> func, Int32 timeout, out T result)
        {
            result = default;
            var executed = false;
            var funcResult = default(T);

            // executed and funcResult are captured locals that the worker task writes. They are
            // read here after Wait returns, whether or not the wait completed.
            var timedOut = !Helpers.StartNewTask<Boolean>(() => executed = TryExecuteFunc(func, out funcResult), TaskCreationOptions.DenyChildAttach).Wait(timeout);

            // This covers a func that failed, and also a wait that ended before the worker
            // assigned executed; either way result stays default.
            if (!executed)
            {
                return false;
            }

            if (timedOut)
            {
                Tracer.Error($"TryExecuteFunc<T> timeout: {timeout}, function: '{func.GetDisplayName()}'");
                return false;
            }

            result = funcResult;
            return executed;
        }

        public static Boolean TryExecuteAction(Action action)
        {
            try
            {
                if (action == null)
                {
                    Tracer.Error("TryExecuteAction failed due to null argument!");
                    return false;
                }

                action();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error($"TryExecuteAction '{action.GetDisplayName()}' exception!", ex);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as the timed TryExecuteFunc: the action runs on a pool thread, and the wait
        /// only bounds how long the caller blocks.
        /// </summary>
        public static Boolean TryExecuteAction(Action action, Int32 timeout)
        {
            var executed = false;

            var timedOut = !Helpers.StartNewTask<Boolean>(() => executed = TryExecuteAction(action), TaskCreationOptions.DenyChildAttach).Wait(timeout);

            if (!executed)
            {
                return false;
            }

            if (!timedOut)
            {
                return true;
            }

            Tracer.Error($"TryExecuteAction timeout: {timeout}, action: '{action.GetDisplayName()}'");
            return false;
        }

        /// <summary>
        /// Unlike TryExecuteAction, the null check sits outside the try. The outcome is the same:
        /// false with a logged error.
        /// </summary>
        public static Boolean TryExecuteSafe(Action action)
        {
            if (action == null)
            {
                Tracer.Error("TryExecuteSafe failed due to null argument!");
                return false;
            }

            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error($"TryExecuteSafe '{action.GetDisplayName()}' exception!", ex);
                return false;
            }
        }

        /// <summary>
        /// result is set to default first, so it is defined on every return path.
        /// </summary>
        public static Boolean TryExecuteSafe<T>(Func<T> func, out T result)
        {
            result = default;

            if (func == null)
            {
                Tracer.Error("TryExecuteSafe<T> failed due to null argument!");
                return false;
            }

            try
            {
                result = func();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error($"TryExecuteSafe<T> '{func.GetDisplayName()}' exception!", ex);
                return false;
            }
        }

        /// <summary>
        /// Walks the current stack from frame zero outward and returns the first declaring assembly
        /// whose main module is not named Zalbevan.exe. Frame zero is this method itself, so this
        /// class's own assembly is checked first. Returns null when every frame belongs to that
        /// module.
        /// </summary>
        internal static Assembly GetCallingAssembly()
        {
            var callstack = new StackTrace();
            for (var i = 0; i < callstack.FrameCount; i++)
            {
                var assembly = callstack.GetFrame(i).GetMethod().DeclaringType.Assembly;
                if (!assembly.GetMainModuleName().EqualsNoCase("Zalbevan.exe"))
                {
                    return assembly;
                }
            }

            Tracer.Error("GetCallingAssembly failed!");
            return null;
        }

        internal static Boolean IsServiceCalling()
        {
            // Compares the module name of the assembly found above with the service executable
            // name, ignoring case.
            return Helpers.GetCallingAssembly().GetMainModuleName().EqualsNoCase("Zalbevan.Service.exe");
        }

        /// <summary>
        /// Errors such as a negative timeout other than -1 are logged and swallowed, so the call
        /// just returns.
        /// </summary>
        public static void Sleep(Int32 millisecondsTimeout)
        {
            try
            {
                Thread.Sleep(millisecondsTimeout);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Thread.Sleep timeout: {millisecondsTimeout}ms");
            }
        }

        /// <summary>
        /// Returns true only when the full timeout elapses without the handle being signalled; a
        /// signal or an error returns false. Callers can therefore loop while it returns true.
        /// </summary>
        public static Boolean Sleep(Int32 millisecondsTimeout, WaitHandle cancellationWaitHandle)
        {
            try
            {
                return cancellationWaitHandle.WaitOne(millisecondsTimeout) == false;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"WaitHandle.WaitOne timeout: {millisecondsTimeout}ms");
                return false;
            }
        }

        /// <summary>
        /// Cancelling the token signals its wait handle, so the sleep ends early and returns false.
        /// </summary>
        public static Boolean Sleep(Int32 millisecondsTimeout, CancellationToken cancellationToken)
        {
            return Helpers.Sleep(millisecondsTimeout, cancellationToken.WaitHandle);
        }

        /// <summary>
        /// A null text makes GetBytes throw; that is logged and reported as false with null bytes.
        /// </summary>
        public static Boolean TryEncodeUtf8String(String text, out Byte[] bytes)
        {
            try
            {
                bytes = System.Text.Encoding.UTF8.GetBytes(text);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Failed to encode string.");
                bytes = null;
                return false;
            }
        }

        /// <summary>
        /// A null array makes GetString throw; that is logged and reported as false with null text.
        /// </summary>
        public static Boolean TryDecodeUtf8String(Byte[] bytes, out String text)
        {
            try
            {
                text = System.Text.Encoding.UTF8.GetString(bytes);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Failed to decode string.");
                text = null;
                return false;
            }
        }

        /// <summary>
        /// The exception is thrown on a thread-pool thread, where nothing catches it. An unhandled
        /// exception there ends the process in .NET, so this method returns first and the crash
        /// follows asynchronously.
        /// </summary>
        public static void PerformServiceCrash()
        {
            Tracer.Warning("Intentionally throwing NullReferenceException exception to crash the service...");
            ThreadPool.QueueUserWorkItem(_ => throw new ApplicationException("Crashed intentionally."));
        }

        public static Int64 GetCurrentMilliseconds()
        {
            // DateTime ticks count 100-nanosecond intervals from year one in local time. Dividing
            // by 10,000 ticks per millisecond gives a local millisecond count, not Unix
            // milliseconds.
            return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Scans the text file line by line and splits each line on the given separator character.
        /// Only lines with exactly two fields are used. The first line whose first field matches
        /// the serial number, ignoring case, decides the result: true only if its second field
        /// equals Connected, ignoring case. A serial "abc1" line with fields "ABC1" and "connected"
        /// returns true. A read failure or no matching line gives false.
        /// </summary>
        private static Boolean IsDisplayConnected(String filePath, ref DisplayWatcherDataHolder dataHolder)
        {
            if (IoHelpers.TryReadTextFile(filePath, out var content))
            {
                var lines = content.SplitLines();
                for (var index = 0; index < lines.Length; index++)
                {
                    var line = lines[index];
                    var csv = line.SplitCsv((Char)10);
                    if (2 != csv.Length)
                    {
                        continue;
                    }

                    if (!csv[0].EqualsNoCase(dataHolder.SerialNumber))
                    {
                        continue;
                    }

                    return csv[1].EqualsNoCase("Connected");
                }
            }

            return false;
        }
    }
}
