/*
 * Static helpers that forward each call to a same-named extension method on
 * Assembly.GetCallingAssembly(). This lets callers reach their own assembly's embedded resources
 * without passing the assembly in.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    public static class EmbeddedResources
    {
        /// <summary>
        /// NoInlining is used because, if a wrapper were inlined into its caller,
        /// GetCallingAssembly would return the assembly one level further up the call chain.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String[] GetFilesInFolder(String folderName) => Assembly.GetCallingAssembly().GetFilesInFolder(folderName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String FindFile(String fileName) => Assembly.GetCallingAssembly().FindFile(fileName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String[] FindFiles(String regexPattern) => Assembly.GetCallingAssembly().FindFiles(regexPattern);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stream GetStream(String resourceName) => Assembly.GetCallingAssembly().GetStream(resourceName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String ReadTextFile(String resourceName) => Assembly.GetCallingAssembly().ReadTextFile(resourceName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Byte[] ReadBinaryFile(String resourceName) => Assembly.GetCallingAssembly().ReadBinaryFile(resourceName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage ReadImage(String resourceName) => Assembly.GetCallingAssembly().ReadImage(resourceName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExtractFile(String resourceName, String filePathName) => Assembly.GetCallingAssembly().ExtractFile(resourceName, filePathName);
    }
}
