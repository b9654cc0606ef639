namespace Zalbevan
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Writes one plugin's log lines to its own file under the "Plugins" subfolder of the tracer's
    /// log directory. Every message is also forwarded to Tracer.
    /// </summary>
    public class PluginLogFile
    {
        /// <summary>
        /// Computed on first use and then shared by all instances.
        /// </summary>
        private static String LogDirectoryPath;

        private String LogFilePath;

        private String _pluginName;

        private static String GetLogDirectoryPath()
        {
            if (String.IsNullOrEmpty(LogDirectoryPath))
            {
                LogDirectoryPath = Path.Combine(Tracer.GetLogFileDirectory(), "Plugins");
            }

            return LogDirectoryPath;
        }

        /// <summary>
        /// For example, "Foo" gives Plugins/Foo.txt under the log directory. The name is used as
        /// given, and Start passes only the bare name.
        /// </summary>
        public static String GetLogFilePath(String pluginName) => Path.Combine(GetLogDirectoryPath(), pluginName + ".txt");

        /// <summary>
        /// Deletes the whole Plugins log folder, which holds the files of every plugin, not just
        /// this one.
        /// </summary>
        public static void Clear() => IoHelpers.DeleteDirectory(GetLogDirectoryPath());

        /// <summary>
        /// Gets the plugin name.
        /// </summary>
        /// <value>The <see cref="String" />.</value>
        public String PluginName => this._pluginName;

        /// <summary>Initializes a new instance of the <see cref="PluginLogFile" /> class.</summary>
        /// <param name="pluginName">Name of the plugin.</param>
        public PluginLogFile(String pluginName) => this.Start(pluginName);

        /// <summary>
        /// Starts the specified plugin name.
        /// </summary>
        /// <param name="pluginName">Name of the plugin.</param>
        public void Start(String pluginName)
        {
            pluginName.CheckNullArgument(nameof(pluginName));

            // A name holding a path is reduced to its last segment. For example,
            // "C:\plugins\Foo.lplug4\" becomes "Foo". A bare "Foo.lplug4" without separators keeps
            // its suffix.
            if (pluginName.ContainsNoCase(Path.DirectorySeparatorChar) || pluginName.ContainsNoCase(Path.AltDirectorySeparatorChar))
            {
                // Path.GetFileName of a path ending in a separator returns an empty string, so
                // trailing separators are trimmed first.
                if (Path.EndsInDirectorySeparator(pluginName))
                {
                    pluginName = pluginName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }

                pluginName = Path.GetFileName(pluginName);

                if (pluginName.EndsWithNoCase(".lplug4"))
                {
                    // Seven is the length of ".lplug4".
                    pluginName = pluginName.Substring(0, pluginName.Length - 7);
                }
            }

            this._pluginName = pluginName;

            var logFilePath = PluginLogFile.GetLogFilePath(pluginName);

            // When Start runs again with a name that maps to another path, the existing file is
            // moved there, so lines logged before the rename carry over. A first call has no
            // earlier path and moves nothing.
            if (this.LogFilePath is not null && this.LogFilePath.EqualsNoCase(logFilePath) is false && IoHelpers.FileExists(this.LogFilePath))
            {
                IoHelpers.MoveFile(this.LogFilePath, logFilePath, true);
            }

            this.LogFilePath = logFilePath;
        }

        /// <summary>
        /// Traces the specified type.
        /// </summary>
        /// <param name="traceType">Type of the trace.</param>
        /// <param name="ex">The ex.</param>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public Boolean Trace(TraceType traceType, Exception ex, String text)
        {
            // Picks the overload matching the level and whether an exception is present.
            switch (traceType)
            {
                case TraceType.Verbose:
                    return ex is not null ? this.Verbose(ex, text) : this.Verbose(text);
                case TraceType.Trace:
                    return ex is not null ? this.Info(ex, text) : this.Info(text);
                case TraceType.Warning:
                    return ex is not null ? this.Warning(ex, text) : this.Warning(text);
                case TraceType.Error:
                    return ex is not null ? this.Error(ex, text) : this.Error(text);
                default:
                    this.Error($"Unknown {nameof(TraceType)} '{traceType}'");
                    break;
            }

            // Reached only for an unknown level: after logging that, the message is retried as
            // Error so its text is still written.
            return this.Trace(TraceType.Error, ex, text);
        }

        /// <summary>
        /// Verboses the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        public Boolean Verbose(String text)
        {
            // Each message goes both to the shared Tracer and to this plugin's file. The return
            // value reflects only the file write.
            Tracer.Verbose(text);
            // Each file line holds time, thread id padded to five digits, level and text. For
            // example, thread 42 prints as 00042.
            return this.Append(TraceType.Verbose, text);
        }

        /// <summary>
        /// Verboses the specified ex.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="text">The text.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        public Boolean Verbose(Exception ex, String text)
        {
            Tracer.Verbose(ex, text);
            return this.TraceException(TraceType.Verbose, ex, text);
        }

        /// <summary>
        /// Informations the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        public Boolean Info(String text)
        {
            Tracer.Trace(text);
            return this.Append(TraceType.Trace, text);
        }

        /// <summary>
        /// Informations the specified ex.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="text">The text.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        public Boolean Info(Exception ex, String text)
        {
            Tracer.Trace(ex, text);
            return this.TraceException(TraceType.Trace, ex, text);
        }

        /// <summary>
        /// Warnings the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        public Boolean Warning(String text)
        {
            Tracer.Warning(text);
            return this.Append(TraceType.Warning, text);
        }

        /// <summary>
        /// Warnings the specified ex.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public Boolean Warning(Exception ex, String text)
        {
            Tracer.Warning(ex, text);
            return this.TraceException(TraceType.Warning, ex, text);
        }

        /// <summary>
        /// Errors the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        public Boolean Error(String text)
        {
            Tracer.Error(text);
            return this.Append(TraceType.Error, text);
        }

        /// <summary>
        /// Errors the specified ex.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="text">The text.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        public Boolean Error(Exception ex, String text)
        {
            Tracer.Error(ex, text);
            return this.TraceException(TraceType.Error, ex, text);
        }

        /// <summary>
        /// Appends the specified text.
        /// </summary>
        /// <param name="traceType">Type of the trace.</param>
        /// <param name="text">The text.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        private Boolean Append(TraceType traceType, String text) => IoHelpers.AppendTextFile(this.LogFilePath, $"{Tracer.GetDateTime()}   {Thread.CurrentThread.ManagedThreadId:D5}   {Tracer.GetTraceTypeString(traceType)}   {text}{Environment.NewLine}");

        /// <summary>
        /// Traces the exception.
        /// </summary>
        /// <param name="traceType">Type of the trace.</param>
        /// <param name="ex">The ex.</param>
        /// <param name="text">The text.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        private Boolean TraceException(TraceType traceType, Exception ex, String text)
        {
            // Separator lines frame the whole report so that multi-line stack traces stay grouped
            // in the file.
            this.TraceSeparator(traceType);
            this.Append(traceType, text);

            // Follows the InnerException chain, writing each nested exception's type, message and
            // full ToString.
            while (ex is not null)
            {
                // Win32 errors also record the native code and the HRESULT as eight hex digits.
                if (ex is Win32Exception w32ex)
                {
                    this.Append(traceType, $"{ex.GetType().Name}   {w32ex.NativeErrorCode}, {w32ex.ErrorCode:X8}, {w32ex.Message}");
                    this.Append(traceType, ex.ToString());
                }
                else
                {
                    this.Append(traceType, $"{ex.GetType().Name}   {ex.Message}");
                    this.Append(traceType, ex.ToString());
                }

                // Loader exceptions are not reached through InnerException, so they are listed
                // here, indented two spaces.
                if (ex is ReflectionTypeLoadException rtlex)
                {
                    foreach (var lex in rtlex.LoaderExceptions)
                    {
                        this.Append(traceType, $"  {lex.GetType().Name}   {lex.Message}");
                        this.Append(traceType, lex.ToString());
                    }
                }

                // Flatten unwraps nested AggregateExceptions so every leaf is listed. The loop
                // then also follows InnerException, which is the first inner exception, so that
                // one is written again with its own chain.
                if (ex is AggregateException agex)
                {
                    foreach (var iex in agex.Flatten().InnerExceptions)
                    {
                        this.Append(traceType, $"  {iex.GetType().Name}   {iex.Message}");
                        this.Append(traceType, iex.ToString());
                    }
                }

                ex = ex.InnerException;
            }

            this.TraceSeparator(traceType);
            // Returns true regardless of whether the individual appends succeeded.
            return true;
        }

        /// <summary>
        /// Traces the separator.
        /// </summary>
        /// <param name="traceType">Type of the trace.</param>
        /// <returns>Returns <see cref="Boolean" /></returns>
        private Boolean TraceSeparator(TraceType traceType) => this.Append(traceType, "--------------------------------------------------------------------------------");
    }
}
