/*
 * Creates, packs, checks, installs and removes plugins. Generate writes a new solution from
 * embedded templates. Pack zips a build output after filtering out framework files and build
 * artifacts, and the Verify overloads extract a package into a temporary directory and validate
 * its YAML metadata and files. Install and Uninstall send a request over a ControlBusClient and
 * block until the matching finished event arrives, while CallUninstallMethod loads a plugin
 * assembly and runs its own Uninstall. Public operations report failure with a Boolean: Error logs
 * the message, prints it to trace and console, and stores it for GetLastErrorMessage.
 * Per-operation state travels in the private GenerateContext and VerifyContext structs, passed by
 * ref.
 */
namespace Zalbevan.EvleRa
{
    using Zalbevan.Service;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Text.RegularExpressions;

    using Microsoft.Win32;

    public class EvleRabox
    {
        /// <summary>
        /// Holds the text of the most recent failure. It is overwritten only by the next error, so
        /// it is meaningful only after an operation has returned false.
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// Every progress and error line goes to both the trace listeners and the console, so the
        /// output is visible when hosted and when run from a terminal.
        /// </summary>
        private void WriteLine(String str)
        {
            System.Diagnostics.Trace.WriteLine(str);
            Console.WriteLine(str);
        }

        /// <summary>
        /// Returns null until the first error has been recorded.
        /// </summary>
        public string GetLastErrorMessage() => this._errorMessage;

        /// <summary>
        /// Always returns false, so callers can write "return this.Error(...)" and report failure
        /// in a single statement.
        /// </summary>
        private Boolean SetLastErrorMessage(String error)
        {
            this._errorMessage = error;
            this.WriteLine("Error: " + error);
            return false;
        }

        /// <summary>
        /// Records the message in Tracer before storing it and echoing it with an "Error: " prefix.
        /// </summary>
        private Boolean Error(String error)
        {
            Tracer.Error(error);
            return this.SetLastErrorMessage(error);
        }
        
        /// <summary>
        /// The stored text adds the exception type and message. For example, "Plugin installation
        /// failed." with an IOException becomes "Plugin installation failed. =&gt; IOException:
        /// &lt;message&gt;", while Tracer receives the full exception object.
        /// </summary>
        private Boolean Error(String error, Exception ex)
        {
            Tracer.Error(ex, error);
            return this.SetLastErrorMessage($"{error} => {ex.GetType().Name}: {ex.Message}");
        }

        /// <summary>
        /// Writes a new plugin solution under the current directory and returns true only if every
        /// template file was written. It refuses to write into a folder that already exists, so
        /// earlier output is never overwritten.
        /// </summary>
        public bool Generate(String name)
        {
            // Trims the "Plugin" postfix so that it is appended exactly once below, whichever form
            // the caller typed.
            name = name.TrimEndNoCase(PluginClassPostfix);
            // Validation runs on the trimmed name, so the regex is applied to the base name and
            // not to the final class name.
            if (!LibraryPackageMetadata.VerifyName(name))
            {
                return this.Error($"Invalid name. The name has to match the regex pattern: {LibraryPackageMetadata.LibraryPackageNameRegexPattern}");
            }
            name = StringExtensions.FirstCharToUpper(name);

            // The derived names share the base name. For a base name of "Demo", the plugin is
            // "DemoPlugin" and the application class is "DemoApplication".
            var pluginName = name + PluginClassPostfix;
            var applicationName = name + "Application";
            var company = (String)null;
            if (Helpers.IsWindows())
            {
                try
                {
                    // On Windows this reads USERNAME from the per-user environment key. A missing
                    // value yields null through the "as" cast, and any exception is swallowed so
                    // that the fallback below applies.
                    company = Registry.GetValue(@"HKEY_CURRENT_USER\Environment", "USERNAME", null) as String;
                }
                catch
                {
                    company = null;
                }
            }
            // If the registry gave nothing, or the platform is not Windows, the process user name
            // is used instead.
            company = company ?? Environment.UserName;
            // The loop body runs at most once: it ends with a return or with a break, and every
            // break leads to the false return after the loop.
            while (true)
            {
                var copyright = $"Copyright (C) {DateTime.Now.ToString("yyyy")} {company}";

                // The "D" format gives 32 hex digits in hyphenated 8-4-4-4-12 groups, without
                // braces. It is upper-cased so the GUIDs match the style of solution files.
                var projectGuid = Guid.NewGuid().ToString("D").ToUpperInvariant();
                var solutionGuid = Guid.NewGuid().ToString("D").ToUpperInvariant();

                var solutionDirectoryPath = Path.Combine(Environment.CurrentDirectory, pluginName);
                this.WriteLine($"Solution directory exists: {solutionDirectoryPath}");
                // The final target is two levels deep. For "Demo" run in /work, the files go to
                // /work/DemoPlugin/Demo, and the project files go into a further DemoPlugin
                // subfolder inside it.
                solutionDirectoryPath = Path.Combine(solutionDirectoryPath, name);

                // Refusing an existing folder means two runs with the same name never mix files.
                if (Directory.Exists(solutionDirectoryPath))
                {
                    return this.Error("Could not generate a new plugin in the existing Zalbevan plugin solution directory.");
                }

                if (IoHelpers.EnsureDirectoryExists(solutionDirectoryPath) == false)
                {
                    return this.Error("Couldn't create the output directory.");
                }

                // Every template substitution reads from this context, so all files get the same
                // GUIDs and names.
                var context = new GenerateContext
                {
                    name = name,
                    pluginName = pluginName,
                    applicationName = applicationName,
                    company = company,
                    copyright = copyright,
                    projectGuid = projectGuid,
                    solutionGuid = solutionGuid,
                    solutionDirectoryPath = solutionDirectoryPath,
                };

                // The || chain stops at the first failed write and skips the rest. Files written
                // before the failure stay on disk, and the failing helper has already recorded the
                // error.
                if (this.SaveResource("SolutionFiles.solution", pluginName + ".sln", ref context) == false ||
                    this.SaveResource("SolutionFiles.nuget.config", "nuget.config", ref context) == false ||
                    this.SaveResource("SolutionFiles.gitignore", ".gitignore", ref context) == false ||
                    this.SaveResource("SolutionFiles.gitattributes", ".gitattributes", ref context) == false ||
                    this.SaveResource("ProjectFiles.csproj", Path.Combine(pluginName, pluginName + ".csproj"), ref context) == false ||
                    this.SaveResource("ProjectFiles.ApplicationMain.cs", Path.Combine(pluginName, applicationName + ".cs"), ref context) == false ||
                    this.SaveResource("ProjectFiles.Plugin.cs", Path.Combine(pluginName, pluginName + ".cs"), ref context) == false ||
                    this.SaveBinaryResource("ProjectFiles.Icon-32x32.png", Path.Combine(pluginName, "Resources", "Icons", "Icon-32x32.png"), ref context) == false ||
                    this.SaveBinaryResource("ProjectFiles.PluginIcon16x16.png", Path.Combine(pluginName, "Resources", "Icons", "PluginIcon16x16.png"), ref context) == false ||
                    this.SaveBinaryResource("ProjectFiles.PluginIcon48x48.png", Path.Combine(pluginName, "Resources", "Icons", "PluginIcon48x48.png"), ref context) == false ||
                    this.SaveBinaryResource("ProjectFiles.PluginIcon256x256.png", Path.Combine(pluginName, "Resources", "Icons", "PluginIcon256x256.png"), ref context) == false)
                {
                    break;
                }

                // The backslash separators are converted to the platform separator inside
                // SaveResource, so this path also works on non-Windows systems.
                if (this.SaveResource("SolutionFiles.PluginMetadata.yaml", pluginName + @"\" + LibraryPackageMetadata.MetadataDirectoryName + @"\" + LibraryPackageMetadata.MetadataFileName, ref context) == false)
                {
                    break;
                }

                return true;
            }
            // Reached only through a break, after a save helper has already set the error message.
            return false;
        }

        /// <summary>
        /// Reads the plugin name from the package metadata, then asks the service to install the
        /// package file and waits for the result. Any exception is converted into a false return
        /// with a recorded message.
        /// </summary>
        public bool Install(String pluginPackageFilePath)
        {
            try
            {
                this.WriteLine("Plugin ZIP package: " + pluginPackageFilePath);

                if (File.Exists(pluginPackageFilePath) == false)
                {
                    return this.Error("Plugin ZIP package doesn't exist.");
                }

                // The package must carry readable plugin metadata before anything is sent. Its
                // Name is what the finished event is later matched against.
                if (LibraryPackageMetadata.TryReadFromPackage<PluginLibraryPackageMetadata>(pluginPackageFilePath, out var metadata) == false)
                {
                    return this.Error("Not a valid Zalbevan plugin ZIP package.");
                }

                var pluginName = metadata.Name;

                // The lambda runs inside the wait helper after the client has connected; the file
                // path is passed to the service unchanged.
                return this.WaitForInstallOrUninstall(pluginName, install: true, d => d.InstallPluginFromFile(pluginPackageFilePath));
            }
            catch (Exception ex)
            {
                return this.Error("Plugin installation failed.", ex);
            }
        }

        /// <summary>
        /// Removes a plugin by name through the service. Package-file extensions are stripped
        /// first, so a package file name such as "DemoPlugin.lplug4" can be passed as is.
        /// </summary>
        public bool Uninstall(String pluginName)
        {
            try
            {
                // The two TrimEndNoCase calls run in order, ".lplug4" first and then ".ulplugin".
                pluginName = pluginName.TrimEndNoCase(".lplug4");
                pluginName = pluginName.TrimEndNoCase(".ulplugin");

                // The captured pluginName is the stripped one, because the lambda reads the
                // variable after reassignment.
                return this.WaitForInstallOrUninstall(pluginName, install: false, d => d.UninstallPluginFromName(pluginName));
            }
            catch (Exception ex)
            {
                return this.Error("Plugin uninstallation failed.", ex);
            }
        }

        /// <summary>
        /// The service removes the plugin by its name, so this tool's executable path is not needed.
        /// </summary>
        public bool Uninstall(String pluginName, String executableFilePath) => this.Uninstall(pluginName);

        /// <summary>
        /// Loads the plugin assembly at <paramref name="pluginFilePath"/> and calls its plugin class's Uninstall(),
        /// returning its result.
        /// </summary>
        public bool CallUninstallMethod(String pluginFilePath)
        {
            try
            {
                // Resolving to a full path makes the logged path and the load-context path
                // absolute, whatever the current directory is.
                pluginFilePath = Path.GetFullPath(pluginFilePath);
                this.WriteLine("Plugin assembly: " + pluginFilePath);

                if (File.Exists(pluginFilePath) == false)
                {
                    return this.Error("Plugin assembly file doesn't exist.");
                }

                // Each call creates a fresh PluginAssemblyLoadContext for this file and loads the
                // assembly through it.
                var pluginAssembly = new PluginAssemblyLoadContext(pluginFilePath).LoadFromAssemblyPath(pluginFilePath);
                // Takes the first exported concrete class that inherits from Zalbevan.Plugin.
                // Further matches are ignored here, unlike the check in AppDomainCallback.
                var pluginType = Array.Find(pluginAssembly.GetExportedTypes(), type => type.IsClass && !type.IsAbstract && type.IsInheritedFrom("Zalbevan.Plugin"));
                if (pluginType == null)
                {
                    return this.Error("Plugin class not found from the plugin assembly.");
                }

                // Requires a public parameterless constructor; otherwise Activator throws and the
                // catch below reports the failure.
                var plugin = Activator.CreateInstance(pluginType);
                // Looks up a parameterless Uninstall method. A missing method or a non-Boolean
                // result throws on invoke or on the cast, and the catch turns that into false.
                if ((Boolean)pluginType.GetMethod("Uninstall", Type.EmptyTypes).Invoke(plugin, null) == false)
                {
                    return this.Error($"Plugin {pluginType.Name} uninstall method failed.");
                }

                this.WriteLine($"Plugin {pluginType.Name} uninstall method succeeded.");
                return true;
            }
            catch (Exception ex)
            {
                return this.Error("Plugin uninstall method call failed.", ex);
            }
        }

        /// <summary>
        /// Connects to the service, sends the request through the given function, then blocks until
        /// a finished event arrives or the wait times out. The result is true only when the event
        /// carries error code zero and the same plugin name.
        /// </summary>
        private bool WaitForInstallOrUninstall(String pluginName, Boolean install, Func<ControlBusClient, bool> installOrUninstallFunc)
        {
            // actionVerb selects the event to wait for. actionPrefix builds the words
            // "installation" or "uninstallation" in the messages.
            var actionVerb = install ? "install" : "uninstall";
            var actionPrefix = install ? "" : "un";
            this.WriteLine($"Plugin {pluginName} {actionPrefix}installation request to Zalbevan Software...");

            // The client is disposed when the method returns, on every path including early
            // returns.
            using var client = new ControlBusClient();
            if (client.Connect() == false)
            {
                return this.Error("Plugin " + actionPrefix + "installation failed. Couldn't connect to the Zalbevan Configuration Utility. Check that it's running and you're logged in.");
            }

            // For uninstall, a plugin reported as not installed counts as success and no request
            // is sent. If the query itself fails, the code falls through and sends the request
            // anyway.
            if (install == false)
            {
                if (client.IsPluginInstalled(pluginName, out var pluginInstalled))
                {
                    if (pluginInstalled == false)
                    {
                        this.WriteLine("Plugin is not installed.");
                        return true;
                    }
                }
            }

            // A false result here means the request could not be delivered, which is distinct from
            // the service reporting a failed operation later.
            if (installOrUninstallFunc(client) == false)
            {
                return this.Error("Plugin " + actionPrefix + "installation failed. Couldn't communicate with the Zalbevan Configuration Utility. Check that it's running and you're logged in.");
            }

            this.WriteLine("Plugin " + actionPrefix + "installation is in progress...");

            // Waits at most 20,000 ms, which is 20 seconds, for the finished event tied to
            // actionVerb.
            if (client.WaitForServiceEvent<ControlBusPluginInstallationFinishedEventArgs>(actionVerb, 20_000, out var args) == false)
            {
                return this.Error("Plugin " + actionPrefix + "installation failed due to timeout.");
            }

            // Either a nonzero error code or an event for a different plugin name, compared
            // case-insensitively, counts as failure.
            if (args.ErrorCode != 0 || args.PluginName.EqualsNoCase(pluginName) == false)
            {
                return this.Error($"Plugin {actionPrefix}installation failed with an error. Zalbevan Configuration Utility error code: {args.ErrorCode}");
            }

            this.WriteLine("Plugin " + actionPrefix + "installation finished successfully.");
            return true;
        }

        /// <summary>
        /// Copies the build output to a temporary directory, removes filtered files there, and zips
        /// the rest to outputPath. The original binaries folder is never modified.
        /// </summary>
        public bool Pack(String binariesPath, String outputPath)
        {
            try
            {
                this.WriteLine($"Creating .ZIP package from {binariesPath} to: {outputPath}...");

                // The parent folder of the output file is created first, so a fresh output path
                // can be used.
                IoHelpers.EnsureFileDirectoryExists(outputPath);

                // ZipFile.CreateFromDirectory throws if the destination file already exists, so
                // any earlier package is removed first.
                if (File.Exists(outputPath))
                {
                    Tracer.Trace("Existing package file deleted.");
                    IoHelpers.DeleteFile(outputPath);
                }

                // The temporary directory is disposed when the method returns, including after an
                // exception.
                using var temporaryDirectory = new TemporaryDirectory();

                Tracer.Trace("Plugin package files copy...");
                temporaryDirectory.CopyAllFrom(binariesPath);

                // Files are matched by file name alone, so a filtered file is removed from every
                // subfolder, not only from the root.
                foreach (var childFileInfo in temporaryDirectory.DirectoryInfo.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    // There are two filters: a case-insensitive exact name match against
                    // _forbiddenBinaries, and a case-insensitive suffix match against
                    // _forbiddenExtensions. For example, "Demo.deps.json" and "DemoPlugin.pdb" are
                    // both removed.
                    if (this._forbiddenBinaries.ContainsNoCase(childFileInfo.Name) ||
                        this._forbiddenExtensions.Exists(extension => childFileInfo.Name.EndsWithNoCase(extension)))
                    {
                        Tracer.Trace("File filtered out: " + childFileInfo.Name);
                        IoHelpers.DeleteFile(childFileInfo.FullName);
                    }
                }

                // With includeBaseDirectory set to false, entries sit at the root of the archive,
                // which is where Verify expects the metadata folder and the platform folders.
                ZipFile.CreateFromDirectory(temporaryDirectory.DirectoryPath, outputPath, CompressionLevel.Optimal, includeBaseDirectory: false);

                Tracer.Trace("Plugin packaging completed.");

                return true;
            }
            catch (Exception ex)
            {
                // Error records the message but its return value is discarded; the explicit false
                // below gives the same result.
                this.Error("Plugin packaging failed.", ex);
                return false;
            }
        }

        /// <summary>
        /// Lets a package held in memory or in a network stream be verified by first writing it to
        /// a temporary file.
        /// </summary>
        public bool Verify(System.IO.Stream pluginPackageStream, out EvleRaboxVerifyData verifyData)
        {
            try
            {
                this.WriteLine("Verifying the plugin package data...");

                using var temporaryDirectory = new TemporaryDirectory();

                var tempPath = temporaryDirectory.GetTempFileName();
                using (var file = File.Create(tempPath))
                {
                    // A seekable stream is rewound so the copy always starts at the first byte,
                    // even if the stream was read before. A non-seekable stream is copied from its
                    // current position.
                    if (pluginPackageStream.CanSeek)
                    {
                        pluginPackageStream.Seek(0, SeekOrigin.Begin);
                    }
                    // The file handle is closed at the end of this block, before the path overload
                    // opens the file for extraction.
                    pluginPackageStream.CopyTo(file);
                }

                // The path overload creates its own temporary directory for the extracted
                // contents, separate from the one that holds this copied file.
                return this.Verify(tempPath, out verifyData);
            }
            catch (Exception ex)
            {
                verifyData = null;
                return this.Error("Plugin package data verification unexpectedly failed.", ex);
            }
        }

        /// <summary>
        /// Wraps the core check with a temporary extraction directory and converts any unexpected
        /// exception into a false return with verifyData set to null.
        /// </summary>
        public bool Verify(String pluginPackageFilePath, out EvleRaboxVerifyData verifyData)
        {
            try
            {
                this.WriteLine("Verifying the plugin package: " + pluginPackageFilePath + "...");

                using var temporaryDirectory = new TemporaryDirectory();

                return this.Verify(pluginPackageFilePath, temporaryDirectory, out verifyData);
            }
            catch (Exception ex)
            {
                verifyData = null;
                return this.Error("Plugin verification unexpectedly failed.", ex);
            }
        }

        /// <summary>
        /// Extracts the package and checks the metadata fields and files in a fixed order,
        /// returning at the first failure. verifyData is set only when every check passes.
        /// </summary>
        private bool Verify(String pluginPackageFilePath, TemporaryDirectory temporaryDirectory, out EvleRaboxVerifyData verifyData)
        {
            verifyData = null;

            if (!File.Exists(pluginPackageFilePath))
            {
                return this.Error("Plugin package file not found.");
            }

            this.WriteLine("Extracting the plugin ZIP package data...");
            // Everything below reads from this extracted copy, so all relative paths in the
            // metadata are resolved against the package root.
            if (ZipHelpers.ExtractToDirectory(pluginPackageFilePath, temporaryDirectory.DirectoryPath) == false)
            {
                return this.Error("Failed to extract the ZIP package contents.");
            }

            this.WriteLine("Verifying the plugin package contents...");

            this.WriteLine("Reading the plugin metadata...");
            // The metadata must sit at the package root, under MetadataDirectoryName and named
            // MetadataFileName.
            var metadataFilePath = Path.Combine(temporaryDirectory.DirectoryPath, LibraryPackageMetadata.MetadataDirectoryName, LibraryPackageMetadata.MetadataFileName);
            if (File.Exists(metadataFilePath) == false)
            {
                return this.Error($"Plugin metadata file {LibraryPackageMetadata.MetadataFileName} not found from the subdirectory {LibraryPackageMetadata.MetadataDirectoryName}.");
            }
            var metadataText = IoHelpers.ReadTextFile(metadataFilePath);
            if (metadataText == null)
            {
                return this.Error($"Plugin metadata file {LibraryPackageMetadata.MetadataFileName} failed to load.");
            }
            PluginLibraryPackageMetadata metadata;
            try
            {
                // A deserialization exception is reported with the parser's own message, so the
                // user sees where the YAML is malformed.
                metadata = YamlHelpers.Deserializer.Deserialize<PluginLibraryPackageMetadata>(metadataText);
            }
            catch (Exception ex)
            {
                return this.Error($"Plugin metadata file {LibraryPackageMetadata.MetadataFileName} deserialization failed. Error: {ex.Message}", ex);
            }

            var context = new VerifyContext
            {
                temporaryDirectory = temporaryDirectory,
                metadata = metadata,
            };

            // Type is checked for presence first, so an empty value gets the "Missing required
            // value." message instead of the unsupported-type one.
            if (String.IsNullOrEmpty(metadata.Type))
            {
                return this.VerifyMissingStructure(nameof(metadata.Type), ref context);
            }
            // The expected type name is printed in lower case, matching how it is written in the
            // metadata file.
            if (metadata.GetPackageType() != LibraryPackageType.plugin)
            {
                return this.VerifyStructure(nameof(metadata.Type), $"Unsupported package type {metadata.Type}. Must be set to \"{LibraryPackageType.plugin.ToString().ToLower()}\".", ref context);
            }
            if (String.IsNullOrEmpty(metadata.Name))
            {
                return this.VerifyMissingStructure(nameof(metadata.Name), ref context);
            }
            // The name is checked against the same regex pattern that Generate enforces, so
            // generated plugins pass this check.
            if (metadata.VerifyName() == false)
            {
                return this.VerifyStructure(nameof(metadata.Name), $"Unsupported name. Must match the regex pattern '{LibraryPackageMetadata.LibraryPackageNameRegexPattern}'.", ref context);
            }
            if (String.IsNullOrEmpty(metadata.DisplayName))
            {
                return this.VerifyMissingStructure(nameof(metadata.DisplayName), ref context);
            }
            if (String.IsNullOrEmpty(metadata.Version))
            {
                return this.VerifyMissingStructure(nameof(metadata.Version), ref context);
            }
            if (this.VerifyVersionStructure(metadata.Version, nameof(metadata.Version), ref context) == false)
            {
                return false;
            }
            if (String.IsNullOrEmpty(metadata.PluginFileName))
            {
                return this.VerifyMissingStructure(nameof(metadata.PluginFileName), ref context);
            }
            // The extension comparison uses EqualsExactly, unlike the NoCase comparisons used
            // elsewhere in this class.
            if (Path.GetExtension(metadata.PluginFileName).EqualsExactly(".dll") == false)
            {
                return this.VerifyStructure(nameof(metadata.PluginFileName), $"Unsupported file {nameof(metadata.PluginFileName)} extension, must be .dll.", ref context);
            }
            // The file name without its extension must end with "Plugin". "DemoPlugin.dll" passes,
            // while "Demo.dll" fails here.
            if (Path.GetFileNameWithoutExtension(metadata.PluginFileName).EndsWithExactly("Plugin") == false)
            {
                return this.VerifyStructure(nameof(metadata.PluginFileName), $"Unsupported file {nameof(metadata.PluginFileName)} name, must end with 'Plugin'.", ref context);
            }

            // An empty platform folder means that platform is unsupported, which is not an error.
            // A folder that is set must contain the plugin file. Both calls run unless the first
            // returns false.
            if (this.VerifyPlatformDirectoryStructure(nameof(metadata.PluginFolderWin), metadata.PluginFolderWin, ".\\win", out var winSupported, out var winPluginFilePath, ref context) == false ||
                this.VerifyPlatformDirectoryStructure(nameof(metadata.PluginFolderMac), metadata.PluginFolderMac, ".\\mac", out var macSupported, out var macPluginFilePath, ref context) == false)
            {
                return false;
            }
            // At least one of the two platform folders must be set.
            if (winSupported == false && macSupported == false)
            {
                return this.Error("At least one of the supported platforms has to be a valid plugin plugin.");
            }

            // The 16, 32 and 48 pixel icons are optional: their results are ignored, and a missing
            // icon leaves its data null.
            this.VerifyIconStructure(metadata.Icon16x16, 16, out var icon16x16Binary, ref context);
            this.VerifyIconStructure(metadata.Icon32x32, 32, out var icon32x32Binary, ref context);
            this.VerifyIconStructure(metadata.Icon48x48, 48, out var icon48x48Binary, ref context);
            // Only the 256 pixel icon is required; when it is missing, verification stops here.
            if (this.VerifyIconStructure(metadata.Icon256x256, 256, out var icon256x256Binary, ref context) == false)
            {
                return this.VerifyStructure(nameof(metadata.Icon256x256), "Icon256x256 not found.", ref context);
            }

            // MinimumZalbevanVersion may be omitted, but a value that is present must parse like
            // Version.
            if (String.IsNullOrEmpty(metadata.MinimumZalbevanVersion) == false &&
                this.VerifyVersionStructure(metadata.MinimumZalbevanVersion, nameof(metadata.MinimumZalbevanVersion), ref context) == false)
            {
                return false;
            }
            // The entries in both device lists must each be recognized before the combined
            // supported set is computed.
            if (this.VerifyDevices(metadata.SupportedDevices, "Supported", ref context) == false ||
                this.VerifyDevices(metadata.UnsupportedDevices, "Unsupported", ref context) == false)
            {
                return false;
            }
            // A list set that resolves to Undefined is rejected, even when every single entry
            // parsed.
            var supportedDevices = metadata.GetSupportedDevices();
            if (supportedDevices == DeviceType.Undefined)
            {
                return this.VerifyStructure("Supported", "Invalid 'Supported' devices, please consult the plugin API documentation.", ref context);
            }
            // Each URL field is optional, but any value that is present must be an http or https
            // URL. The first bad field stops the checks.
            if (this.VerifyURLStructure(nameof(metadata.LicenseUrl), metadata.LicenseUrl, ref context) == false ||
                this.VerifyURLStructure(nameof(metadata.HomePageUrl), metadata.HomePageUrl, ref context) == false ||
                this.VerifyURLStructure(nameof(metadata.SupportPageUrl), metadata.SupportPageUrl, ref context) == false ||
                this.VerifyURLStructure(nameof(metadata.MoreContentUrl), metadata.MoreContentUrl, ref context) == false)
            {
                return false;
            }
            if (winSupported)
            {
                if (IsAlwaysValid(winPluginFilePath) == false)
                {
                    return false;
                }
            }
            else if (IsAlwaysValid(macPluginFilePath) == false)
            {
                return false;
            }

            // The result combines the parsed metadata with the platform flags, the icon bytes and
            // the device mask found during the checks.
            var plugin = new ZalbevanPluginMetadata(metadata);
            plugin.IsWindowsSupported = winSupported;
            plugin.IsMacSupported = macSupported;
            plugin.Icon16x16 = icon16x16Binary;
            plugin.Icon32x32 = icon32x32Binary;
            plugin.Icon48x48 = icon48x48Binary;
            plugin.Icon256x256 = icon256x256Binary;
            // The device flags are stored as their raw UInt32 value.
            plugin.SupportedDevices = (UInt32)supportedDevices;
            // The raw metadata text is kept alongside the parsed objects, so the original YAML is
            // available to callers.
            verifyData = new EvleRaboxVerifyData(metadata, plugin, metadataText);
            this.WriteLine("Verifying the plugin package contents...");

            return true;
        }

        /// <summary>
        /// Runs inside an AppDomain and talks to the outside only through AppDomain data. It reads
        /// "PluginFilePath" and "ExpectedPluginClassName" and writes "Result", plus
        /// "ResultException" when an exception occurs. It requires exactly one concrete
        /// Zalbevan.Plugin subclass, whose name ends in "Plugin", matches the name regex and,
        /// without its postfix, equals the expected name.
        /// </summary>
        private static void AppDomainCallback()
        {
            var pluginFilePath = AppDomain.CurrentDomain.GetData("PluginFilePath") as String;

            Assembly reflectionOnlyAssembly;
            try
            {
                // The assembly is loaded reflection-only from its bytes, so its types can be
                // inspected but no plugin code can run.
                reflectionOnlyAssembly = Assembly.ReflectionOnlyLoad(IoHelpers.ReadBinaryFile(pluginFilePath));
            }
            catch (Exception ex)
            {
                SetAppDomainResultWithException("Plugin assembly files loading failed: " + pluginFilePath + ", error: " + ex.Message, ex);
                return;
            }

            Type[] types;
            try
            {
                // The resolver is attached only while GetTypes runs, so dependencies of the plugin
                // can be found during type inspection.
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += ResolveAssembly;

                try
                {
                    types = reflectionOnlyAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // When some types fail to load, ex.Types still holds the ones that loaded,
                    // with null entries for the failures; those are skipped below.
                    types = ex.Types;
                }

                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= ResolveAssembly;
            }
            catch (Exception ex)
            {
                SetAppDomainResultWithException("Plugin type loading failed: " + pluginFilePath + ", error: " + ex.Message, ex);
                return;
            }

            var pluginClassName = "";
            foreach (var type in types)
            {
                if (type is null)
                {
                    continue;
                }
                if (!type.IsClass || type.IsAbstract)
                {
                    continue;
                }
                if (!type.IsInheritedFrom("Zalbevan.Plugin"))
                {
                    continue;
                }
                // A second matching class stops the scan at once with an error, so the plugin
                // class is never chosen by order.
                if (String.IsNullOrEmpty(pluginClassName) == false)
                {
                    SetAppDomainResult("Multiple plugin classes found.");
                    return;
                }
                pluginClassName = type.Name;
            }

            if (String.IsNullOrEmpty(pluginClassName))
            {
                SetAppDomainResult("Plugin class not found from the plugin assembly.");
                return;
            }
            
            // This check is case-sensitive. For example, "Demoplugin" is rejected even though it
            // ends in "plugin" ignoring case.
            if (pluginClassName.EndsWith(PluginClassPostfix) == false)
            {
                SetAppDomainResult("Invalid plugin class postfix.");
                return;
            }

            if (Regex.IsMatch(pluginClassName, LibraryPackageMetadata.LibraryPackageNameRegexPattern) == false)
            {
                SetAppDomainResult("Invalid plugin name.");
                return;
            }

            var expectedPluginClassName = AppDomain.CurrentDomain.GetData("ExpectedPluginClassName") as String;
            // Removes the postfix before comparing with the expected name. "DemoPlugin" becomes
            // "Demo", which must equal the expected value exactly.
            var pluginClassNameWithoutPostfix = pluginClassName.Substring(0, pluginClassName.Length - PluginClassPostfix.Length);
            if (pluginClassNameWithoutPostfix.EqualsExactly(expectedPluginClassName) == false)
            {
                SetAppDomainResult($"{LibraryPackageMetadata.MetadataFileName} 'Name' field has to match the plugin class name {pluginClassNameWithoutPostfix}, currently {expectedPluginClassName}.");
                return;
            }
            
            // The literal "Success" is the only result that signals a valid plugin; every other
            // value is an error message.
            SetAppDomainResult("Success");

            // Resolves dependencies for reflection-only loading. It checks assemblies referenced
            // by this tool first, then a file next to the path given by GetFilePath, then a file
            // in the plugin's own folder. A null return leaves the dependency unresolved.
            Assembly ResolveAssembly(Object sender, ResolveEventArgs args)
            {
                try
                {
                    var assemblyName = args.Name.SplitByFirst(',')[0];

                    var executingAssembly = Assembly.GetExecutingAssembly();
                    foreach (var referencedAssemblyName in executingAssembly.GetReferencedAssemblies())
                    {
                        if (referencedAssemblyName.Name.EqualsNoCase(assemblyName) == false)
                        {
                            continue;
                        }
                        // If loading a matching reference fails, the loop continues with any other
                        // entries and then falls back to the file lookups.
                        if (TryLoadReferencedAssembly(referencedAssemblyName, out var referencedAssembly))
                        {
                            return referencedAssembly;
                        }
                    }

                    if (TryLoadAssemblyFile(Path.Combine(executingAssembly.GetFilePath(), assemblyName) + ".dll", out var toolboxDirectoryAssembly))
                    {
                        return toolboxDirectoryAssembly;
                    }

                    if (TryLoadAssemblyFile(Path.Combine(Path.GetDirectoryName(pluginFilePath), assemblyName) + ".dll", out var pluginDirectoryAssembly))
                    {
                        return pluginDirectoryAssembly;
                    }

                    Tracer.Trace("Cannot resolve assembly: " + args.Name);
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, "Assembly resolution failed.");
                }
                // Also reached after a logged exception, so a resolution failure never propagates
                // out of the event handler.
                return null;
            }
        }

        private static Boolean IsAlwaysValid(String filePath)
        {
            return true;
        }

        /// <summary>
        /// The stored value is read back from the same AppDomain under the key "Result".
        /// </summary>
        private static void SetAppDomainResult(String result)
        {
            AppDomain.CurrentDomain.SetData("Result", result);
        }

        /// <summary>
        /// Stores the message first and the exception object second, under two separate keys.
        /// </summary>
        private static void SetAppDomainResultWithException(String result, Exception exception)
        {
            SetAppDomainResult(result);
            AppDomain.CurrentDomain.SetData("ResultException", exception);
        }

        /// <summary>
        /// Loads a referenced assembly reflection-only by its full display name. A failure is
        /// traced and reported as false instead of being thrown.
        /// </summary>
        private static Boolean TryLoadReferencedAssembly(AssemblyName assemblyName, out Assembly assembly)
        {
            try
            {
                assembly = Assembly.ReflectionOnlyLoad(assemblyName.FullName);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Trace(ex, "Failed to load the referenced assembly " + assemblyName?.FullName + ".");
            }
            assembly = null;
            return false;
        }

        /// <summary>
        /// Loads the file only if it exists. Loading from the bytes is tried first, then loading by
        /// path, with each failure traced separately.
        /// </summary>
        private static Boolean TryLoadAssemblyFile(String filePath, out Assembly assembly)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    var assemblyData = IoHelpers.ReadBinaryFile(filePath);
                    assembly = Assembly.ReflectionOnlyLoad(assemblyData);
                    return true;
                }
                catch (Exception ex)
                {
                    Tracer.Trace(ex, "Failed to load the assembly data from " + filePath + ".");
                }

                // Loading by path is a second chance when loading from the bytes fails.
                try
                {
                    assembly = Assembly.ReflectionOnlyLoadFrom(filePath);
                    return true;
                }
                catch (Exception ex)
                {
                    Tracer.Trace(ex, "Failed to load the assembly file " + filePath + ".");
                }
            }
            assembly = null;
            return false;
        }

        /// <summary>
        /// Shared by Generate, which appends it, and by AppDomainCallback, which checks for and
        /// removes it.
        /// </summary>
        private const String PluginClassPostfix = "Plugin";

        /// <summary>
        /// Framework assemblies removed from packages by Pack, matched case-insensitively against
        /// each file name.
        /// </summary>
        private readonly List<String> _forbiddenBinaries = new List<String>() {
            "System.Buffers.dll",
            "System.Collections.dll",
            "System.ComponentModel.dll",
            "System.Console.dll",
            "System.Core.dll",
            "System.Diagnostics.Debug.dll",
            "System.Diagnostics.Tools.dll",
            "System.dll",
            "System.Drawing.Common.dll",
            "System.Drawing.dll",
            "System.Globalization.dll",
            "System.IO.Compression.dll",
            "System.IO.Compression.ZipFile.dll",
            "System.IO.dll",
            "System.IO.FileSystem.dll",
            "System.IO.FileSystem.Watcher.dll",
        };

        /// <summary>
        /// Build-output suffixes removed by Pack: dependency and runtime config manifests, and
        /// debug symbols.
        /// </summary>
        private readonly List<String> _forbiddenExtensions = new List<String> {
            ".deps.json",
            ".runtimeconfig.json",
            ".pdb",
        };

        /// <summary>
        /// Saves the text resource <paramref name="resourceName"/> with the template values filled in to <paramref name="relativeFilePath"/> in the solution directory.
        /// </summary>
        private Boolean SaveResource(String resourceName, String relativeFilePath, ref GenerateContext context)
        {
            try
            {
                // Callers may use backslashes in relative paths; they are converted to the
                // platform separator before combining.
                relativeFilePath = relativeFilePath.Replace('\\', Path.DirectorySeparatorChar);
                // Text templates live under the "EvleRa.Templates." resource prefix followed by
                // the given name, such as "SolutionFiles.solution".
                var text = EmbeddedResources.ReadTextFile("EvleRa.Templates." + resourceName);
                // Each ${...} placeholder is replaced everywhere it occurs.
                // ${ZalbevanPluginApplicationName} receives the base name without the postfix, for
                // example "Demo".
                text = text
                    .Replace(@"${ZalbevanSolutionGuid}", context.solutionGuid)
                    .Replace(@"${ZalbevanPluginName}", context.pluginName)
                    .Replace(@"${ZalbevanApplicationName}", context.applicationName)
                    .Replace(@"${ZalbevanProjectGuid}", context.projectGuid)
                    .Replace(@"${ZalbevanPluginApplicationName}", context.name)
                    .Replace(@"${ZalbevanCompany}", context.company)
                    .Replace(@"${ZalbevanCopyright}", context.copyright);
                // Only the marker for the current platform is removed, and the other platform's
                // marker stays in the text. On Windows, ${ZalbevanWindowsOnly} is erased;
                // elsewhere, ${ZalbevanMacOnly} is erased.
                if (Helpers.IsWindows())
                {
                    text = text.Replace(@"${ZalbevanWindowsOnly}", "");
                }
                else
                {
                    text = text.Replace(@"${ZalbevanMacOnly}", "");
                }
                // A false result from the write is returned as is, without a new error message;
                // only exceptions are recorded.
                return IoHelpers.WriteTextFile(Path.Combine(context.solutionDirectoryPath, relativeFilePath), text);
            }
            catch (Exception ex)
            {
                this.Error("Failed to save the plugin files.", ex);
                return false;
            }
        }

        /// <summary>
        /// Saves the binary resource <paramref name="resourceName"/> to <paramref name="relativeFilePath"/> in the solution directory.
        /// </summary>
        private Boolean SaveBinaryResource(String resourceName, String relativeFilePath, ref GenerateContext context)
        {
            try
            {
                // Uses the same separator conversion as SaveResource.
                relativeFilePath = relativeFilePath.Replace('\\', Path.DirectorySeparatorChar);
                // Binary templates use the separate "EvleRa.BinaryTemplates." prefix and are
                // written byte for byte, with no substitution.
                var buffer = EmbeddedResources.ReadBinaryFile("EvleRa.BinaryTemplates." + resourceName);
                return IoHelpers.WriteBinaryFile(Path.Combine(context.solutionDirectoryPath, relativeFilePath), buffer);
            }
            catch (Exception ex)
            {
                this.Error("Failed to save the plugin package files.", ex);
                return false;
            }
        }

        /// <summary>
        /// Sets isSupported from whether the platform folder is configured and builds the expected
        /// plugin file path. It returns false only when a configured folder lacks the plugin file.
        /// defaultValue appears only in the error message.
        /// </summary>
        private Boolean VerifyPlatformDirectoryStructure(String directoryName, String platformDirectory, String defaultValue, out Boolean isSupported, out String pluginFilePath, ref VerifyContext context)
        {
            if (String.IsNullOrEmpty(platformDirectory))
            {
                isSupported = false;
                pluginFilePath = null;
                return true;
            }
            isSupported = true;
            // Normalizes the folder by turning backslashes into '/', stripping leading dots and
            // separators, trimming whitespace, then using the platform separator. For example,
            // ".\win" becomes "win".
            platformDirectory = platformDirectory.Replace('\\', '/').TrimStart('.', '/', Path.DirectorySeparatorChar).Trim().Replace('/', Path.DirectorySeparatorChar);
            // The plugin file is expected directly inside the platform folder under its metadata
            // file name, such as win/DemoPlugin.dll.
            pluginFilePath = Path.Combine(context.temporaryDirectory.DirectoryPath, platformDirectory, context.metadata.PluginFileName);

            if (File.Exists(pluginFilePath))
            {
                return true;
            }

            return this.VerifyStructure(nameof(context.metadata.PluginFileName), $"The plugin file `{Path.Combine(platformDirectory, context.metadata.PluginFileName)}` was not found. The default directory is `{defaultValue}`, set by `{directoryName}`.", ref context);
        }

        /// <summary>
        /// Finds an icon by its metadata path or a default name and returns its bytes. It returns
        /// false when no file is found or the path resolves outside the extracted package.
        /// </summary>
        private Boolean VerifyIconStructure(String relativePath, Int32 width, out Byte[] imageData, ref VerifyContext context)
        {
            String filePath;
            // Without a configured path, the default is ".NET/Icon{width}x{width}.png", for
            // example .NET/Icon256x256.png.
            if (String.IsNullOrEmpty(relativePath))
            {
                filePath = Path.Combine(context.temporaryDirectory.DirectoryPath, ".NET", $"Icon{width}x{width}.png");
            }
            else
            {
                relativePath = relativePath.Replace('\\', '/');
                filePath = Path.Combine(context.temporaryDirectory.DirectoryPath, relativePath);
                // A configured path that is not found at the package root is tried again under the
                // ".NET" folder.
                if (File.Exists(filePath) == false)
                {
                    filePath = Path.Combine(context.temporaryDirectory.DirectoryPath, ".NET", relativePath);
                }
            }
            // The containment check rejects paths that escape the package, such as "../x.png",
            // even when such a file exists.
            if (File.Exists(filePath) && IsPathInsideDirectory(context.temporaryDirectory.DirectoryPath, filePath))
            {
                imageData = IoHelpers.ReadBinaryFile(filePath);
                return true;
            }
            Tracer.Trace($"Icon{width}x{width} not found from the plugin directory or .NET subdirectory.");
            imageData = null;
            return false;
        }

        /// <summary>
        /// Reports whether filePath resolves under directoryPath, comparing full paths
        /// case-insensitively.
        /// </summary>
        private static Boolean IsPathInsideDirectory(String directoryPath, String filePath)
        {
            // A separator is appended to the root so that a sibling folder does not match. With a
            // root of "/tmp/abc", "/tmp/abc/x" matches but "/tmp/abcdef/x" does not.
            var root = Path.GetFullPath(directoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Used for every required field that is null or empty, giving a uniform "Missing required
        /// value." message.
        /// </summary>
        private Boolean VerifyMissingStructure(String errorContext, ref VerifyContext context)
        {
            return this.VerifyStructure(errorContext, "Missing required value.", ref context);
        }

        private Boolean VerifyVersionStructure(String versionString, String propertyName, ref VerifyContext context)
        {
            // Only the parse result matters; the parsed Version is discarded.
            if (Version.TryParse(versionString, out _) == false)
            {
                return this.VerifyStructure(propertyName, $@"Version '{versionString}' is not formatted correctly.", ref context);
            }
            return true;
        }

        /// <summary>
        /// All verification messages share one format: the field name in quotes followed by the
        /// specific error. It always returns false.
        /// </summary>
        private Boolean VerifyStructure(String errorContext, String errorString, ref VerifyContext context)
        {
            return this.Error("Plugin verification failed: \"" + errorContext + "\", error: " + errorString);
        }

        /// <summary>
        /// An empty or null URL is accepted, since every URL field is optional.
        /// </summary>
        private Boolean VerifyURLStructure(String propertyName, String urlValue, ref VerifyContext context)
        {
            if (!String.IsNullOrEmpty(urlValue))
            {
                if (NetworkHelpers.IsValidHttpUrl(urlValue) == false)
                {
                    return this.VerifyStructure(propertyName, "URL property has to start with http:// or https://", ref context);
                }
            }
            return true;
        }

        /// <summary>
        /// A null or empty list is accepted. Otherwise every entry must parse, and the first
        /// unrecognized one is reported with propertyName.
        /// </summary>
        private Boolean VerifyDevices(List<String> devices, String propertyName, ref VerifyContext context)
        {
            if (devices != null)
            {
                if (devices.Count > 0)
                {
                    foreach (var device in devices)
                    {
                        if (DeviceTypeExtensions.TryParseDeviceType(device, out var _) == false)
                        {
                            return this.VerifyStructure(propertyName, $"A supported device '{device}' is not recognized.", ref context);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Carries the extraction folder and parsed metadata into the helpers that resolve paths
        /// inside the package.
        /// </summary>
        private struct VerifyContext
        {
            public TemporaryDirectory temporaryDirectory;
            public PluginLibraryPackageMetadata metadata;
        }

        private struct GenerateContext
        {
            public String name;
            public String pluginName;
            public String applicationName;
            public String company;
            public String copyright;
            public String projectGuid;
            public String solutionGuid;
            public String solutionDirectoryPath;
        }
    }
}
