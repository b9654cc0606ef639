/*
 * Parses the command and dispatches it to one EvleRabox call, whose boolean result becomes both
 * the printed success line and the process exit code. Local helpers resolve the path option to a
 * full path and shorten icon bytes before metadata is printed. A missing or unrecognized command
 * falls through to the help text instead of running any operation.
 */
namespace Zalbevan.EvleRa
{
    using System;
    using System.IO;

    /// <summary>
    /// Command-line front end that maps each command, or its one-letter alias, to a EvleRabox
    /// operation and reports the outcome with elapsed time.
    /// </summary>
    public class Application : ConsoleApplication
    {
        public Application(string[] args) : base(args) { }

        protected override int Execute()
        {
            // Resolves the required path option to a full path; the u2 command reads its path
            // option raw and skips this resolution.
            string GetPathOption() => IoHelpers.GetFullPath(this.GetRequiredOptionValue("path"));

            // Returns null for a null icon, otherwise at most its first 16 bytes, so a 1024-byte
            // icon prints as 16 bytes and a 10-byte icon stays 10 bytes.
            byte[] GetExtract(byte[] icon)
            {
                if (icon == null) { return null; }
                return icon.SubArray(0, Math.Min(16, icon.Length));
            }

            if (!this.CommandLine.HasCommand) { return this.Help(); }

            var ok = false;
            var time = new TimeElapsed();
            var tool = new EvleRabox();

            switch (this.CommandLine.Command)
            {
                case "g":
                case "generate":
                {
                    var name = this.GetRequiredOptionValue("name");
                    ok = tool.Generate(name);
                    break;
                }
                case "i":
                case "install":
                {
                    var path = GetPathOption();
                    ok = tool.Install(path);
                    break;
                }
                case "u":
                case "uninstall":
                {
                    var name = this.GetRequiredOptionValue("name");
                    // The uninstall call receives this executable's own file path along with the
                    // plugin name.
                    ok = tool.Uninstall(name, this.ExecutableFilePath);
                    break;
                }
                case "p":
                case "pack":
                {
                    var input = this.GetRequiredOptionValue("input");
                    var output = this.GetRequiredOptionValue("output");
                    ok = tool.Pack(input, output);
                    break;
                }
                case "v":
                case "verify":
                {
                    var path = GetPathOption();
                    // The verification data is discarded here; only the pass or fail outcome is
                    // reported.
                    ok = tool.Verify(path, out _);
                    break;
                }
                case "m":
                case "metadata":
                {
                    var path = GetPathOption();
                    ok = tool.Verify(path, out var data);
                    if (ok)
                    {
                        // The icon fields are overwritten on the verified metadata object itself
                        // before serialization, so the printed output shows shortened icons.
                        var plugin = data.ZalbevanPluginMetadata;
                        plugin.Icon16x16 = GetExtract(plugin.Icon16x16);
                        plugin.Icon32x32 = GetExtract(plugin.Icon32x32);
                        plugin.Icon48x48 = GetExtract(plugin.Icon48x48);
                        plugin.Icon256x256 = GetExtract(plugin.Icon256x256);
                        Console.WriteLine(plugin.SerializeAnyObject());
                    }
                    break;
                }
                case "y":
                case "yaml":
                {
                    var path = GetPathOption();
                    ok = tool.Verify(path, out var data);
                    if (ok) { Console.WriteLine(data.MetadataYamlString); }
                    break;
                }
                // This command has no one-letter alias and no entry in the help text.
                case "u2":
                {
                    var path = this.GetRequiredOptionValue("path");
                    ok = tool.CallUninstallMethod(path);
                    break;
                }
                // An unknown command returns the help exit code without printing the timing line.
                default: return this.Help();
            }

            // Milliseconds become seconds with one decimal, for example 2340 ms gives 2.34,
            // printed as 2.3 by the N1 format.
            Console.WriteLine($"Operation {(ok ? "succeeded" : "failed")} in {(time.TotalMilliseconds / 1000.0d):N1} seconds");

            // A failed operation gives exit code 2 and a successful one gives 0.
            if (!ok) { return 2; }
            return 0;
        }

        protected override int Help()
        {
            Console.WriteLine();
            Console.WriteLine("Usage:");
            Console.WriteLine("    EvleRa <command> [options]");
            Console.WriteLine();
            Console.WriteLine("Tool for managing Zalbevan plugins");
            Console.WriteLine();
            Console.WriteLine("Commands:");
            Console.WriteLine("    generate     Generate plugin skeleton");
            Console.WriteLine("    pack         Create plugin package");
            Console.WriteLine("    verify       Verify plugin package");
            Console.WriteLine("    metadata     Show plugin metadata");
            Console.WriteLine("    install      Install plugin");
            Console.WriteLine("    uninstall    Uninstall plugin");
            Console.WriteLine();
            // The examples are built with the platform's separator so the sample paths match the
            // running OS.
            var ds = Path.DirectorySeparatorChar;
            Console.WriteLine("Examples:");
            Console.WriteLine("    EvleRa generate -name=Example");
            Console.WriteLine($"    EvleRa pack -input=.{ds}ExamplePlugin{ds}bin{ds}Release{ds} -output=.{ds}Example.lplug4");
            Console.WriteLine($"    EvleRa verify -path=.{ds}Example.lplug4");
            Console.WriteLine($"    EvleRa metadata -path=.{ds}Example.lplug4");
            Console.WriteLine($"    EvleRa install -path=.{ds}Example.lplug4");
            Console.WriteLine($"    EvleRa uninstall -name=Example");
            // The base help output is printed after these lines, and its return value becomes the
            // exit code.
            return base.Help();
        }
    }
}
