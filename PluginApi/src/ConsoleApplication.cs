/*
 * Gives command-line tools a common shell: the constructor parses arguments and reads the logfile
 * and silent options, Run prints a title and version banner and then calls the subclass's Execute,
 * and the error helpers report a numbered failure and end the process. Output always goes to
 * Tracer and also to the console unless silent. Exit codes here are 1 for help, 2 for a missing or
 * invalid option and 3 for an unexpected exception.
 */
using System;
using System.IO;
using System.Reflection;

namespace Zalbevan
{
    public abstract class ConsoleApplication
    {
        protected CommandLine CommandLine { get; }
        protected Boolean SilentMode { get; }
        protected Assembly Assembly { get; }
        protected String ExecutableFilePath { get; }
        protected String ExecutableDirectoryPath { get; }

        protected ConsoleApplication(String[] args)
        {
            this.CommandLine = new CommandLine(args);

            if (this.CommandLine.HasOption("logfile"))
            {
                Tracer.EnableLogFile(true);
            }

            this.SilentMode = this.CommandLine.HasOption("silent");
            this.Assembly = Assembly.GetEntryAssembly();
            // Location is passed through a Uri and back out as LocalPath to get a plain
            // file-system path.
            this.ExecutableFilePath = new Uri(this.Assembly.Location).LocalPath;
            this.ExecutableDirectoryPath = Path.GetDirectoryName(this.ExecutableFilePath);
        }

        public Int32 Run()
        {
            try
            {
                // Falls back to a display name built from the main module's file name when the
                // assembly has no AssemblyTitleAttribute.
                var title = this.Assembly.GetCustomAttribute(typeof(AssemblyTitleAttribute)) is AssemblyTitleAttribute a
                    ? a.Title
                    : StringExtensions.MakeDisplayName(Path.GetFileNameWithoutExtension(this.Assembly.GetMainModuleName()));
                // If AssemblyFileVersionAttribute is absent, GetCustomAttribute returns null and
                // the resulting exception is reported below as error 3.
                this.WriteLine(title + " version " + this.Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version);

                return this.Execute();
            }
            catch (Exception ex)
            {
                // ex is typed Exception, so overload resolution picks the Error overload that
                // takes an exception instead of passing it as a parameter.
                return this.Error(3, "pluginapi: unexpected error", ex);
            }
        }

        protected Int32 Halt(Int32 errorCode)
        {
            if (errorCode != 0)
            {
                this.WriteLine();
            }

            if (this.CommandLine.HasOption("pause"))
            {
                this.WriteLine("Press a key to exit...");
                _ = Console.ReadKey(true);
            }

            // Environment.Exit ends the process, so callers of Halt, and of Error and the option
            // helpers that reach it, never get control back.
            Environment.Exit(errorCode);
            return errorCode;
        }

        protected void WriteLine() => this.WriteLine("");

        protected void WriteLine(String text)
        {
            Tracer.Trace(text);
            // Silent mode suppresses only console output; the text is still traced.
            if (!this.SilentMode)
            {
                Console.WriteLine(text);
            }
        }

        protected void Write(String text)
        {
            Tracer.Trace(text);
            if (!this.SilentMode)
            {
                Console.Write(text);
            }
        }

        protected virtual Int32 Help() => this.Error(1, "pluginapi line:" + Environment.NewLine + Environment.CommandLine);

        protected Int32 MissingOption(String optionName) => this.Error(2, "pluginapi: missing command-line option '" + optionName + "'");

        protected Int32 InvalidOption(String optionName) => this.Error(2, "pluginapi: the value provided for the '" + optionName + "' command-line option is not valid.");

        protected Int32 Error(Int32 errorCode, String errorMessage, params Object[] parameters) => this.Error(errorCode, errorMessage, null, parameters);

        protected abstract Int32 Execute();

        protected Int32 Error(Int32 errorCode, String errorMessage, Exception ex, params Object[] parameters)
        {
            // Parameters are appended quoted: Error(2, "bad value", "x", 5) gives "bad value: 'x',
            // '5'.".
            if (parameters.Length > 0)
            {
                errorMessage += ": ";
                for (var q = 0; q < parameters.Length; q++)
                {
                    if (q > 0)
                    {
                        errorMessage += ", ";
                    }

                    errorMessage += $"'{parameters[q]}'";
                }
                errorMessage += ".";
            }

            if (ex == null)
            {
                Tracer.Error($"{errorCode}: {errorMessage}");
            }
            else
            {
                errorMessage = $"{errorMessage}, {ex.GetType().Name}: {ex.Message}";
                Tracer.Error($"{errorCode}: {errorMessage}", ex);
            }

            this.WriteLine();
            this.WriteLine($": {errorCode}: {errorMessage}");
            return this.Halt(errorCode);
        }

        public String GetRequiredOptionValue(String optionName)
        {
            var result = this.CommandLine.GetOptionValue(optionName);
            // A null or empty value makes MissingOption end the process with code 2, so any value
            // that is returned is never empty.
            if (String.IsNullOrEmpty(result))
            {
                _ = this.MissingOption(optionName);
            }

            return result;
        }
    }
}
