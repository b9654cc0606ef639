/*
 * Takes diagnostic messages from many level-named entry points and sends them all through one
 * formatter. The formatter stamps each line with the local time, the managed thread id and a level
 * word. It then hands the line to the attached debugger when tracing is on, and appends it to a
 * dated log file when file logging is on. The static constructor subscribes to assembly load and
 * resolve events so that every load is traced, and replaces the System.Diagnostics.Trace listeners
 * so those writes reach the same outputs. Shared static flags decide which messages pass, and one
 * lock serializes every log-file append and every change of the log path.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    public static partial class Tracer
    {
        /// <summary>
        /// Serializes the assembly-load handler so that each counter increment and its trace line
        /// stay paired when assemblies load on several threads at once.
        /// </summary>
        private static readonly Object traceInitLock = new Object();
        /// <summary>
        /// Counts assembly loads seen since the type initialized, and numbers each "Assembly[n]"
        /// line; nothing else in the class reads it.
        /// </summary>
        private static Int32 traceExceptionLevel = 0;
        private static Boolean useWindowFocusActive = false;
        /// <summary>
        /// Set only through EnableTracing; WriteLine checks it before sending anything to the
        /// debugger.
        /// </summary>
        private static Boolean isTracingEnabled = false;
        /// <summary>
        /// Read by IsVerboseEnabled only in the case where file logging is off and tracing is on.
        /// </summary>
        private static Boolean isVerboseEnabled = false;
        /// <summary>
        /// True only after EnableLogFile has created a log file and kept its path; together with
        /// the temp flag it decides whether WriteLogLine appends.
        /// </summary>
        private static Boolean isLogFileEnabled = false;
        /// <summary>
        /// Turns file logging on just like the permanent flag. While it is true,
        /// EnableLogFile(false) refuses to switch logging off.
        /// </summary>
        private static Boolean isLogFileEnabledTemp = false;
        /// <summary>
        /// Null whenever no log file is open. It is assigned and cleared under m_fileLogLock, and
        /// WriteLogLine skips the append while it is null, even if an enabled flag is true.
        /// </summary>
        private static String logFilePath = null;
        private static readonly Object m_fileLogLock = new Object();
        /// <summary>
        /// Name of the marker file under the data directory; EnableLogFilePermanently creates it or
        /// deletes it, and IsEnabledInFile tests it by name.
        /// </summary>
        public const string EnableLogsFileName = "enablelogs";
        /// <summary>
        /// Runs once before the first use of Tracer. The two separate try blocks mean that a
        /// failure while hooking domain events still lets the listener setup and the optional
        /// log-file start go ahead, and neither can make type initialization throw.
        /// </summary>
        static Tracer()
        {
            //Safety first - we will not crask if add go grey.
            try
            {
                // The handler runs on whichever thread performs the load, so the shared counter is
                // only touched under traceInitLock.
                AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler((o, args) =>
                {
                    try
                    {
                        lock (Tracer.traceInitLock)
                        {
                            Tracer.traceExceptionLevel += 1;
                            // For example, the third load seen produces "Assembly[3]: <full name>
                            // Location:<path>". The null-conditionals turn a missing assembly into
                            // empty text rather than an exception.
                            Tracer.Trace($"Assembly[{Tracer.traceExceptionLevel:D}]: {args.LoadedAssembly?.FullName} Location:{args.LoadedAssembly?.GetFilePathName()}\r\n");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Error returns without output when neither tracing nor file logging is
                        // enabled, so handler failures are silent in that state.
                        Tracer.Error(ex, "ERROR:" + ex.Message + "\r\n");
                    }
                });
                // All four resolve hooks only record the request as a warning and return null. The
                // runtime therefore carries on with its normal failure path, and nameof supplies
                // the event name as the origin label.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler((o, args) => ResolveAssemblyByName(nameof(AppDomain.AssemblyResolve), args));
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler((o, args) => ResolveAssemblyByName(nameof(AppDomain.ReflectionOnlyAssemblyResolve), args));
                AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler((o, args) => ResolveAssemblyByName(nameof(AppDomain.ResourceResolve), args));
                AppDomain.CurrentDomain.TypeResolve += new ResolveEventHandler((o, args) => ResolveAssemblyByName(nameof(AppDomain.TypeResolve), args));
            }
            catch
            {
            }

            //Safety first - we will not crask if add go grey.
            try
            {
                // AutoFlush makes every Trace write flush at once. Clearing the listeners removes
                // the default ones, so System.Diagnostics.Trace output flows only through
                // CustomTraceListener and is gated the same way as Tracer's own messages.
                System.Diagnostics.Trace.AutoFlush = true;
                System.Diagnostics.Trace.Listeners.Clear();
                System.Diagnostics.Trace.Listeners.Add(new CustomTraceListener());
                //Optionally enable logging
                EnableLogFileIfRequired();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tracing is used when the service is run from within Microsoft Visual Studio or an connected IDE to the service.
        /// </summary>
        public static Boolean IsTracingEnabled()
        {
            return isTracingEnabled;
        }

        /// <summary>
        /// Check if writing the log to file is enabled or not.
        /// </summary>
        public static Boolean IsLogFileEnabled()
        {
            // File logging counts as on if either the permanent flag or the temp flag is set.
            if (isLogFileEnabled)
            {
                return true;
            }
            else
            {
                return isLogFileEnabledTemp;
            }
        }

        /// <summary>
        /// Is tracing enabled OR is log file writing enabled
        /// Use this method to check if logging of errors etc is enabled or not
        /// </summary>
        public static Boolean IsEnabled()
        {
            // File logging wins first; otherwise the result is simply the tracing flag.
            if (IsLogFileEnabled() == true)
            {
                return true;
            }
            else
            {
                return IsTracingEnabled();
            }
        }

        /// <summary>
        /// Is tracing (visual studio tracing) enabled OR is log file writing enabled AND is verbose logging enabled.
        /// Use this method to check if logging of errors etc is enabled or not
        /// </summary>
        public static Boolean IsVerboseEnabled()
        {
            // Any file logging forces verbose on. With only tracing on, isVerboseEnabled decides.
            // With neither, the result is false; for example, tracing on with isVerboseEnabled
            // false gives false.
            if (IsLogFileEnabled() == false)
            {
                if (IsTracingEnabled() == true)
                {
                    return isVerboseEnabled;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true when file logging or verbose output is on. Otherwise it falls back to the
        /// "enablewebsocketlogs" marker file or switch, and that file check hits the disk on every
        /// call.
        /// </summary>
        public static Boolean IsWebSocketLoggingEnabled()
        {
            if (IsLogFileEnabled() == false)
            {
                if (IsVerboseEnabled() == false)
                {
                    return Tracer.IsEnabledInFileOrArgs("enablewebsocketlogs");
                }
            }

            return true;
        }

        /// <summary>
        /// Raised from the finally block of EnableLogFile, only when isLogFileEnabled ends up
        /// different from its starting value; the sender is always null.
        /// </summary>
        public static event EventHandler<LoggingEnabledChangedEventArgs> LoggingEnabledChanged;

        /// <summary>
        /// Verbose overloads drop the message early unless IsVerboseEnabled holds, which saves
        /// building timestamps for output that would be discarded.
        /// </summary>
        public static void Verbose(String message)
        {
            if (IsVerboseEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(message, TraceType.Verbose);
        }

        public static void Verbose(String message, Exception ex)
        {
            if (IsVerboseEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(message, ex, TraceType.Verbose);
        }

        public static void Verbose(Exception ex, String message)
        {
            if (IsVerboseEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(ex, message, TraceType.Verbose);
        }

        /// <summary>
        /// Trace, Warning, Error and Fatal overloads all share the IsEnabled gate and differ only
        /// in the level word written.
        /// </summary>
        public static void Trace(String message)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(message, TraceType.Trace);
        }

        public static void Trace(String message, Exception ex)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(message, ex, TraceType.Trace);
        }

        public static void Trace(Exception ex, String message)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(ex, message, TraceType.Trace);
        }


        public static void Warning(String message)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(message, TraceType.Warning);
        }

        public static void Warning(String message, Exception ex)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(message, ex, TraceType.Warning);
        }

        public static void Warning(Exception ex, String message)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(ex, message, TraceType.Warning);
        }

        /// <summary>
        /// The message is built with StringExtensions.Format from the format and its arguments.
        /// </summary>
        public static void Warning(Exception ex, String format, params Object[] args)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(ex, StringExtensions.Format(format, args), TraceType.Warning);
        }

        /// <summary>
        /// The exception's own message serves as the message line.
        /// </summary>
        public static void Warning(Exception ex)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(ex, ex?.Message, TraceType.Warning);
        }


        public static void Error(String message)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(message, TraceType.Error);
        }

        public static void Error(String message, Exception ex)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(message, ex, TraceType.Error);
        }

        public static void Error(Exception ex, String message)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(ex, message, TraceType.Error);
        }


        public static void Fatal(String message)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(message, TraceType.Fatal);
        }

        public static void Fatal(String message, Exception ex)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(message, ex, TraceType.Fatal);
        }

        public static void Fatal(Exception ex, String message)
        {
            if (IsEnabled() == false)
            {
                return;
            }

            Tracer.TraceCommon(ex, message, TraceType.Fatal);
        }


        /// <summary>
        /// Focus skips the early gate, but output still appears only if WriteLine or WriteLogLine
        /// finds its own flag set.
        /// </summary>
        public static void Focus(String message)
        {
            Tracer.TraceCommon(message, TraceType.Focus);
        }

        public static void Focus(String message, Exception ex)
        {
            Tracer.TraceCommon(message, ex, TraceType.Focus);
        }

        public static void Focus(Exception ex, String message)
        {
            Tracer.TraceCommon(ex, message, TraceType.Focus);
        }

        /// <summary>
        /// Maps TraceLevel onto TraceType, so Info becomes TRACE, and Off falls through to VERBOSE.
        /// There is no enabled check here, and an exception goes to the exception-first path, which
        /// prints the chain without stack traces.
        /// </summary>
        public static void Trace(TraceLevel traceLevel, String message, Exception ex)
        {
            var type = TraceType.Verbose;
            switch (traceLevel)
            {
                case TraceLevel.Error: type = TraceType.Error; break;
                case TraceLevel.Warning: type = TraceType.Warning; break;
                case TraceLevel.Info: type = TraceType.Trace; break;
                case TraceLevel.Verbose:
                case TraceLevel.Off:
                    type = TraceType.Verbose; break;
            }
            if (ex == null)
            {
                Tracer.TraceCommon(message, type);
            }
            else
            {
                Tracer.TraceCommon(ex, message, type);
            }
        }

        /// <summary>
        /// A call with only a string binds to the gated Trace(String) overload, because C# prefers
        /// the candidate that needs no default arguments. This ungated overload is chosen only when
        /// a TraceType is passed explicitly.
        /// </summary>
        public static void Trace(String message, TraceType traceType = TraceType.Trace)
        {
            Tracer.TraceCommon(message, traceType);
        }

        /// <summary>
        /// Likewise, Trace(message, ex) with two arguments binds to the gated overload; this one
        /// runs only when a TraceType is given.
        /// </summary>
        public static void Trace(String message, Exception ex, TraceType traceType = TraceType.Error)
        {
            Tracer.TraceCommon(message, ex, traceType);
        }

        public static void Trace(Exception ex, String message, TraceType traceType = TraceType.Error)
        {
            Tracer.TraceCommon(ex, message, traceType);
        }

        private static void TraceCommon(String message, TraceType traceType)
        {
            Tracer.TraceInternal(traceType, message);
        }

        /// <summary>
        /// Writes the message once, then one TraceException block for each exception down the
        /// InnerException chain, without stack traces.
        /// </summary>
        private static void TraceCommon(Exception ex, String message, TraceType traceType)
        {
            Tracer.TraceInternal(traceType, message);

            while (ex != null)
            {
                Tracer.TraceException(ex, traceType);
                ex = ex.InnerException;
            }
        }

        /// <summary>
        /// Exceptions thrown while logging are swallowed by the outer try so that a caller's error
        /// path never throws from here. When ex is null, only the message line is written.
        /// </summary>
        private static void TraceCommon(String message, Exception ex, TraceType traceType)
        {
            if (ex != null)
            {
                try
                {
                    // This keeps the outermost exception so the second loop can walk the chain
                    // again after the first loop has consumed ex.
                    var outermostException = ex;
                    Tracer.TraceInternal(traceType, string.Concat("Trace message:", message));

                    // First pass writes a one-line summary per level. For example, an outer
                    // exception with one inner exception gives two "innerException:" lines.
                    for (; ex != null; ex = ex.InnerException)
                    {
                        Tracer.TraceInternal(traceType, string.Concat(" innerException:", ex.GetType().Name, " Message:", ex.Message));
                    }

                    Tracer.TraceInternal(traceType, "Trace exception:");
                    ex = outermostException;
                    // Second pass writes the full detail for each level, then that exception's own
                    // stack, then the current stack. The current stack therefore repeats once per
                    // level of the chain.
                    for (; ex != null; ex = ex.InnerException)
                    {
                        TraceException(ex, traceType);

                        // Per-exception try, so a failure while reading one stack does not stop
                        // the following levels from being written.
                        try
                        {
                            Tracer.TraceInternal(traceType, "Stack Trace:");
                            Tracer.TraceStackTrace(new StackTrace(ex, true).GetFrames(), ref traceType);
                            Tracer.TraceInternal(traceType, "Current Stack Trace:");
                            // Skipping one frame leaves this TraceCommon out of the current stack
                            // listing.
                            Tracer.TraceStackTrace(new StackTrace(1, true).GetFrames(), ref traceType);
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
            else
            {
                Tracer.TraceInternal(traceType, message);
            }
        }


        /// <summary>
        /// A Win32Exception produces a single line, showing NativeErrorCode in decimal and
        /// ErrorCode as eight uppercase hex digits. It returns early, so no other type checks apply
        /// to it.
        /// </summary>
        private static void TraceException(Exception exception, TraceType traceType)
        {
            if (exception is Win32Exception win32Ex)
            {
                Tracer.TraceInternal(traceType, $"Exception: {exception.GetType().Name} NativeError code:{win32Ex.NativeErrorCode} ErrorCode:{win32Ex.ErrorCode:X8} Message:{win32Ex.Message}");
                return;
            }

            Tracer.TraceInternal(traceType, "Exception: " + exception.GetType().Name + " Message:" + exception.Message);

            if (exception is ReflectionTypeLoadException refEx)
            {
                // Each entry in LoaderExceptions gets its own line under the same level as the
                // outer exception.
                var loaderExceptions = refEx.LoaderExceptions;

                for (var i = 0; i < loaderExceptions.Length; i++)
                {
                    Exception loaderException = loaderExceptions[i];
                    Tracer.TraceInternal(traceType, "Loader Exception: " + loaderException.GetType().Name + " Message:" + loaderException.Message);
                }
            }
            else if (exception is AggregateException aggregateException)
            {
                // Flatten expands nested AggregateExceptions so that only leaf exceptions are
                // listed; they are labelled "Loader Exception" as well.
                foreach (Exception innerException in aggregateException.Flatten().InnerExceptions)
                {
                    Tracer.TraceInternal(traceType, "Loader Exception: " + innerException.GetType().Name + " Message:" + innerException.Message);
                }
            }
        }

        /// <summary>
        /// Maps each level to a fixed uppercase word. Any value outside the six named members, such
        /// as a cast integer, yields "BUG".
        /// </summary>
        public static String GetTraceTypeString(TraceType traceType)
        {
            switch (traceType)
            {
                case TraceType.Verbose:
                    return "VERBOSE";
                case TraceType.Trace:
                    return "TRACE";
                case TraceType.Warning:
                    return "WARNING";
                case TraceType.Error:
                    return "ERROR";
                case TraceType.Fatal:
                    return "FATAL";
                case TraceType.Focus:
                    return "FOCUS";
                default:
                    return "BUG";
            }
        }

        public static void Unfocus()
        {
            Tracer.useWindowFocusActive = false;
        }

        /// <summary>
        /// Produces lines such as "&lt;yyyy-MM-dd_HH-mm-ss&gt; &lt;thread id&gt; ERROR
        /// &lt;message&gt;". The thread id is right-aligned in three columns, so thread 7 prints as
        /// "  7". Each sink then applies its own enabled check.
        /// </summary>
        private static void TraceInternal(TraceType traceType, String message, Int32 level = 0)
        {
            String traceTypeString = Tracer.GetTraceTypeString(traceType);
            message = $"{Tracer.GetDateTime()} {Thread.CurrentThread.ManagedThreadId,3:D} {traceTypeString} {message}";

            Tracer.WriteLine(message);
            Tracer.WriteLogLine(message);
        }

        public static void WriteLine(String message)
        {
            if (Tracer.IsTracingEnabled())
            {
                // Debugger.Log only delivers text when a debugger is attached and listening. The
                // CRLF is added here because Log writes exactly the text it is given.
                Debugger.Log(0, null, message + "\r\n");
            }
        }

        public static void WriteLogLine(String message)
        {
            if (Tracer.IsLogFileEnabled() == true)
            {
                try
                {
                    // The lock keeps lines from different threads from interleaving and stops
                    // EnableLogFile from nulling the path in the middle of a write. AppendAllText
                    // opens and closes the file on each call, and any IO error silently drops the
                    // line.
                    lock (m_fileLogLock)
                    {
                        if (Tracer.logFilePath != null)
                        {
                            File.AppendAllText(Tracer.logFilePath, message + "\r\n");
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public static void EnableTracing(Boolean enableTracing)
        {
            // Switching tracing on writes the runtime snapshot once; switching it off writes
            // nothing.
            isTracingEnabled = enableTracing;
            if (isTracingEnabled)
            {
                Tracer.TraceInfo();
            }
        }

        /// <summary>
        /// The marker file is checked first, then the command line. For example, "enablelogs"
        /// matches the file "&lt;data directory&gt;/enablelogs" or the argument "-enablelogs".
        /// </summary>
        public static Boolean IsEnabledInFileOrArgs(String option)
        {
            if (Tracer.IsEnabledInFile(option))
            {
                return true;
            }

            if (Tracer.IsEnabledInArgs(option))
            {
                return true;
            }

            return false;
        }

        public static Boolean IsEnabledInFile(String option)
        {
            String path = Tracer.GetEnableFilePath(option);
            // Only the existence of the marker file matters; its contents are never read.
            return File.Exists(path);
        }

        public static Boolean IsImageLoggingEnabled()
        {
            return Tracer.IsEnabledInFileOrArgs("enableimagecachelogs");
        }

        public static String GetEnableFilePath(String option)
        {
            var dataDirectory = Helpers.GetZalbevanDataDirectory();
            return Path.Combine(dataDirectory, option);
        }

        public static Boolean IsEnabledInArgs(String option)
        {
            // GetCommandLineArgs includes the program path as its first element, which cannot
            // equal a dash-prefixed option. Matching is done by ContainsNoCase.
            var args = Environment.GetCommandLineArgs();
            return args.ContainsNoCase(Tracer.GetEnableArg(option));
        }

        public static String GetEnableArg(String option)
        {
            // For example, "enableimagecachelogs" becomes "-enableimagecachelogs".
            return "-" + option;
        }

        public static String GetLogFileDirectory()
        {
            var zalbevanDataDirectory = Helpers.GetZalbevanDataDirectory();
            // Returns the "logs" folder under the data directory without checking whether it
            // exists.
            var logDataDirectory = Path.Combine(zalbevanDataDirectory, "logs");
            //Note! Do not create the directory from Tracer class.  It may cause problems and the log folder simply will not be used for that session if the problem exists.

            return logDataDirectory;
        }

        /// <summary>
        /// Clear log directory. Delete log files permanently.
        /// </summary>
        public static void ClearLogDirectory()
        {
            // Any failure to get or read the folder is reported as a warning rather than thrown.
            try
            {
                var logDataDirectory = Tracer.GetLogFileDirectory();
                if (Directory.Exists(logDataDirectory) == true)
                {
                    var directoryInfo = new DirectoryInfo(logDataDirectory);
                    if (directoryInfo.Exists == true)
                    {
                        // EnumerateFiles lists only the top level, so the "info" subfolder and its
                        // snapshot files are left in place.
                        foreach (var file in directoryInfo.EnumerateFiles())
                        {
                            // Each file has its own try, so one file that cannot be deleted does
                            // not stop the rest from being removed.
                            try
                            {
                                IoHelpers.DeleteFile(file.FullName);
                            }
                            catch (Exception ex)
                            {
                                Tracer.Warning(ex, "Failed while deleting file:" + file.FullName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Failed while trying to get/use logs folder file.");
            }
        }

        /// <summary>
        /// Changes the in-memory state first and then the marker file. When enabling, the closing
        /// trace line therefore lands in the new log file.
        /// </summary>
        public static void EnableLogFilePermanently(Boolean enable)
        {
            Tracer.Trace($"EnableLogFilePermanently: {enable}");
            Tracer.EnableLogFile(enable);
            String enableFilePath = Tracer.GetEnableFilePath(Tracer.EnableLogsFileName);
            if (enable)
            {
                IoHelpers.CreateEmptyFile(enableFilePath);
            }
            else
            {
                IoHelpers.DeleteFile(enableFilePath);
            }

            // The final line reports whether the marker file actually exists after the create or
            // delete.
            Tracer.Trace($"EnableLogFilePermanently: completed, file exists:{IoHelpers.FileExists(enableFilePath)}");
        }

        /// <summary>
        /// Called once from the static constructor. The marker file that EnableLogFilePermanently
        /// leaves in the data directory turns file logging on for every run. The "-enablelogs"
        /// argument turns it on for this run only, through the temp flag, so EnableLogFile(false)
        /// cannot switch it off.
        /// </summary>
        private static void EnableLogFileIfRequired()
        {
            if (Tracer.IsEnabledInFile(Tracer.EnableLogsFileName))
            {
                Tracer.EnableLogFile(true);
            }
            else if (Tracer.IsEnabledInArgs(Tracer.EnableLogsFileName))
            {
                Tracer.EnableLogFile(true);
                Tracer.isLogFileEnabledTemp = Tracer.isLogFileEnabled;
            }
        }

        public static void EnableLogFile(Boolean enable)
        {
            // The starting value is captured so that the finally block can raise
            // LoggingEnabledChanged only on a real change, including after early returns and
            // exceptions.
            var wasLogFileEnabled = Tracer.isLogFileEnabled;
            try
            {
                Tracer.Trace($"EnableLogFile: {enable}");

                if (enable)
                {
                    // A second enable keeps the current file rather than starting a new one.
                    if (Tracer.isLogFileEnabled)
                    {
                        Tracer.Warning("EnableLogFile: logging was already enabled");
                        return;
                    }

                    var logFileDirectory = Tracer.GetLogFileDirectory();
                    lock (m_fileLogLock)
                    {
                        // Every successful enable starts a new file named "<timestamp>_<entry
                        // assembly name>.log", for example "<timestamp>_Service.log".
                        var appFileName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
                        Tracer.logFilePath = Path.Combine(logFileDirectory, $"{Tracer.GetDateTime()}_{appFileName}.log");

                        // If the empty file cannot be created, the path is cleared, so the flag
                        // set below stays false and no writes are attempted.
                        if (IoHelpers.CreateEmptyFile(Tracer.logFilePath) == false)
                        {
                            Tracer.Trace("EnableLogFile: Cannot create log file!");
                            Tracer.logFilePath = null;
                        }
                    }

                    // The flag follows whether a usable path survived creation.
                    Tracer.isLogFileEnabled = String.IsNullOrEmpty(Tracer.logFilePath) == false;

                    Tracer.Trace("EnableLogFile: Logging enabled!");
                    // The snapshot is written after the flag is set so that it goes into the new
                    // file.
                    Tracer.TraceInfo();
                }
                else
                {
                    // While the temp flag is set, file logging cannot be switched off here, and
                    // the permanent flag is left unchanged.
                    if (Tracer.isLogFileEnabledTemp == true)
                    {
                        Tracer.Warning("EnableLogFile: Cannot disable logging from cmd arguments!");
                        return;
                    }

                    if (Tracer.isLogFileEnabled == false)
                    {
                        Tracer.Warning("EnableLogFile: logging was already disabled");
                        return;
                    }

                    // Traced before the flag is cleared, so this is the last line written to the
                    // file.
                    Tracer.Trace("EnableLogFile: Logging disabled!");

                    Tracer.isLogFileEnabled = false;
                    lock (m_fileLogLock)
                    {
                        Tracer.logFilePath = null;
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                //Do not restore logging state, because if exception is thrown, it may mean that different threads or
                //processes changed the logging state between EnableLogFile and catch-block.
                System.Diagnostics.Trace.WriteLine(String.Concat("ERROR:EnableLogFile Exception:", ex.Message, "."));
            }
            finally
            {
                // The finally block runs on every return and after a caught exception, so
                // listeners see each change exactly once per call.
                if (Tracer.isLogFileEnabled != wasLogFileEnabled)
                {
                    Tracer.LoggingEnabledChanged?.Invoke(null, new LoggingEnabledChangedEventArgs(Tracer.isLogFileEnabled));
                }
            }
        }

        /// <summary>
        /// Collect and write info about installed software and running system to log
        /// </summary>
        private static void TraceInfo()
        {
            // Builds one multi-line block, so the whole snapshot carries a single timestamp prefix
            // when traced. Any probe that throws abandons the entire snapshot, because everything
            // shares one swallowing try.
            String text = null;
            String appFileName = null;
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine($"Current time UTC:{DateTime.UtcNow:O}");
                sb.AppendLine($"isTracingEnabled:{Tracer.isTracingEnabled}");
                sb.AppendLine($"isLogFileEnabled:{Tracer.isLogFileEnabled}");
                sb.AppendLine($"isVerboseEnabled:{Tracer.isVerboseEnabled}");
                sb.AppendLine($"isWebSocketLoggingEnabled:{Tracer.IsWebSocketLoggingEnabled()}");
                sb.AppendLine($"EnvironmentCommandLine: {Environment.CommandLine}");
                sb.AppendLine($"EnvironmentCurrentDirectory: {Environment.CurrentDirectory}");
                // Falls back to -1 if no process object is available.
                sb.AppendLine($"ProcessId: {Process.GetCurrentProcess()?.Id ?? -1}");

                // typeof(String).Assembly identifies the core library; the entry and executing
                // assemblies follow. Null assemblies print as "<label>: null".
                Tracer.TraceAssemblyInfo("SystemApp", typeof(System.String).Assembly, ref sb);
                Tracer.TraceAssemblyInfo("EntryAssembly", Assembly.GetEntryAssembly(), ref sb);
                Tracer.TraceAssemblyInfo("ExecutingAssembly", Assembly.GetExecutingAssembly(), ref sb);

                sb.AppendLine();
                sb.AppendLine("Runtime:");
                sb.AppendLine();
                sb.AppendLine($"OsVersion: {Environment.OSVersion}");
                sb.AppendLine($"OsDescription: {RuntimeInformation.OSDescription}");


                sb.AppendLine($"OSIs64 Bit: {(Environment.Is64BitOperatingSystem ? "Yes" : "No")}");

                sb.AppendLine($"OSArchitecture:{RuntimeInformation.OSArchitecture}");
                sb.AppendLine($"GetProgramFiles32:{Win32Helpers.GetProgramFiles32()}");
                sb.AppendLine($"GetProgramFiles64:{Win32Helpers.GetProgramFiles64()}");
                sb.AppendLine($"GetZalbevanServiceDirectoryPath:{Win32Helpers.GetZalbevanServiceDirectoryPath()}");
                sb.AppendLine($"GetZalbevanApplicationFilePath:{Helpers.GetZalbevanApplicationFilePath()}");
                sb.AppendLine($"IsZalbevanApplicationInstalled:{Helpers.IsZalbevanApplicationInstalled()}");
                sb.AppendLine($"GetZalbevanApplicationVersion:{Helpers.GetZalbevanApplicationVersion()}");
                sb.AppendLine($"GetZalbevanApplicationFilePath:{Win32Helpers.GetZalbevanApplicationFilePath()}");
                sb.AppendLine($"IsZalbevanApplicationInstalled:{Win32Helpers.IsZalbevanApplicationInstalled()}");
                sb.AppendLine($"GetZalbevan1ApplicationFilePath:{Win32Helpers.GetZalbevan1ApplicationFilePath()}");
                sb.AppendLine($"IsZalbevan1ApplicationInstalled:{Win32Helpers.IsZalbevan1ApplicationInstalled()}");
                sb.AppendLine($"GetZalbevan2ApplicationFilePath:{Win32Helpers.GetZalbevan2ApplicationFilePath()}");
                sb.AppendLine($"IsZalbevan2ApplicationInstalled:{Win32Helpers.IsZalbevan2ApplicationInstalled()}");
                sb.AppendLine($"GetOptionsPlusApplicationFilePath:{Win32Helpers.GetOptionsPlusApplicationFilePath()}");
                sb.AppendLine($"IsOptionsPlusApplicationInstalled:{Helpers.IsOptionsPlusApplicationInstalled()}");
                sb.AppendLine($"GetOptionsPlusApplicationVersion:{Win32Helpers.GetOptionsPlusApplicationVersion()}");
                sb.AppendLine($"GetZalbevanBinaryDirectory:{Helpers.GetZalbevanBinaryDirectory()}");
                sb.AppendLine($"GetZalbevanDataDirectory:{Helpers.GetZalbevanDataDirectory()}");
                sb.AppendLine($"ProcessBitness: {Helpers.ProcessBitness}-Bit {(Environment.Is64BitProcess ? "Yes" : "No")}");
                sb.AppendLine($"ProcessArchitecture:{RuntimeInformation.ProcessArchitecture}");
                sb.AppendLine($"ProcessDotNetVersion: {Helpers.ProcessDotNetVersion()}");
                sb.AppendLine($"RuntimeDotNetVersion:{Helpers.RuntimeDotNetVersion()}");
                sb.AppendLine($"EnvironmentVersion: {Environment.Version}");
                sb.AppendLine($"Framework Description: {RuntimeInformation.FrameworkDescription}");
                sb.AppendLine($"SystemVersion: {RuntimeEnvironment.GetSystemVersion()}");
                sb.AppendLine($"RuntimeDirectory: {RuntimeEnvironment.GetRuntimeDirectory()}");
                sb.AppendLine($"UserName:{Environment.UserName}");
                sb.AppendLine($"IsAdministrator:{Win32Helpers.IsAdministrator()}");
                sb.AppendLine($"IsDebugBuild:{(Helpers.IsDebugBuild() ? "Debug" : "Release")}");

                var currDomain = AppDomain.CurrentDomain;

                sb.AppendLine($"IsDebuggerAttached:{Helpers.IsDebuggerAttached()}");
                sb.AppendLine($"IsLogging: {Debugger.IsLogging()}");
                sb.AppendLine($"BaseDirectory:{currDomain.BaseDirectory}");
                sb.AppendLine($"DynamicDirectory:{currDomain.DynamicDirectory}");
                sb.AppendLine($"RelativeSearchPath:{currDomain.RelativeSearchPath}");
                sb.AppendLine($"FriendlyName:{currDomain.FriendlyName}");
                sb.AppendLine($"Id: {currDomain.Id}");
                sb.AppendLine($"IsFullyTrusted: {currDomain.IsFullyTrusted}");
                sb.AppendLine($"IsHomogenous: {currDomain.IsHomogenous}");
                sb.AppendLine($"ShadowCopyFiles:{currDomain.ShadowCopyFiles}");
                sb.AppendLine($"   ApplicationBase: {currDomain.SetupInformation?.ApplicationBase}");
                sb.AppendLine($"   TargetFrameworkName: {currDomain.SetupInformation?.TargetFrameworkName}");

                // Trailing blank lines are trimmed so that neither the traced message nor the info
                // file ends in empty lines.
                text = sb.ToString().TrimEnd();
                Tracer.Trace(text.TrimEnd());

                // Uses the entry assembly's first module name; for example, "Service.dll" leads to
                // "logs/info/Service.txt". When no name is found, only the traced copy exists.
                appFileName = Assembly.GetEntryAssembly().Modules.FirstOrDefault()?.Name;

                if (!String.IsNullOrEmpty(appFileName))
                {
                    IoHelpers.WriteTextFile(Path.Combine(Tracer.GetLogFileDirectory(), "info", Path.GetFileNameWithoutExtension(appFileName) + ".txt"), text);
                }
            }
            catch
            {
            }
        }

        public static String GetDateTime()
        {
            // Local time in a form with no colons or spaces, so the same text can serve as a log
            // line prefix and as part of a file name. For example, 14:05:09 becomes
            // "<date>_14-05-09".
            return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", StringExtensions.CultureInfo);
        }

        /// <summary>
        /// Renders "Namespace.Type.Method(params)", with each parameter written via
        /// ParameterInfo.ToString. A missing declaring type shows as "NULL" and a missing method as
        /// "null".
        /// </summary>
        private static String GetMethodName(MethodBase method)
        {
            if (method != null)
            {
                var arguments = "";
                var args = method.GetParameters();
                for (var index = 0; index < args.Length; index++)
                {
                    var arg = args[index];
                    if (String.IsNullOrEmpty(arguments) == false)
                    {
                        arguments += ", ";
                    }

                    arguments += $"{arg}";
                }

                return $"{method.DeclaringType?.FullName ?? "NULL"}.{method.Name}({arguments})";
            }

            return "null";
        }

        /// <summary>
        /// Line numbers exist only when symbol files are available. A zero or null line leaves the
        /// location empty, because a null nullable fails the "&gt; 0" test.
        /// </summary>
        private static String GetMethodLocation(StackFrame sf)
        {
            var location = "";

            try
            {
                Int32? lineNumber = sf?.GetFileLineNumber();
                if (lineNumber > 0)
                {
                    location = $@"{sf.GetFileName()}({lineNumber})";
                }
            }
            catch
            {
            }

            return location;
        }

        #region Debug.Assert()

        /// <summary>
        /// Throw exception if given condition is true
        /// </summary>
        public static void ThrowIf<T>(Boolean conditionToThrow, params object[] args) where T : Exception
        {
            // Writes an "ThrowIf" error line, which is subject to IsEnabled, before throwing.
            // Activator picks the constructor that matches args; for example,
            // ThrowIf<ArgumentException>(true, "bad") throws new ArgumentException("bad").
            if (conditionToThrow == true)
            {
                Tracer.Error($"ThrowIf");
                throw Activator.CreateInstance(typeof(T), args) as T;
            }
        }

        /// <summary>
        /// Throw exception if given condition is true.
        /// Verbose for logging as part of normal flow. Do not use within catch blocks because at least the stack track will be wrong.
        /// </summary>
        public static void ThrowIf(Boolean conditionToThrow, params object[] args)
        {
            // Throws a plain Exception built from args when the condition holds.
            Tracer.ThrowIf<Exception>(conditionToThrow, args);
        }

        /// <summary>
        /// Throw exception if given object is null
        /// Verbose for logging as part of normal flow. Do not use within catch blocks because at least the stack track will be wrong.
        /// </summary>
        public static void ThrowIfNull(object objectToTest, params object[] args)
        {
            // Throws a plain Exception when objectToTest is null.
            Tracer.ThrowIf(objectToTest == null, args);
        }

        #endregion

        #region AssemblyResolver

        /// <summary>
        /// Receives everything written through System.Diagnostics.Trace after the static
        /// constructor installs it. It writes to the log file, and to the debugger under the
        /// category "Test", whenever IsEnabled holds, regardless of the tracing flag alone.
        /// </summary>
        private sealed class CustomTraceListener : TraceListener
        {

            public override void Write(String message)
            {
                if (Tracer.IsEnabled() == false)
                {
                    return;
                }

                // Bare newline fragments are dropped because WriteLogLine already ends every write
                // with CRLF; without this, Trace.WriteLine calls that arrive as separate pieces
                // would leave blank lines in the file.
                switch (message)
                {
                    case "\r\n":
                    case "\r":
                    case "\n":
                        return;
                }

                Tracer.WriteLogLine(message);

                try
                {
                    Debugger.Log(0, "Test", message);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Unlike Write, WriteLine applies no newline filter; the message is logged as given.
            /// </summary>
            public override void WriteLine(String message)
            {
                if (IsEnabled() == false)
                {
                    return;
                }
                Tracer.WriteLogLine(message);

                try
                {
                    Debugger.Log(0, "Test", message);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Only records the request. Returning null tells the runtime that this handler found
        /// nothing, so resolution carries on or fails as it would without the hook.
        /// </summary>
        private static Assembly ResolveAssemblyByName(String originSource, ResolveEventArgs args)
        {
            try
            {
                Tracer.Warning($">ResolveAssemblyByName: originSource:{originSource} Name:{args.Name} From Assembly:{args.RequestingAssembly?.FullName}");
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $">ResolveAssemblyByName: originSource:{originSource} ex:{ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// A null frame array gives a single "[Stack Trace]" placeholder. Otherwise each frame
        /// becomes "   Namespace.Type.Method(params) at file(line)", or just the name when no
        /// location is known.
        /// </summary>
        private static void TraceStackTrace(System.Diagnostics.StackFrame[] stackFrames, ref TraceType traceType)
        {
            if (stackFrames == null)
            {
                Tracer.TraceInternal(traceType, "[Stack Trace]");
                return;
            }

            foreach (StackFrame sf in stackFrames)
            {
                var name = Tracer.GetMethodName(sf.GetMethod());
                var location = Tracer.GetMethodLocation(sf);
                String innerExAssemblyName = "Zalbevan.AssemblyResolverUtils";
                // When the marker appears past index 0, the location is cut at ind + 1, dropping
                // the directory prefix in front of it. No match, or a match at index 0, leaves the
                // location unchanged.
                var ind = location.IndexOfNoCase(innerExAssemblyName);

                if (ind > 0)
                {
                    location = location.Substring(ind + 1);
                }

                if (String.IsNullOrEmpty(location) == false)
                {
                    location = " at " + location;
                }

                Tracer.TraceInternal(traceType, "   " + name + location);
            }
        }
        /// <summary>
        /// Appends one line with the location, assembly version, file version and target framework.
        /// Missing attributes print as empty text, and an assembly loaded from memory has an empty
        /// Location.
        /// </summary>
        private static void TraceAssemblyInfo(String type, Assembly assembly, ref StringBuilder sb)
        {
            if (assembly != null)
            {
                var assemblyVersion = assembly.GetName().Version.ToString();
                var assemblyFileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;

                sb.AppendLine($"{type}: {assembly.Location} Version:{assemblyVersion} File Version:{assemblyFileVersion} TargetFramework:{assembly.GetCustomAttribute<System.Runtime.Versioning.TargetFrameworkAttribute>()?.FrameworkName}");
            }
            else
            {
                sb.AppendLine($"{type}: null");
            }
        }

        #endregion
    }

    /// <summary>
    /// Severity levels that choose the word written in each line through GetTraceTypeString; the
    /// shown code never compares them numerically.
    /// </summary>
    public enum TraceType
    {
        Verbose,
        Trace,
        Warning,
        Error,
        Fatal,
        Focus,
        Debug,
        Info,
        Main,
        None,
    }

}
