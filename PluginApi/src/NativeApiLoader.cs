/*
 * Finds the platform's native helper assembly on disk, loads it by file path and uses reflection
 * to create its Windows or Mac API class, passing in the GUI object. While loading runs, a
 * temporary AssemblyResolve handler lets dependencies be found next to the executing assembly. Any
 * failure is logged and turns into a null result instead of an exception. LoadDummy supplies an
 * implementation whose members do nothing and return null, for callers that need an INativeApi
 * without native support.
 */
namespace Zalbevan
{
    using System;
    using System.Reflection;

    public static class NativeApiLoader
    {
        /// <summary>
        /// Returns null both when no file is found and when any step throws, so only the log tells
        /// these cases apart.
        /// </summary>
        public static INativeApi Load(INativeGui nativeGui)
        {
            INativeApi nativeApi;
            try
            {
                // The handler is attached only for this call and removed in finally. Lookups that
                // fail during loading and construction therefore reach OnAssemblyResolve, and
                // lookups after this method returns do not.
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

                String filePath = GetNativeApiFilePath();

                if (!filePath.IsNullOrEmpty())
                {
                    Tracer.Trace("Loading NativeApi from: " + filePath + ".");

                    // LoadFile binds to this exact file, and dependencies that the runtime cannot
                    // resolve raise AssemblyResolve, which the handler below answers.
                    Assembly assembly = Assembly.LoadFile(filePath);

                    var typeName = Helpers.IsWindows() ? "Zalbevan.WindowsNativeApi" : "Zalbevan.MacNativeApi";

                    // Assembly.GetType returns null when no type of that name exists. Any
                    // exception between here and construction is caught below and yields null.
                    Type type = assembly.GetType(typeName);

                    Tracer.Trace("Loaded NativeApi type: " + type.FullName + ".");

                    // The GUI object goes into the argument array for the type's constructor.
                    // NativeApiNoGui passes null here.
                    Object[] args = new Object[global::p.vb(0)];
                    args[global::p.vb(4)] = nativeGui;
                    INativeApi instance = Activator.CreateInstance(type, args) as INativeApi;

                    Tracer.Trace("Loaded NativeApi instance: " + instance.GetType().FullName + ".");
                    nativeApi = instance;
                }
                else
                {
                    nativeApi = null;
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Loading failed.");
                nativeApi = null;
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
            }

            return nativeApi;
        }

        /// <summary>
        /// The runtime calls this for each assembly it cannot resolve while the handler is
        /// attached. It logs the requesting and requested names, then tries to load a DLL named
        /// after part of the requested name from the executing assembly's directory. Returning null
        /// tells the runtime that resolution failed.
        /// </summary>
        private static Assembly OnAssemblyResolve(Object sender, ResolveEventArgs args)
        {
            try
            {
                AssemblyName requestingAssemblyName = args.RequestingAssembly?.GetName();

                Tracer.Error("Error: Version missmatch!" +
                             System.Environment.NewLine + "Requesting assembly: " + requestingAssemblyName?.Name + ", version " + requestingAssemblyName?.Version +
                             System.Environment.NewLine + "Requested: Name = " + args.Name + ".");

                // Splits the full requested name at the first occurrence of a separator character
                // and keeps one piece as the file name.
                String fileName = args.Name.SplitByFirst((Char)global::p.vb(193))[global::p.vb(4)];
                // The path is built in this executing assembly's directory, not the directory the
                // native assembly came from, and ".dll" is appended.
                String path = System.IO.Path.Combine(AssemblyExtensions.GetFilePath(Assembly.GetExecutingAssembly()), fileName) + ".dll";

                Tracer.Trace("OnAssemblyResolve (try-load) path = " + path + ".");

                // A missing file returns null, leaving the failure to the runtime.
                if (!System.IO.File.Exists(path))
                {
                    Tracer.Error("OnAssemblyResolve failed for: ");
                    return null;
                }

                return Assembly.LoadFile(path);
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "OnAssemblyResolve failed for: " + args.Name + ".");
                return null;
            }
        }

        /// <summary>
        /// Probes directories for the native assembly's file name and returns the first path that
        /// exists, or null. Errors while probing are logged and also yield null. One example is
        /// Path.Combine throwing on a null directory, which happens when GetDirectoryName has no
        /// parent to return.
        /// </summary>
        public static String GetNativeApiFilePath()
        {
            try
            {
                var directory = Helpers.GetZalbevanBinaryDirectory();

                // The binary directory is checked first, then its parent. The ?? chain stops at
                // the first non-null path.
                var filePath = CheckDirectory(directory)
                    ?? CheckDirectory(System.IO.Path.GetDirectoryName(directory))
                    ?? CheckDirectory(Helpers.GetZalbevanBinaryDirectory());

                if (filePath.IsNullOrEmpty())
                {
                    Tracer.Error(global::o.ux(21429));
                }

                return filePath;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, global::o.ux(21396));
                return null;
            }

            // Combines the directory with the expected file name and returns that path only if the
            // file exists, otherwise null.
            static String CheckDirectory(String dir)
            {
                var filePath = System.IO.Path.Combine(dir, global::o.ux(23590));
                if (!System.IO.File.Exists(filePath))
                {
                    return null;
                }

                return filePath;
            }
        }

        /// <summary>
        /// Returns a new instance on every call; nothing is cached.
        /// </summary>
        public static INativeApi LoadDummy()
        {
            return new DummyNativeApi();
        }

        /// <summary>
        /// Start and Stop do nothing, and every getter and factory returns null. Callers must
        /// null-check each result, just as they would after a failed Load.
        /// </summary>
        private class DummyNativeApi : INativeApi
        {
            public void Start() {}

            public void Stop() {}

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
}
