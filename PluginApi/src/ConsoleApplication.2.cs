namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Abstract base class for building console applications with complete help text, error handling and command line parsing.
    /// </summary>
    public abstract class ConsoleApplication
    {
        private readonly CommandLine commandLine;
        private readonly Boolean silentMode;
        private readonly Assembly assembly;
        private readonly String executableFilePath;
        private readonly String executableDirectoryPath;

        /// <summary>
        /// Gets the command line object created by the constructor.
        /// </summary>
        protected CommandLine CommandLine => this.commandLine;

        /// <summary>
        /// Gets a value that indicates if the application was launched in silent mode.
        /// </summary>
        protected Boolean SilentMode => this.silentMode;

        /// <summary>
        /// Gets the entry application assembly.
        /// </summary>
        protected Assembly Assembly => this.assembly;

        /// <summary>
        /// Gets the complete path and name of the executable file.
        /// </summary>
        protected String ExecutableFilePath => this.executableFilePath;

        /// <summary>
        /// Gets the path of the directory where the executable file resides.
        /// </summary>
        protected String ExecutableDirectoryPath => this.executableDirectoryPath;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        protected ConsoleApplication(String[] args)
        {
            // Options are read before any output, so "silent" and "log-file" affect everything
            // written afterwards.
            this.commandLine = new CommandLine(args);
            if (this.CommandLine.HasOption("log-file"))
            {
                Tracer.EnableLogFile(true);
            }

            this.silentMode = this.CommandLine.HasOption("silent");
            this.assembly = Assembly.GetEntryAssembly();
            // Converts the assembly location into a local file system path.
            this.executableFilePath = new Uri(this.Assembly.Location).LocalPath;
            this.executableDirectoryPath = Path.GetDirectoryName(this.ExecutableFilePath);
        }

        /// <summary>
        /// Entry point of the console application framework.
        /// </summary>
        public Int32 Run()
        {
            try
            {
                // Without a title attribute, the display name is made from the main module's file
                // name.
                var titleAttribute = this.Assembly.GetCustomAttribute(typeof(AssemblyTitleAttribute));
                var applicationName =
                    titleAttribute != null
                        ? ((AssemblyTitleAttribute)titleAttribute).Title
                        : Path.GetFileNameWithoutExtension(this.Assembly.GetMainModuleName()).MakeDisplayName();

                // An entry assembly with no file-version attribute throws here, and that exception
                // is reported below as error -1.
                this.WriteLine(applicationName + " " + this.Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version);
                return this.Execute();
            }
            catch (Exception exception)
            {
                return this.Error(-1, "Unexpected error while launching application.", exception);
            }
        }

        /// <summary>
        /// Halts the console application.
        /// </summary>
        protected Int32 Halt(Int32 errorCode)
        {
            if (errorCode != 0)
            {
                this.WriteLine();
            }

            // Waits for a key before exiting so the console window stays open. The key that is
            // pressed is not echoed.
            if (this.CommandLine.HasOption("--keypress"))
            {
                this.WriteLine("Press any key...");
                Console.ReadKey(true);
            }

            // Environment.Exit ends the process, so the return below is not reached. It lets
            // callers write "return this.Halt(...)".
            Environment.Exit(errorCode);
            return errorCode;
        }

        /// <summary>
        /// Writes an empty line.
        /// </summary>
        protected void WriteLine() => this.WriteLine("");

        /// <summary>
        /// Writes a text line unless in silent mode.
        /// </summary>
        protected void WriteLine(String text)
        {
            Tracer.Trace(text);
            if (!this.silentMode)
            {
                Console.WriteLine(text);
            }
        }

        /// <summary>
        /// Writes a text string unless in silent mode.
        /// </summary>
        protected void Write(String text)
        {
            Tracer.Trace(text);
            if (!this.silentMode)
            {
                Console.Write(text);
            }
        }

        /// <summary>
        /// Handles the case where help needs to be displayed and returns the error code.
        /// </summary>
        protected virtual Int32 Help() => this.Error(1, "Invalid command line:" + Environment.NewLine + Environment.CommandLine);

        /// <summary>
        /// Produces a standard error message related to a missing option and returns the corresponding error code.
        /// </summary>
        protected Int32 MissingOption(String optionName) => this.Error(2, "Required command line option '" + optionName + "' is missing.");

        /// <summary>
        /// Produces a standard error message related to an invalid option and returns the corresponding error code.
        /// </summary>
        protected Int32 InvalidOption(String optionName) => this.Error(2, "Required command line option '" + optionName + "' is invalid.");

        /// <summary>
        /// Produces a standard error message and returns the errorcode.
        /// </summary>
        protected Int32 Error(Int32 errorCode, String errorMessage, params Object[] parameters) => this.Error(errorCode, errorMessage, null, parameters);

        /// <summary>
        /// Produces a standard error message and returns the errorcode.
        /// </summary>
        protected Int32 Error(Int32 errorCode, String errorMessage, Exception ex, params Object[] parameters)
        {
            // Example: Error(3, "Bad values", null, "a", 5) gives "Bad values: 'a' '5'.".
            if (parameters.Length > 0)
            {
                errorMessage += ": ";
                for (var c = 0; c < parameters.Length; c++)
                {
                    if (c > 0)
                    {
                        errorMessage += " ";
                    }

                    errorMessage += $"'{parameters[c]}'";
                }

                errorMessage += ".";
            }

            if (ex == null)
            {
                Tracer.Error($"Error #{errorCode}: {errorMessage}");
            }
            else
            {
                // The exception's type and message go to the console as well as to the trace.
                errorMessage = $"{errorMessage} ({ex.GetType().Name}) {ex.Message}";
                Tracer.Error($"Error #{errorCode}: {errorMessage}", ex);
            }

            this.WriteLine();
            this.WriteLine("Error #" + errorCode + ": " + errorMessage);
            return this.Halt(errorCode);
        }

        /// <summary>
        /// Requires an option to be specified. If the option is missing the application is terminated.
        /// </summary>
        public String GetRequiredOptionValue(String optionName)
        {
            var value = this.CommandLine.GetOptionValue(optionName);
            if (String.IsNullOrEmpty(value))
            {
                // MissingOption halts the process, so a value is returned only when the option is
                // present and non-empty.
                this.MissingOption(optionName);
            }

            return value;
        }

        /// <summary>
        /// Executes the application logic.
        /// </summary>
        protected abstract Int32 Execute();
    }
}
