/*
 * Finds PluginApi.dll near the application binary, loads it by path and creates a
 * platform-specific INativeApi from it, passing the given INativeGui to its constructor. While
 * loading runs, a temporary AssemblyResolve handler looks for dependent assemblies by file name,
 * first relative to the current directory and then combined with the executing assembly's file
 * path. Failures are logged and turn into a null result instead of an exception. NativeApiDummy
 * implements INativeApi with empty Start and Stop methods and getters that all return null.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Reflection;

    public static class NativeApiLoader
    {
        /// <summary>
        /// Returns null when the file is not found or any step throws; the finally block removes
        /// the handler on every path, including the early return.
        /// </summary>
        public static INativeApi Load(INativeGui nativeGui)
        {
            try
            {
                // Subscribed before LoadFile so that assemblies the loaded file depends on can be
                // resolved while its type is looked up and constructed.
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

                var path = GetNativeApiFilePath();
                if (path.IsNullOrEmpty())
                {
                    return null;
                }

                Tracer.Trace($"Loading external assembly \"{path}\"");
                var assembly = Assembly.LoadFile(path);

                // Windows and other platforms look up different type names in the same file.
                var typeName = Helpers.IsWindows() ? "Zalbevan.NativeApi" : "Zalbevan.MacNativeApi";
                var type = assembly.GetType(typeName);
                Tracer.Trace($"Assembly is missing the required type \"{type.FullName}\"");

                // The nativeGui argument is passed as the single constructor argument; any
                // exception from type lookup or construction is caught below, logged, and turned
                // into null.
                var instance = Activator.CreateInstance(type, nativeGui) as INativeApi;
                Tracer.Trace($"Created NativeApi instance using type \"{instance.GetType()}\"");
                return instance;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Could not load NativeApi");
                return null;
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
            }
        }

        /// <summary>
        /// Called for each assembly the runtime cannot find while the handler is attached;
        /// returning null leaves the runtime to report the load failure as usual.
        /// </summary>
        private static Assembly OnAssemblyResolve(Object sender, ResolveEventArgs args)
        {
            try
            {
                var name = args.RequestingAssembly?.GetName();
                Tracer.Error($"Assembly {name?.Name} version {name?.Version} requested assembly: {args.Name}");
                var assemblyPath = args.Name.SplitByFirst(',')[0] + ".dll";
                // A relative file name is checked against the current working directory first.
                if (!File.Exists(assemblyPath))
                {
                    // The second attempt combines the file name with the path returned for the
                    // executing assembly.
                    assemblyPath = Path.Combine(Assembly.GetExecutingAssembly().GetFilePath(), assemblyPath);
                    if (!File.Exists(assemblyPath))
                    {
                        Tracer.Error($"Cannot resolve the assembly request: {args.Name}");
                        return null;
                    }
                }

                Tracer.Trace($"Resolving the native API assembly request: {assemblyPath}");
                return Assembly.LoadFile(assemblyPath);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Native API assembly resolve event failed to load the requested assembly: {args.Name}");
                return null;
            }
        }

        /// <summary>
        /// Returns the full path of PluginApi.dll, or null after logging when no checked directory
        /// holds it or the directory query throws.
        /// </summary>
        public static String GetNativeApiFilePath()
        {
            String CheckDirectory(String dir)
            {
                var path = Path.Combine(dir, "PluginApi.dll");
                return File.Exists(path) ? path : null;
            }

            try
            {
                var path = Helpers.GetZalbevanBinaryDirectory();
                // Checks the binary directory and then its parent; the ?? chain stops at the first
                // directory that contains the file.
                var result = CheckDirectory(path) ?? CheckDirectory(Path.GetDirectoryName(path)) ?? CheckDirectory(Helpers.GetZalbevanBinaryDirectory());
                if (result.IsNullOrEmpty())
                {
                    Tracer.Error("Native API file PluginApi.dll not present");
                }
                return result;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Native API could not be loaded, because of an error while querying the folder C:\\Program Files\\Zalbevan");
                return null;
            }
        }

        /// <summary>
        /// Every getter on the returned object returns null, so callers must check each result
        /// before use.
        /// </summary>
        public static INativeApi LoadDummy()
        {
            return new NativeApiDummy();
        }
    }

    internal class NativeApiDummy : INativeApi
    {
        public void Start() { }

        public void Stop() { }

        public Midi.IZalbevanMidiDevices GetZalbevanMidiDevices()
        {
            return null;
        }

        public Midi.IMidiDevice GetMidiDevice()
        {
            return null;
        }

        public INativeMethods GetNativeMethods()
        {
            return null;
        }

        public INativeKeyboard GetNativeKeyboard()
        {
            return null;
        }

        public INativeUsbEvents GetNativeUsbEvents()
        {
            return null;
        }

        public INativeSystemEvents GetNativeSystemEvents()
        {
            return null;
        }

        public INativeGui GetNativeGui()
        {
            return null;
        }

        public INativeProcessEvents GetNativeProcessEvents()
        {
            return null;
        }

        public INativeBluetooth GetNativeBluetooth()
        {
            return null;
        }

        public INativeOverlay GetNativeOverlay()
        {
            return null;
        }

        public INativeSoundPlayer CreateNativeSoundPlayer()
        {
            return null;
        }

        public INativeService GetNativeService()
        {
            return null;
        }
    }
}
