namespace Zalbevan.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    using Newtonsoft.Json.Linq;

    using Xunit;

    using Zalbevan.EvleRa;

    /// <summary>
    /// The EvleRa commands that need no service: generate, pack, verify (with yaml), metadata, u2; install when no
    /// service runs; and the command line's help and missing-option exits.
    /// </summary>
    public class EvleRaTests
    {
        /// <summary>
        /// Packs the example plugin with EvleRabox.Pack into a new folder, then edits the package: its
        /// metadata YAML through <paramref name="editYaml"/>, and removes the named entries.
        /// </summary>
        internal static String MakeExamplePackage(Func<String, String> editYaml = null, params String[] removedEntries)
        {
            var packagePath = Path.Combine(TestPaths.NewTemporaryDirectory(), "Example.lplug4");
            var tool = new EvleRabox();
            Assert.True(tool.Pack(TestPaths.ExamplePackageDirectory, packagePath), tool.GetLastErrorMessage());

            using var zip = ZipFile.Open(packagePath, ZipArchiveMode.Update);
            if (editYaml != null)
            {
                var entry = zip.GetEntry("metadata/PluginMetadata.yaml");
                String yaml;
                using (var reader = new StreamReader(entry.Open()))
                {
                    yaml = reader.ReadToEnd();
                }

                entry.Delete();
                using var writer = new StreamWriter(zip.CreateEntry("metadata/PluginMetadata.yaml").Open());
                writer.Write(editYaml(yaml));
            }

            foreach (var removedEntry in removedEntries)
            {
                zip.GetEntry(removedEntry).Delete();
            }

            return packagePath;
        }

        /// <summary>
        /// Runs the built EvleRa as a user would: ConsoleApplication ends the process for help and missing
        /// options, so these paths can't run in the test process.
        /// </summary>
        internal static (Int32 ExitCode, String Output) RunEvleRa(String workingDirectory, String tempDirectory, params String[] args)
        {
            var startInfo = new ProcessStartInfo("dotnet") { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, UseShellExecute = false };
            startInfo.ArgumentList.Add(typeof(Application).Assembly.Location);
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }

            if (tempDirectory != null)
            {
                startInfo.Environment["TMPDIR"] = tempDirectory;
            }

            using var process = Process.Start(startInfo);
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60_000), "EvleRa did not end");
            return (process.ExitCode, output);
        }

        [Fact]
        public void HelpAndMissingOptionEndTheProgramWithTheirCodes()
        {
            var folder = TestPaths.NewTemporaryDirectory();

            var (helpCode, helpOutput) = RunEvleRa(folder, null, "frobnicate");
            Assert.Equal(1, helpCode);
            Assert.Contains("EvleRa <command> [options]", helpOutput);

            var (missingCode, missingOutput) = RunEvleRa(folder, null, "pack", "-input=" + folder);
            Assert.Equal(2, missingCode);
            Assert.Contains("missing command-line option 'output'", missingOutput);
        }

        [Fact]
        public void GenerateWritesTheSolutionWithItsNamesFilledIn()
        {
            var folder = TestPaths.NewTemporaryDirectory();

            var (exitCode, output) = RunEvleRa(folder, null, "generate", "-name=examplePlugin");
            Assert.True(exitCode == 0, output);

            var solution = Path.Combine(folder, "ExamplePlugin", "Example");
            var project = Path.Combine(solution, "ExamplePlugin");
            Assert.True(File.Exists(Path.Combine(project, "Resources", "Icons", "PluginIcon256x256.png")));
            Assert.Contains("public class ExamplePlugin : Plugin", File.ReadAllText(Path.Combine(project, "ExamplePlugin.cs")));
            Assert.Contains("public class ExampleApplication : ClientApplication", File.ReadAllText(Path.Combine(project, "ExampleApplication.cs")));
            Assert.Contains("<AssemblyName>ExamplePlugin</AssemblyName>", File.ReadAllText(Path.Combine(project, "ExamplePlugin.csproj")));

            // Every placeholder is filled but the other platform's switch, which stays as its off state.
            var otherPlatformSwitch = OperatingSystem.IsWindows() ? "${ZalbevanMacOnly}" : "${ZalbevanWindowsOnly}";
            var texts = new[] { "ExamplePlugin.sln", ".gitignore", "nuget.config", "ExamplePlugin/ExamplePlugin.csproj", "ExamplePlugin/ExamplePlugin.cs", "ExamplePlugin/ExampleApplication.cs", "ExamplePlugin/metadata/PluginMetadata.yaml" }
                .Select(file => File.ReadAllText(Path.Combine(solution, file)));
            Assert.All(texts, text => Assert.DoesNotContain("${Zalbevan", text.Replace(otherPlatformSwitch, "")));

            // The generated metadata is accepted by verify once the plugin is built beside it (here: the example's build).
            var yaml = File.ReadAllText(Path.Combine(project, "metadata", "PluginMetadata.yaml"));
            Assert.True(new EvleRabox().Verify(MakeExamplePackage(_ => yaml), out var data), "generated metadata fails verify");
            Assert.Equal("Example", data.PluginLibraryPackageMetadata.Name);

            var (againCode, againOutput) = RunEvleRa(folder, null, "generate", "-name=Example");
            Assert.Equal(2, againCode);
            Assert.Contains("existing Zalbevan plugin solution directory", againOutput);
        }

        [Fact]
        public void NameCheckTakesLettersDigitsAndUnderscoresAfterALetter()
        {
            Assert.True(LibraryPackageMetadata.VerifyName("example_2"));
            Assert.False(LibraryPackageMetadata.VerifyName("2example"));
            Assert.False(LibraryPackageMetadata.VerifyName(null));

            var tool = new EvleRabox();
            Assert.False(tool.Generate("my-plugin"));
            Assert.Contains("Invalid name", tool.GetLastErrorMessage());
        }

        [Fact]
        public void PackZipsTheFolderWithoutTheForbiddenFilesAtAnyDepth()
        {
            var input = TestPaths.NewTemporaryDirectory();
            foreach (var file in Directory.GetFiles(TestPaths.ExamplePackageDirectory, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(input, Path.GetRelativePath(TestPaths.ExamplePackageDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            File.WriteAllText(Path.Combine(input, "System.Buffers.dll"), "");
            File.WriteAllText(Path.Combine(input, "win", "ExamplePlugin.pdb"), "");
            File.WriteAllText(Path.Combine(input, "mac", "ExamplePlugin.deps.json"), "{}");

            var packagePath = Path.Combine(TestPaths.NewTemporaryDirectory(), "Example.lplug4");
            Assert.True(new EvleRabox().Pack(input, packagePath));

            using var zip = ZipFile.OpenRead(packagePath);
            var entries = zip.Entries.Select(entry => entry.FullName.Replace('\\', '/')).ToArray();
            Assert.Contains("metadata/PluginMetadata.yaml", entries);
            Assert.Contains("win/ExamplePlugin.dll", entries);
            Assert.Contains("mac/ExamplePlugin.dll", entries);
            Assert.DoesNotContain("System.Buffers.dll", entries);
            Assert.DoesNotContain(entries, entry => entry.EndsWith(".pdb") || entry.EndsWith(".deps.json"));
        }

        [Fact]
        public void VerifyAcceptsTheExamplePackageAndKeepsItsYaml()
        {
            var tool = new EvleRabox();

            Assert.True(tool.Verify(MakeExamplePackage(), out var data), tool.GetLastErrorMessage());
            Assert.Equal("Example", data.PluginLibraryPackageMetadata.Name);
            Assert.True(data.ZalbevanPluginMetadata.IsWindowsSupported);
            Assert.True(data.ZalbevanPluginMetadata.IsMacSupported);
            Assert.False(data.ZalbevanPluginMetadata.IsUniversalPlugin);
            Assert.NotNull(data.ZalbevanPluginMetadata.Icon256x256);
            // The yaml command prints the metadata text as the package holds it.
            Assert.Equal(File.ReadAllText(Path.Combine(TestPaths.ExamplePackageDirectory, "metadata", "PluginMetadata.yaml")), data.MetadataYamlString);
        }

        [Fact]
        public void MetadataPrintsTheVerifiedMetadataAsJsonWithShortIcons()
        {
            var packagePath = MakeExamplePackage();

            var (exitCode, output) = RunEvleRa(Path.GetDirectoryName(packagePath), null, "metadata", "-path=Example.lplug4");

            Assert.True(exitCode == 0, output);
            var json = JObject.Parse(output.Split('\n').Single(line => line.StartsWith("{")));
            Assert.Equal("Example", json.Value<String>("name"));
            Assert.Equal(16, Convert.FromBase64String(json.Value<String>("icon256x256")).Length);
        }

        [Fact]
        public void U2CallsThePluginsUninstallAndFailsWithoutAPluginClass()
        {
            var tool = new EvleRabox();

            Assert.True(tool.CallUninstallMethod(ExamplePluginRun.DllPath), tool.GetLastErrorMessage());

            Assert.False(tool.CallUninstallMethod(typeof(EvleRabox).Assembly.Location));
            Assert.Contains("Plugin class not found", tool.GetLastErrorMessage());
        }

        [Fact]
        public void InstallWithoutTheServiceFailsToConnect()
        {
            var packagePath = MakeExamplePackage();

            // EvleRa gets a temporary folder of its own, where no service's pipe is, so no host running on this machine is reached.
            var (exitCode, output) = RunEvleRa(Path.GetDirectoryName(packagePath), TestPaths.NewTemporaryDirectory(), "install", "-path=Example.lplug4");

            Assert.Equal(2, exitCode);
            Assert.Contains("Couldn't connect to the Zalbevan Configuration Utility", output);
        }
    }
}
