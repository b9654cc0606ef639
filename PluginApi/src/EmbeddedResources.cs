namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Utility functions for reading embedded resources.
    /// </summary>
    public static class EmbeddedResources
    {
        /// <summary>
        /// Gets the filenames for all files under a specific folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String[] GetFilesInFolder(String folderName) => Assembly.GetCallingAssembly().GetFilesInFolder(folderName);

        /// <summary>
        /// Finds the full name of a resource with the given filename.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String FindFile(String fileName) => Assembly.GetCallingAssembly().FindFile(fileName);

        /// <summary>
        /// Finds the full name of a resource that matches the given regex pattern
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String[] FindFiles(String regexPattern) => Assembly.GetCallingAssembly().FindFiles(regexPattern);

        /// <summary>
        /// Gets a stream for the resource of the calling assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stream GetStream(String resourceName) => Assembly.GetCallingAssembly().GetStream(resourceName);

        /// <summary>
        /// Reads the resource of the calling assembly as text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String ReadTextFile(String resourceName) => Assembly.GetCallingAssembly().ReadTextFile(resourceName);

        /// <summary>
        /// Reads the resource of the calling assembly as bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Byte[] ReadBinaryFile(String resourceName) => Assembly.GetCallingAssembly().ReadBinaryFile(resourceName);

        /// <summary>
        /// Reads the resource of the calling assembly as an image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage ReadImage(String resourceName) => Assembly.GetCallingAssembly().ReadImage(resourceName);

        /// <summary>
        /// Extracts the resource of the calling assembly to a file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExtractFile(String resourceName, String filePathName) => Assembly.GetCallingAssembly().ExtractFile(resourceName, filePathName);
    }
}
