/*
 * Assembly file and embedded-resource access. The readers (GetStream, ReadTextFile,
 * ReadBinaryFile, ReadImage, ExtractFile) take the exact manifest resource name. FindFile,
 * FindFiles, FileExists and GetFilesInFolder turn a short name, a pattern or a folder into those
 * full names: a resource "Plugin.Resources.Images.ldi" is found as "Images.ldi" or
 * "Resources.Images.ldi", comparing without regard to case.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Extension methods on Assembly for its file location, its concrete classes and its embedded
    /// resources.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The directory the assembly was loaded from. An assembly without a file location, such as
        /// one bundled into a single-file program, reports the application base directory.
        /// </summary>
        public static String GetFilePath(this Assembly assembly)
        {
            var filePathName = assembly.GetFilePathName();
            return String.IsNullOrEmpty(filePathName) ? AppContext.BaseDirectory : Path.GetDirectoryName(filePathName);
        }

        /// <summary>
        /// The full path of the assembly file; empty for an assembly loaded from memory.
        /// </summary>
        public static String GetFilePathName(this Assembly assembly) => assembly.Location;

        /// <summary>
        /// The file name of the assembly's main module without its extension, for example
        /// "PluginApi" for PluginApi.dll.
        /// </summary>
        public static String GetMainModuleName(this Assembly assembly) => Path.GetFileNameWithoutExtension(assembly.ManifestModule.Name);

        /// <summary>
        /// True when the assembly was compiled with the JIT optimizer disabled, as a Debug build
        /// is. A null assembly, such as a missing entry assembly, counts as a release build.
        /// </summary>
        public static Boolean IsDebugBuild(this Assembly assembly)
            => assembly?.GetCustomAttribute<DebuggableAttribute>()?.IsJITOptimizerDisabled == true;

        /// <summary>
        /// Yields the non-abstract, non-generic classes of the assembly that derive, directly or
        /// further down, from the class with the given full name. The base is matched by name, so
        /// it is found even when the plugin sees another load of the API assembly. When some types
        /// cannot be loaded, the ones that could are still searched.
        /// </summary>
        public static IEnumerable<Type> EnumerateConcreteClasses(this Assembly assembly, String baseTypeFullName)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                Tracer.Warning(ex, $"EnumerateConcreteClasses: some types of '{assembly.FullName}' cannot be loaded");
                types = ex.Types.Where(type => type != null).ToArray();
            }

            foreach (var type in types)
            {
                if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type.IsInheritedFrom(baseTypeFullName))
                {
                    yield return type;
                }
            }
        }

        /// <summary>
        /// True when FindFile finds a resource for the name.
        /// </summary>
        public static Boolean FileExists(this Assembly assembly, String fileName) => assembly.FindFile(fileName) != null;

        /// <summary>
        /// Returns the full manifest name of the resource that is named fileName or ends with "." +
        /// fileName, or null when there is none. An exact name wins over a suffix match.
        /// </summary>
        public static String FindFile(this Assembly assembly, String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                return null;
            }

            var resourceNames = assembly.GetManifestResourceNames();
            var suffix = "." + fileName;

            return resourceNames.FirstOrDefault(name => name.EqualsNoCase(fileName))
                ?? resourceNames.FirstOrDefault(name => name.EndsWithNoCase(suffix));
        }

        /// <summary>
        /// Returns the full manifest names that match the regular expression, in manifest order.
        /// </summary>
        public static String[] FindFiles(this Assembly assembly, String regexPattern)
        {
            var regex = new Regex(regexPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            return assembly.GetManifestResourceNames().Where(name => regex.IsMatch(name)).ToArray();
        }

        /// <summary>
        /// Returns the full manifest names of the resources under a folder, including its
        /// subfolders. The folder may be given with dots or with slashes, for example
        /// "Templates/ProjectFiles" or "Templates.ProjectFiles".
        /// </summary>
        public static String[] GetFilesInFolder(this Assembly assembly, String folderName)
        {
            var prefix = folderName.Replace('/', '.').Replace('\\', '.').Trim('.') + ".";
            var innerPrefix = "." + prefix;

            return assembly.GetManifestResourceNames()
                .Where(name => name.StartsWithNoCase(prefix) || name.IndexOfNoCase(innerPrefix) >= 0)
                .ToArray();
        }

        /// <summary>
        /// Opens the resource with this exact manifest name; null when there is no such resource.
        /// The caller disposes the stream.
        /// </summary>
        public static Stream GetStream(this Assembly assembly, String resourceName)
            => String.IsNullOrEmpty(resourceName) ? null : assembly.GetManifestResourceStream(resourceName);

        /// <summary>
        /// Reads the resource as text. A byte-order mark selects the encoding, otherwise it is read
        /// as UTF-8. Null when there is no such resource.
        /// </summary>
        public static String ReadTextFile(this Assembly assembly, String resourceName)
        {
            using (var stream = assembly.GetStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Reads the resource as bytes; null when there is no such resource.
        /// </summary>
        public static Byte[] ReadBinaryFile(this Assembly assembly, String resourceName)
        {
            using (var stream = assembly.GetStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads the resource as an image; null when there is no such resource or its bytes are not
        /// an image.
        /// </summary>
        public static BitmapImage ReadImage(this Assembly assembly, String resourceName)
            => BitmapImage.FromArray(assembly.ReadBinaryFile(resourceName));

        /// <summary>
        /// Writes the resource to a file, creating the file's folder and replacing an existing
        /// file. A missing resource throws FileNotFoundException.
        /// </summary>
        public static void ExtractFile(this Assembly assembly, String resourceName, String filePathName)
        {
            using (var stream = assembly.GetStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException($"Resource '{resourceName}' not found in assembly '{assembly.FullName}'", resourceName);
                }

                IoHelpers.EnsureFileDirectoryExists(filePathName);
                using (var fileStream = File.Create(filePathName))
                {
                    stream.CopyTo(fileStream);
                }
            }
        }
    }
}
