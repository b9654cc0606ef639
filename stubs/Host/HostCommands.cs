// Part of the stand-in for the host software (see Program.cs): typed commands in place of the device and the host's screens.
namespace Zalbevan.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// The host's typed commands: one line, a command word and its arguments; each part of the
    /// host registers the commands it serves.
    /// </summary>
    public class HostCommands
    {
        private readonly Dictionary<String, (String Usage, Action<String[]> Run)> _commands = new Dictionary<String, (String, Action<String[]>)>(StringComparer.OrdinalIgnoreCase);

        public HostCommands(PluginHost host)
        {
            this.Add("help", "help", _ => this.PrintHelp());
            this.Add("unload", "unload <plugin>", a => host.UnloadPlugin(Arg(a, 0)));
        }

        public void Add(String name, String usage, Action<String[]> run) => this._commands[name] = (usage, run);

        /// <summary>
        /// Reads commands until the input ends, "quit" is typed or stop() says so.
        /// </summary>
        public void Run(TextReader input, Func<Boolean> stop)
        {
            Console.WriteLine("Type 'help' for the commands.");
            while (!stop())
            {
                var line = input.ReadLine();
                if (line == null || line.Trim().EqualsNoCase("quit"))
                {
                    return;
                }

                this.Execute(line);
            }
        }

        public void Execute(String line)
        {
            var parts = Split(line);
            if (parts.Length == 0)
            {
                return;
            }

            if (!this._commands.TryGetValue(parts[0], out var command))
            {
                Console.WriteLine($"Unknown command '{parts[0]}'; type 'help'");
                return;
            }

            try
            {
                command.Run(parts.Skip(1).ToArray());
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
                Console.WriteLine($"Usage: {command.Usage}");
            }
        }

        public static String Arg(String[] args, Int32 index) => index < args.Length ? args[index] : throw new ArgumentException("missing argument");

        public static String OptionalArg(String[] args, Int32 index) => index < args.Length ? args[index] : null;

        /// <summary>
        /// Splits on spaces; a part in double quotes may hold spaces or be empty ("").
        /// </summary>
        private static String[] Split(String line)
        {
            var parts = new List<String>();
            var current = "";
            var quoted = false;
            var wasQuoted = false;
            foreach (var c in line.Trim() + " ")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    wasQuoted = true;
                }
                else if (c == ' ' && !quoted)
                {
                    if (current.Length > 0 || wasQuoted)
                    {
                        parts.Add(current);
                    }

                    current = "";
                    wasQuoted = false;
                }
                else
                {
                    current += c;
                }
            }

            return parts.ToArray();
        }

        private void PrintHelp()
        {
            foreach (var command in this._commands.Values.OrderBy(c => c.Usage))
            {
                Console.WriteLine("  " + command.Usage);
            }

            Console.WriteLine("  quit");
        }
    }
}
