/*
 * Splits an argument array into an optional leading command and a set of dash-prefixed options.
 * The first argument is taken as the command when it does not start with a dash. Every later
 * argument that starts with a dash becomes an option: stored as a name and value when it contains
 * an equals sign, and as a name with a null value otherwise. All other arguments are skipped. The
 * parameterless constructor reads Environment.GetCommandLineArgs, whose first element is the
 * program name, so that name fills Command.
 */
using System;

namespace Zalbevan
{
    /// <summary>
    /// Encapsulates a full/raw command line.
    /// </summary>
    public class CommandLine
    {
        private readonly DictionaryNoCase<String> _options;
        private readonly String _command;

        /// <summary>
        /// The command-part of the command-line, which is the first part without a preceding dash.
        /// </summary>
        public String Command => this._command;

        /// <summary>
        /// True if a command is present.
        /// </summary>
        public Boolean HasCommand => String.IsNullOrEmpty(this.Command) == false;

        /// <summary>
        /// Returns true if the specified option was found.
        /// </summary>
        public Boolean HasOption(String optionName) => this._options.ContainsKey(optionName);

        /// <summary>
        /// Returns true if the specified option is found and has a value.
        /// </summary>
        public Boolean OptionHasValue(String optionName) => this.GetOptionValue(optionName) != null;

        /// <summary>
        /// Returns the value of the specified option or null.
        /// </summary>
        public String GetOptionValue(String optionName) => this._options.TryGetValue(optionName, out var value) ? value : null;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLine" /> class.
        /// </summary>
        public CommandLine()
            : this(Environment.GetCommandLineArgs())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLine" /> class.
        /// </summary>
        public CommandLine(String[] args)
        {
            this._options = new DictionaryNoCase<String>();
            var index = 0;

            // Optional command
            if (args.Length > 0 && StartWithDash(args[0]) == false)
            {
                // Trimmed and lower-cased. The dash test above runs on the untrimmed text, so an
                // argument " -x" with a leading space becomes the command "-x".
                this._command = args[0].Trim().ToLower();
                index++;
            }

            // Options
            while (index < args.Length)
            {
                var part = args[index].Trim();
                if (StartWithDash(part))
                {
                    // Only the first equals sign splits, and the value may contain more. Example:
                    // "-Name = a=b" gives key "Name" and value "a=b". Since index 0 holds the
                    // dash, any equals sign is at 1 or later, so "-=x" stores an empty key.
                    var indexOfEqualSign = part.IndexOf('=');
                    if (indexOfEqualSign > 0)
                    {
                        var key = part.Substring(1, indexOfEqualSign - 1).Trim();
                        var value = part.Substring(indexOfEqualSign + 1).Trim();
                        // A repeated option keeps the value of its last occurrence.
                        this._options[key] = value;
                    }
                    else
                    {
                        // Only one dash is removed. Example: "--verbose" is stored under the key
                        // "-verbose".
                        var key = part.Substring(1).Trim();
                        // A null value lets HasOption be true while OptionHasValue is false; "-x="
                        // instead stores an empty value, for which OptionHasValue is true.
                        this._options[key] = null;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// An empty string counts as not starting with a dash.
        /// </summary>
        internal static Boolean StartWithDash(String value) => value.Length > 0 ? value[0] == '-' : false;
    }
}
