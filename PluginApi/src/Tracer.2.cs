/*
 * Routes all diagnostic output of the plugin through one static logger that can write each line to
 * an attached debugger, to a timestamped log file, or both. Every public logging call narrows down
 * to TraceInternal, which prefixes the text and hands it to WriteLine (debugger) and WriteLogLine
 * (file); each of those checks its own flag, so a line goes nowhere when both outputs are off.
 * File logging is switched by EnableLogFile, which creates the file under _writeLock and raises
 * LoggingEnabledChanged only when the on/off state actually changes. Extra options are read from
 * marker files in the data directory or from "--enablelogs:" command-line arguments. The static
 * constructor hooks assembly load and resolve events and replaces the System.Diagnostics.Trace
 * listeners before any caller can log.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;

#nullable enable
namespace Zalbevan;

public static partial class Tracer
{
    /// <summary>
    /// Name of the marker file in the data directory that EnableLogFilePermanently creates or
    /// deletes; the same literal is passed to GetEnableFilePath there.
    /// </summary>
    public const string EnableLogsFileName = "enablelogs";

    /// <summary>
    /// Guards _processReferenceCount, so the count and the line that reports it stay in step when
    /// assemblies load on several threads at once.
    /// </summary>
    private static readonly Object _lock = new Object();

    /// <summary>
    /// Incremented once per AssemblyLoad event, so each "Assembly loaded (n)" line carries a
    /// running count of loads seen since the type was initialised.
    /// </summary>
    private static Int32 _processReferenceCount;

    /// <summary>
    /// Backing delegate for LoggingEnabledChanged; it is replaced atomically by the add and remove
    /// accessors and read as a snapshot before being invoked.
    /// </summary>
    private static EventHandler<LoggingEnabledChangedEventArgs>? _loggingEnabledChanged;

    /// <summary>
    /// True only while EnableLogFile has a usable log file name; set from whether _logFileName is
    /// non-empty after creation.
    /// </summary>
    private static Boolean _isLogFileEnabled;

    /// <summary>
    /// Set by EnableTracing; gates debugger output in WriteLine and counts towards IsEnabled.
    /// </summary>
    private static Boolean _enableTracing;

    private static Boolean _isVerboseEnabled;

    /// <summary>
    /// When true, IsLogFileEnabled stays true and EnableLogFile(false) refuses to turn file logging
    /// off.
    /// </summary>
    private static Boolean _isLogFileEnabledFromFile;

    private static Boolean _isFocused;

    /// <summary>
    /// Full path of the current log file, or null when none; read and written only while holding
    /// _writeLock.
    /// </summary>
    private static String? _logFileName;

    /// <summary>
    /// Serialises appends to the log file with changes to _logFileName, so a line is never written
    /// to a name that is being cleared or replaced.
    /// </summary>
    private static readonly Object _writeLock = new Object();

    /// <summary>
    /// Each step is wrapped in its own empty catch so that a failure while hooking events or
    /// setting up listeners does not escape the static constructor and leave the type unusable.
    /// </summary>
    static Tracer()
    {
        try
        {
            AppDomain.CurrentDomain.AssemblyLoad += (sender, args) =>
            {
                try
                {
                    // The increment and the trace happen under the same lock so two concurrent
                    // loads cannot report the same count.
                    lock (Tracer._lock)
                    {
                        Tracer._processReferenceCount++;
                        Tracer.Trace(
                            $"Assembly loaded ({Tracer._processReferenceCount}): {args.LoadedAssembly?.FullName}, {args.LoadedAssembly?.GetFilePathName()}"
                        );
                    }
                }
                catch (Exception ex)
                {
                    // Logging the failure through Error means a fault while formatting the load
                    // message is itself recorded rather than thrown back into the runtime's load
                    // path.
                    Tracer.Error(ex, "Exception while tracing assembly load: " + ex.Message);
                }
            };
            // The resolve handlers only log the request; TraceResolveEvent always returns null, so
            // these handlers never supply an assembly or type themselves.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                Tracer.TraceResolveEvent(nameof(AppDomain.AssemblyResolve), args);
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += (sender, args) =>
                Tracer.TraceResolveEvent(nameof(AppDomain.ReflectionOnlyAssemblyResolve), args);
            AppDomain.CurrentDomain.ResourceResolve += (sender, args) =>
                Tracer.TraceResolveEvent(nameof(AppDomain.ResourceResolve), args);
            AppDomain.CurrentDomain.TypeResolve += (sender, args) =>
                Tracer.TraceResolveEvent(nameof(AppDomain.TypeResolve), args);
        }
        catch
        {
        }

        try
        {
            // AutoFlush and the single TracerTraceListener are installed before
            // EnableLogFileIfRequired runs, so any System.Diagnostics.Trace output produced while
            // deciding on the log file already goes to the new listener.
            System.Diagnostics.Trace.AutoFlush = true;
            System.Diagnostics.Trace.Listeners.Clear();
            System.Diagnostics.Trace.Listeners.Add(new TracerTraceListener());
            Tracer.EnableLogFileIfRequired();
        }
        catch
        {
        }
    }

    public static Boolean IsTracingEnabled() => _enableTracing;

    /// <summary>
    /// File logging counts as on if it was enabled at run time or via _isLogFileEnabledFromFile.
    /// </summary>
    public static Boolean IsLogFileEnabled() => _isLogFileEnabled || _isLogFileEnabledFromFile;

    public static Boolean IsEnabled() => IsLogFileEnabled() || IsTracingEnabled();

    /// <summary>
    /// Verbose lines are always kept when a log file is active, but reach the debugger alone only
    /// when both tracing and _isVerboseEnabled are on; for example tracing on with verbose off
    /// gives false unless a log file is open.
    /// </summary>
    public static Boolean IsVerboseEnabled() => IsLogFileEnabled() || (IsTracingEnabled() && _isVerboseEnabled);

    /// <summary>
    /// Besides the general flags, a "ws" marker file or a "--enablelogs:ws" argument turns this on;
    /// the check touches the file system each time it is called.
    /// </summary>
    public static Boolean IsWebSocketLoggingEnabled() => IsLogFileEnabled() || IsVerboseEnabled() || IsEnabledInFileOrArgs("ws");

    /// <summary>
    /// Custom accessors make subscription lock-free and thread-safe without using _lock.
    /// </summary>
    public static event EventHandler<LoggingEnabledChangedEventArgs>? LoggingEnabledChanged
    {
        add
        {
            // Compare-and-swap loop: build a combined delegate from the value last seen and store
            // it only if the field still holds that value; if another thread changed it in
            // between, retry with the newer delegate.
            EventHandler<LoggingEnabledChangedEventArgs>? eventHandler = Tracer._loggingEnabledChanged;
            EventHandler<LoggingEnabledChangedEventArgs>? eventHandler1;
            do
            {
                eventHandler1 = eventHandler;
                EventHandler<LoggingEnabledChangedEventArgs> eventHandler2 = (EventHandler<LoggingEnabledChangedEventArgs>)Delegate.Combine(eventHandler1, value);
                eventHandler = Interlocked.CompareExchange<EventHandler<LoggingEnabledChangedEventArgs>?>(ref Tracer._loggingEnabledChanged, eventHandler2, eventHandler1);
            }
            while (eventHandler != eventHandler1);
        }
        remove
        {
            EventHandler<LoggingEnabledChangedEventArgs>? eventHandler = Tracer._loggingEnabledChanged;
            EventHandler<LoggingEnabledChangedEventArgs>? eventHandler1;
            do
            {
                eventHandler1 = eventHandler;
                // Delegate.Remove may yield null when the last handler is removed, which is why
                // this local is nullable while the add path's is not.
                EventHandler<LoggingEnabledChangedEventArgs>? eventHandler2 = (EventHandler<LoggingEnabledChangedEventArgs>?)Delegate.Remove(eventHandler1, value);
                eventHandler = Interlocked.CompareExchange<EventHandler<LoggingEnabledChangedEventArgs>?>(ref Tracer._loggingEnabledChanged, eventHandler2, eventHandler1);
            }
            while (eventHandler != eventHandler1);
        }
    }

    /// <summary>
    /// The Verbose, Trace, Warning, Error and Fatal families all return early when their gate is
    /// off, so the message string is never prefixed or formatted further; only Verbose uses the
    /// stricter IsVerboseEnabled gate.
    /// </summary>
    public static void Verbose(String message)
    {
        if (!IsVerboseEnabled())
        {
            return;
        }

        Tracer.TraceCommon(message, TraceType.Verbose);
    }

    public static void Verbose(String message, Exception ex)
    {
        if (!IsVerboseEnabled())
        {
            return;
        }

        Tracer.TraceCommon(message, ex, TraceType.Verbose);
    }

    /// <summary>
    /// The two exception overloads differ in output: (message, ex) adds message summaries and stack
    /// traces, while (ex, message) lists only each exception in the InnerException chain.
    /// </summary>
    public static void Verbose(Exception ex, String message)
    {
        if (!IsVerboseEnabled())
        {
            return;
        }

        Tracer.TraceCommon(ex, message, TraceType.Verbose);
    }

    public static void Trace(String message)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(message, TraceType.Trace);
    }

    public static void Trace(String message, Exception ex)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(message, ex, TraceType.Trace);
    }

    public static void Trace(Exception ex, String message)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(ex, message, TraceType.Trace);
    }

    public static void Warning(String message)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(message, TraceType.Warning);
    }

    public static void Warning(String message, Exception ex)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(message, ex, TraceType.Warning);
    }

    public static void Warning(Exception ex, String message)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(ex, message, TraceType.Warning);
    }

    public static void Error(String message)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(message, TraceType.Error);
    }

    public static void Error(String message, Exception ex)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(message, ex, TraceType.Error);
    }

    public static void Error(Exception ex, String message)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(ex, message, TraceType.Error);
    }

    public static void Fatal(String message)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(message, TraceType.Fatal);
    }

    public static void Fatal(String message, Exception ex)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(message, ex, TraceType.Fatal);
    }

    public static void Fatal(Exception ex, String message)
    {
        if (!IsEnabled())
        {
            return;
        }

        Tracer.TraceCommon(ex, message, TraceType.Fatal);
    }

    /// <summary>
    /// Focus calls skip the early IsEnabled check, but WriteLine and WriteLogLine still test their
    /// own flags, so a Focus line appears only where an output is on.
    /// </summary>
    public static void Focus(String message) => Tracer.TraceCommon(message, TraceType.Focus);

    public static void Focus(String message, Exception ex) => Tracer.TraceCommon(message, ex, TraceType.Focus);

    public static void Focus(Exception ex, String message) => Tracer.TraceCommon(ex, message, TraceType.Focus);

    /// <summary>
    /// Maps a System.Diagnostics.TraceLevel onto TraceType; Off and Verbose both become Verbose,
    /// and any unlisted value keeps the Verbose default set above.
    /// </summary>
    public static void Trace(TraceLevel traceLevel, String message, Exception? ex)
    {
        TraceType traceType = TraceType.Verbose;
        switch (traceLevel)
        {
            case TraceLevel.Off:
            case TraceLevel.Verbose:
                traceType = TraceType.Verbose;
                break;
            case TraceLevel.Error:
                traceType = TraceType.Error;
                break;
            case TraceLevel.Warning:
                traceType = TraceType.Warning;
                break;
            case TraceLevel.Info:
                traceType = TraceType.Trace;
                break;
        }

        // A null exception writes only the message; otherwise the short (ex, message) form is
        // used, without stack traces.
        if (ex == null)
        {
            Tracer.TraceCommon(message, traceType);
        }
        else
        {
            Tracer.TraceCommon(ex, message, traceType);
        }
    }

    /// <summary>
    /// These overloads bypass the IsEnabled gate. A call such as Trace("x") still binds to the
    /// gated Trace(String) above, because C# prefers the candidate that needs no omitted optional
    /// parameters; this one is chosen only when a TraceType is passed.
    /// </summary>
    public static void Trace(String message, TraceType traceType = TraceType.Trace) => Tracer.TraceCommon(message, traceType);

    public static void Trace(String message, Exception ex, TraceType traceType = TraceType.Error) => Tracer.TraceCommon(message, ex, traceType);

    public static void Trace(Exception ex, String message, TraceType traceType = TraceType.Error) => Tracer.TraceCommon(ex, message, traceType);

    private static void TraceCommon(String message, TraceType traceType) => Tracer.TraceInternal(traceType, message);

    /// <summary>
    /// Writes the message once, then one line per exception walking outward-to-inner through
    /// InnerException until it reaches null.
    /// </summary>
    private static void TraceCommon(Exception ex, String message, TraceType traceType)
    {
        Tracer.TraceInternal(traceType, message);
        while (ex != null)
        {
            Tracer.TraceException(ex, traceType);
            ex = ex.InnerException!;
        }
    }

    /// <summary>
    /// Output has three parts: the message, a "-- Type(MESSAGE): text" line for every exception in
    /// the chain, a "----" separator, then per exception its details, its own stack trace and the
    /// current call stack.
    /// </summary>
    private static void TraceCommon(String message, Exception? ex, TraceType traceType)
    {
        if (ex == null)
        {
            Tracer.TraceInternal(traceType, message);
            return;
        }

        // Any failure while formatting is swallowed so logging an exception can never raise a new
        // one in the caller.
        try
        {
            // The original exception is kept because the first loop walks ex down to null and the
            // second pass must start again from the outermost exception.
            var exception = ex;
            Tracer.TraceInternal(traceType, message);
            for (; ex != null; ex = ex.InnerException)
            {
                Tracer.TraceInternal(traceType,
                    string.Concat("-- ", ex.GetType().Name, "(MESSAGE): ", ex.Message)
                );
            }

            Tracer.TraceInternal(traceType, "----");
            for (ex = exception; ex != null; ex = ex.InnerException)
            {
                Tracer.TraceException(ex, traceType);
                try
                {
                    Tracer.TraceInternal(traceType, "--");
                    // new StackTrace(ex, true) gives the frames where the exception was thrown,
                    // with file and line data when available.
                    Tracer.TraceStackTrace(new StackTrace(ex, true).GetFrames(), traceType);
                    Tracer.TraceInternal(traceType, "----");
                    // Skips one frame so the current-stack listing starts at this method's caller
                    // rather than inside the logger; it is repeated for every exception in the
                    // chain.
                    Tracer.TraceStackTrace(new StackTrace(1, true).GetFrames(), traceType);
                }
                catch
                {
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Writes one header line for the exception, then extra "---&gt;" lines for the loader
    /// exceptions of a ReflectionTypeLoadException and the inner exceptions of an
    /// AggregateException.
    /// </summary>
    private static void TraceException(Exception ex, TraceType traceType)
    {
        // Win32Exception also carries the native error code, which is printed alongside the
        // HResult-style ErrorCode.
        if (ex is Win32Exception exception)
        {
            Tracer.TraceInternal(traceType, $"-- {ex.GetType()
                .Name} : Error Code {exception.NativeErrorCode} {exception.ErrorCode:0x########} {exception.Message}"
            );
        }
        else
        {
            Tracer.TraceInternal(traceType, "-- " + ex.GetType().Name + ": " + ex.Message);
        }

        // Type-load failures hide the real cause in LoaderExceptions, so each one is listed with
        // its type and message.
        if (ex is ReflectionTypeLoadException typeLoadException)
        {
            for (Int32 index = 0; index < typeLoadException.LoaderExceptions.Length; index++)
            {
                Exception loaderException = typeLoadException.LoaderExceptions[index]!;
                Tracer.TraceInternal(traceType,
                    "---> " + loaderException.GetType().Name + ": " + loaderException.Message
                );
            }
        }

        if (!(ex is AggregateException aggregateException))
        {
            return;
        }

        // Flatten unwraps nested AggregateExceptions, so every leaf exception is listed once at a
        // single "--->" level.
        foreach (Exception innerException in aggregateException.Flatten().InnerExceptions)
        {
            Tracer.TraceInternal(traceType,
                "---> " + innerException.GetType().Name + ": " + innerException.Message
            );
        }
    }

    /// <summary>
    /// Short tag placed in each log line, for example Warning gives "W" and Error gives "Err"; any
    /// value outside the listed cases yields "INV".
    /// </summary>
    public static String GetTraceTypeString(TraceType traceType)
    {
        switch (traceType)
        {
            case TraceType.Verbose:
                return "V";
            case TraceType.Trace:
                return "I";
            case TraceType.Warning:
                return "W";
            case TraceType.Error:
                return "Err";
            case TraceType.Fatal:
                return "Fatal";
            case TraceType.Focus:
                return "Focus";
            default:
                return "INV";
        }
    }

    public static void Unfocus() => Tracer._isFocused = false;

    /// <summary>
    /// Builds the final line as timestamp, thread id and tag, then offers it to both outputs. The
    /// thread id is right-aligned in three characters with at least two digits, so thread 7 prints
    /// as " 07".
    /// </summary>
    private static void TraceInternal(TraceType traceType, String message, Int32 stackDepth = 0)
    {
        String traceTypeString = Tracer.GetTraceTypeString(traceType);
        message = $"{GetDateTime()} {Thread.CurrentThread.ManagedThreadId,3:D2} {traceTypeString} {message}";
        WriteLine(message);
        WriteLogLine(message);
    }

    /// <summary>
    /// Sends the line to an attached debugger through Debugger.Log only while tracing is on; level
    /// 0 and a null category are passed.
    /// </summary>
    public static void WriteLine(String message)
    {
        if (Tracer.IsTracingEnabled())
        {
            Debugger.Log(0, null, message + Environment.NewLine);
        }
    }

    /// <summary>
    /// Appends one line per call, opening and closing the file each time, so no file handle is held
    /// between writes.
    /// </summary>
    public static void WriteLogLine(String message)
    {
        if (!Tracer.IsLogFileEnabled())
        {
            return;
        }

        try
        {
            object writeLock = Tracer._writeLock;
            var lockTaken = false;
            try
            {
                // The name is re-checked inside the lock because EnableLogFile can clear it
                // between the flag check above and acquiring the lock.
                System.Threading.Monitor.Enter(writeLock, ref lockTaken);
                if (Tracer._logFileName != null)
                {
                    File.AppendAllText(Tracer._logFileName, message + Environment.NewLine);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(writeLock);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Turning tracing on also dumps the environment report from TraceInfo; turning it off only
    /// clears the flag.
    /// </summary>
    public static void EnableTracing(Boolean enableTracing)
    {
        Tracer._enableTracing = enableTracing;
        if (!Tracer._enableTracing)
        {
            return;
        }

        Tracer.TraceInfo();
    }

    public static Boolean IsEnabledInFileOrArgs(String option) =>
        Tracer.IsEnabledInFile(option) || Tracer.IsEnabledInArgs(option);

    /// <summary>
    /// An option is on when a file with exactly that name exists in the data directory, for example
    /// option "ws" checks &lt;data directory&gt;/ws.
    /// </summary>
    public static Boolean IsEnabledInFile(String option) =>
        File.Exists(Tracer.GetEnableFilePath(option));

    public static Boolean IsImageLoggingEnabled() => Tracer.IsEnabledInFileOrArgs("imagelog");

    public static String GetEnableFilePath(String option) =>
        Path.Combine(Helpers.GetZalbevanDataDirectory(), option);

    /// <summary>
    /// Looks for the argument built by GetEnableArg among the process's command-line arguments, so
    /// option "imagelog" matches "--enablelogs:imagelog".
    /// </summary>
    public static Boolean IsEnabledInArgs(String option) =>
        Environment.GetCommandLineArgs().ContainsNoCase(Tracer.GetEnableArg(option));

    public static String GetEnableArg(String option) => "--enablelogs:" + option;

    public static String GetLogFileDirectory() =>
        Path.Combine(Helpers.GetZalbevanDataDirectory(), "Logs");

    /// <summary>
    /// Deletes every file directly in the Logs directory; a file that cannot be deleted is reported
    /// as a warning and the loop continues with the next one.
    /// </summary>
    public static void ClearLogDirectory()
    {
        try
        {
            String logFileDirectory = Tracer.GetLogFileDirectory();
            DirectoryInfo directoryInfo;
            // Returns quietly when the directory does not exist, so clearing an absent log
            // directory is not an error.
            if ( !Directory.Exists(logFileDirectory) || !(directoryInfo = new DirectoryInfo(logFileDirectory)).Exists )
            {
                return;
            }

            foreach (FileInfo file in directoryInfo.EnumerateFiles())
            {
                try
                {
                    IoHelpers.DeleteFile(file.FullName);
                }
                catch (Exception ex)
                {
                    Tracer.Warning(ex, "Unable to delete log file " + file.FullName + ".");
                }
            }
        }
        catch (Exception ex)
        {
            // Catches failures of the enumeration itself, after which the remaining files are left
            // in place.
            Tracer.Warning(ex, "Unable to delete log files.");
        }
    }

    /// <summary>
    /// Changes file logging for the current process through EnableLogFile and then makes the choice
    /// persist by creating or deleting the "enablelogs" marker file in the data directory.
    /// </summary>
    public static void EnableLogFilePermanently(Boolean enable)
    {
        Tracer.Trace($"Enabling permanent logging, enable: {enable}");
        Tracer.EnableLogFile(enable);
        var enableFilePath = Tracer.GetEnableFilePath("enablelogs");
        if (enable)
        {
            IoHelpers.CreateEmptyFile(enableFilePath);
        }
        else
        {
            IoHelpers.DeleteFile(enableFilePath);
        }

        // Reports whether the marker exists after the change, so a failed create or delete shows
        // up in the log as a mismatch with enable.
        Tracer.Trace(
            $"Permanent logging is returning {IoHelpers.FileExists(enableFilePath)}"
        );
    }

    /// <summary>
    /// The state at entry is saved so the finally block can tell whether file logging really
    /// changed and raise LoggingEnabledChanged only then, whichever path returned.
    /// </summary>
    public static void EnableLogFile(Boolean enable)
    {
        var isLogFileEnabled = Tracer._isLogFileEnabled;
        try
        {
            Tracer.Trace($"Enabling file logging, enable: {enable}");
            if (enable)
            {
                // Enabling twice keeps the current file; only a warning is logged and no event is
                // raised.
                if (Tracer._isLogFileEnabled)
                {
                    Tracer.Warning("File logging is already enabled.");
                    return;
                }

                var logFileDirectory = Tracer.GetLogFileDirectory();
                var writeLock = Tracer._writeLock;
                var lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(writeLock, ref lockTaken);
                    String exeName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()!.Location);
                    // The file is named from the timestamp and the entry executable's name, for
                    // example "<timestamp>_Host.txt" in the Logs directory; the timestamp format
                    // has no colons, so it is valid in a file name.
                    Tracer._logFileName = Path.Combine(
                        logFileDirectory, $"{Tracer.GetDateTime()}_{exeName}.txt"
                    );
                    // If the empty file cannot be created the name is dropped, leaving file
                    // logging off and output going only to the debugger when tracing is on.
                    if (!IoHelpers.CreateEmptyFile(Tracer._logFileName))
                    {
                        Tracer.Trace("Unable to create empty log file, using trace API.");
                        Tracer._logFileName = null;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(writeLock);
                    }
                }

                // The flag follows the outcome of file creation rather than the request, so a
                // failed creation leaves it false.
                Tracer._isLogFileEnabled = !String.IsNullOrEmpty(Tracer._logFileName);
                Tracer.Trace("Logging to file.");
                Tracer.TraceInfo();
                return;
            }

            // File logging enabled through _isLogFileEnabledFromFile cannot be turned off here;
            // the call only warns.
            if (Tracer._isLogFileEnabledFromFile)
            {
                Tracer.Warning("Logging via application args was specified.");
                return;
            }

            if (!Tracer._isLogFileEnabled)
            {
                Tracer.Warning("File logging is not enabled.");
                return;
            }

            Tracer.Trace("Disabling file logging.");
            // The flag is cleared before the name is nulled, so new WriteLogLine calls stop at
            // their flag check, while one already inside the lock finishes its append before the
            // name goes away.
            Tracer._isLogFileEnabled = false;
            var logLock = Tracer._writeLock;
            var logLockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(logLock, ref logLockTaken);
                Tracer._logFileName = null;
            }
            finally
            {
                if (logLockTaken)
                {
                    System.Threading.Monitor.Exit(logLock);
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are reported through System.Diagnostics.Trace, which goes to the
            // TracerTraceListener installed in the static constructor, instead of through this
            // logger's own file path.
            System.Diagnostics.Trace.WriteLine("Exception while initializing log file. " + ex.Message + ".");
        }
        finally
        {
            if (Tracer._isLogFileEnabled != isLogFileEnabled)
            {
                // The handler list is copied to a local first so a concurrent unsubscribe cannot
                // turn it null between the check and the call; handlers run on the calling thread
                // with the new state.
                EventHandler<LoggingEnabledChangedEventArgs>? eventHandler = Tracer._loggingEnabledChanged;
                if (eventHandler != null)
                {
                    eventHandler.Invoke(null,
                        new LoggingEnabledChangedEventArgs(Tracer._isLogFileEnabled)
                    );
                }
            }
        }
    }

    /// <summary>
    /// Builds a multi-line report of logging flags, process, assembly, OS and runtime details and
    /// writes it as one trace entry, then also to a text file in the Logs directory.
    /// </summary>
    private static void TraceInfo()
    {
        try
        {
            var builder = new StringBuilder();
            builder.AppendLine("");
            builder.AppendLine($"Log initiated at {DateTime.UtcNow:yyyy-MM-dd HH.mm.ss.fffK}");
            builder.AppendLine($"  _enableTracing = {Tracer._enableTracing}");
            builder.AppendLine($"  _isLogFileEnabled = {Tracer._isLogFileEnabled}");
            builder.AppendLine($"  _isVerboseEnabled = {Tracer._isVerboseEnabled}");
            builder.AppendLine($"  IsWebSocketLoggingEnabled() = {Tracer.IsWebSocketLoggingEnabled()}"
            );
            builder.AppendLine($"  Environment.CommandLine = '{Environment.CommandLine}'");
            builder.AppendLine($"  Environment.CurrentDirectory = '{Environment.CurrentDirectory}'"
            );
            // -1 stands in for the process id if none can be read.
            builder.AppendLine(
                $"  Zalbevan Process ID = {Process.GetCurrentProcess()?.Id ?? -1}"
            );
            Tracer.TraceAssemblyInfo("mscorlib.dll", typeof(String).Assembly, ref builder);
            Tracer.TraceAssemblyInfo("EntryAssembly", Assembly.GetEntryAssembly(), ref builder);
            Tracer.TraceAssemblyInfo("ExecutingAssembly", Assembly.GetExecutingAssembly(), ref builder);
            builder.AppendLine("System information...");
            builder.AppendLine("---------------------------------------");
            builder.AppendLine("---------------------------------------");
            builder.AppendLine($"OS = '{Environment.OSVersion}'");
            builder.AppendLine($"OS = '{RuntimeInformation.OSDescription}'");
            builder.AppendLine(
                $"OsArchitecture = {(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")}"
            );
            builder.AppendLine($"OS = '{RuntimeInformation.OSArchitecture}'");
            builder.AppendLine($"ZalbevanApplication = '{Helpers.GetZalbevanApplicationFilePath()}'"
            );
            builder.AppendLine(
                $"ZalbevanInstalled = {Helpers.IsZalbevanApplicationInstalled()}"
            );
            builder.AppendLine(
                $"ZalbevanApplication = '{Helpers.GetZalbevanApplicationVersion()}'"
            );
            builder.AppendLine(
                $"OptionsPlusInstalled = {Helpers.IsOptionsPlusApplicationInstalled()}"
            );
            builder.AppendLine($"ZalbevanBinDir = '{Helpers.GetZalbevanBinaryDirectory()}'"
            );
            builder.AppendLine($"ApplicationFolder = '{Helpers.GetZalbevanDataDirectory()}'"
            );
            builder.AppendLine($"PluginBitness = {Helpers.ProcessBitness}-bit " + (
                                   Environment.Is64BitProcess ? "64-bit" : "32-bit"
                               )
            );
            builder.AppendLine($"Process = '{RuntimeInformation.ProcessArchitecture}'"
            );
            builder.AppendLine(
                $"Process = '{Helpers.ProcessDotNetVersion()}'"
            );
            builder.AppendLine($"Environment.Version (Framework) = '{Helpers.RuntimeDotNetVersion()}'"
            );
            builder.AppendLine(
                $"Runtime version = '{Environment.Version}'"
            );
            builder.AppendLine(
                $"Runtime version = '{RuntimeInformation.FrameworkDescription}'"
            );
            builder.AppendLine(
                $"Environment.Version (Runtime) = '{RuntimeEnvironment.GetSystemVersion()}'"
            );
            builder.AppendLine(
                $"Runtime = '{RuntimeEnvironment.GetRuntimeDirectory()}'"
            );
            builder.AppendLine($"Environment.UserName = '{Environment.UserName}'"
            );
            builder.AppendLine(
                $"Configuration = '{(Helpers.IsDebugBuild() ? "DEBUG" : "RELEASE")}'"
            );
            builder.AppendLine($"IsDebuggerAttached = '{Helpers.IsDebuggerAttached()}'"
            );
            builder.AppendLine($"IsLogging = '{Debugger.IsLogging()}'");
            builder.AppendLine($"BaseDirectory = '{AppDomain.CurrentDomain.BaseDirectory}'"
            );
            builder.AppendLine(
                $"DynamicDirectory = '{AppDomain.CurrentDomain.DynamicDirectory}'"
            );
            builder.AppendLine($"RelativeSearchPath = '{AppDomain.CurrentDomain.RelativeSearchPath}'"
            );
            builder.AppendLine($"FriendlyName = '{AppDomain.CurrentDomain.FriendlyName}'");
            builder.AppendLine($"Id =  '{AppDomain.CurrentDomain.Id}'");
            builder.AppendLine($"IsFullyTrusted = '{AppDomain.CurrentDomain.IsFullyTrusted}'");
            builder.AppendLine(
                $"AppDomain.CurrentDomain.IsHomogenous = '{AppDomain.CurrentDomain.IsHomogenous}'"
            );
            builder.AppendLine($"AppDomainShadowCopy = '{AppDomain.CurrentDomain.ShadowCopyFiles}'"
            );
            builder.AppendLine(
                $"RuntimeHost.ApplicationBase = '{AppDomain.CurrentDomain.SetupInformation?.ApplicationBase}'"
            );
            builder.AppendLine(
                $"Setup.TargetFrameworkName = '{AppDomain.CurrentDomain.SetupInformation?.TargetFrameworkName}'"
            );
            var message = builder.ToString().TrimEnd();
            // Tracer.Trace is gated by IsEnabled, so the report is written only when some output
            // is active; callers invoke this right after switching tracing or file logging on.
            Tracer.Trace(message.TrimEnd());
            var name = Assembly
                .GetEntryAssembly()
                !.Modules.FirstOrDefault()
                ?.Name;
            // Without a module name no file name can be built, so only the traced copy of the
            // report is kept.
            if (String.IsNullOrEmpty(name))
            {
                return;
            }

            // The path combines the log directory, an "info.txt" segment and the entry module's
            // base name plus ".txt".
            IoHelpers.WriteTextFile(Path.Combine(
                Tracer.GetLogFileDirectory(), "info.txt",
                Path.GetFileNameWithoutExtension(name) + ".txt"
            ), message);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Used both as the line prefix in TraceInternal and in log file names; the fixed format and
    /// StringExtensions.CultureInfo keep the text the same regardless of the user's locale.
    /// </summary>
    public static String GetDateTime() => DateTime.Now.ToString("yy-MM-dd-HHmmss-ffff",
        StringExtensions.CultureInfo
    );

    /// <summary>
    /// Formats a frame's method as "Namespace.Type.Method(Type name, ...)", using each
    /// ParameterInfo's string form; a null method gives "???" and a method without a declaring type
    /// uses "---".
    /// </summary>
    private static String GetMethodName(MethodBase? method)
    {
        if (method != null)
        {
            String str = "";
            ParameterInfo[] parameters = method.GetParameters();
            for (Int32 index = 0; index < parameters.Length; ++index)
            {
                ParameterInfo parameterInfo = parameters[index];
                if (!String.IsNullOrEmpty(str))
                {
                    str += ", ";
                }

                str += $"{parameterInfo}";
            }

            return $"{method.DeclaringType?.FullName ?? "---"}.{method.Name}({str})";
        }

        return "???";
    }

    /// <summary>
    /// Returns "file:line N" only when the frame has a line number greater than zero, which
    /// requires debug symbols; otherwise, or on any failure, it returns an empty string.
    /// </summary>
    private static String GetMethodLocation(StackFrame? frame)
    {
        var source = default(Int32?);
        Int32 minimumLineNumber = 0;
        String str = "";
        try
        {
            Int32? sourceLineNumber;
            if (frame == null)
            {
                sourceLineNumber = new Int32?();
            }
            else
            {
                sourceLineNumber = new Int32?(frame.GetFileLineNumber());
            }

            source = sourceLineNumber;
            if (source.GetValueOrDefault() > minimumLineNumber & source.HasValue)
            {
                str = $"{frame!.GetFileName()}:line {source}";
            }
        }
        catch
        {
        }

        return str;
    }

    /// <summary>
    /// Writes one "---- Method in location" line per frame; a null frame array, which GetFrames can
    /// return, produces a single "Stack Trace Unavailable" line instead.
    /// </summary>
    private static void TraceStackTrace(StackFrame[]? frames, TraceType traceType)
    {
        if (frames == null)
        {
            Tracer.TraceInternal(traceType, "----Stack Trace Unavailable.", 1);
            return;
        }

        foreach (StackFrame frame in frames)
        {
            String methodName = Tracer.GetMethodName(frame.GetMethod());
            String location = Tracer.GetMethodLocation(frame);
            Int32 index = StringExtensions.IndexOfNoCase(location, "\\source\\");
            if (index > 0)
            {
                location = location.Substring(index + 1);
            }

            if (!String.IsNullOrEmpty(location))
            {
                location = " in " + location;
            }

            Tracer.TraceInternal(traceType, "---- " + methodName + location, 1);
        }
    }

    /// <summary>
    /// Appends one line describing the assembly's location, assembly version, file version and
    /// target framework; a null assembly produces "&lt;name&gt; = null".
    /// </summary>
    private static void TraceAssemblyInfo(String name, Assembly? assembly, ref StringBuilder builder)
    {
        if (assembly == null)
        {
            builder.AppendLine($"{name} = null");
            return;
        }

        String version = assembly.GetName().Version!.ToString();
        String? fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
        builder.AppendLine(
            $"{name}: '{assembly.Location}', Version = {version}, FileVersion = {fileVersion}, TargetFramework = {assembly.GetCustomAttribute<TargetFrameworkAttribute>()?.FrameworkName}"
        );
    }

    /// <summary>
    /// Records which assembly asked for which name during resolve events, as a warning, and always
    /// returns null so this handler never satisfies the request.
    /// </summary>
    internal static Assembly? TraceResolveEvent(String eventName, ResolveEventArgs args)
    {
        try
        {
            Tracer.Warning($"{eventName}: '{args.Name}' requested by '{args.RequestingAssembly?.FullName}'");
        }
        catch (Exception ex)
        {
            Tracer.Error(ex, $"{eventName} failed: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Builds the exception through Activator.CreateInstance with args chosen as constructor
    /// arguments, for example ThrowIf&lt;ArgumentException&gt;(true, "bad") calls the
    /// ArgumentException(string) constructor; if no constructor matches, Activator throws
    /// MissingMethodException instead.
    /// </summary>
    public static void ThrowIf<T>(Boolean conditionToThrow, params Object[] args)
        where T : Exception
    {
        if (!conditionToThrow)
        {
            return;
        }

        // The error line is logged before throwing so the log shows the throw even if the
        // exception is caught later without being logged.
        Tracer.Error("Throwing exception");
        throw (Activator.CreateInstance(typeof(T), args) as T)!;
    }

    public static void ThrowIf(Boolean conditionToThrow, params Object[] args) =>
        Tracer.ThrowIf<Exception>(conditionToThrow, args);

    /// <summary>
    /// Throws a plain Exception built from args when the object is null; for example ThrowIfNull(x,
    /// "missing") throws new Exception("missing").
    /// </summary>
    public static void ThrowIfNull(Object? objectToTest, params Object[] args) =>
        Tracer.ThrowIf(objectToTest == null, args);
}
