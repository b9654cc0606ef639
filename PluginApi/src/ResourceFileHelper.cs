using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal static class ResourceFileHelper {
   private const string ResourcesDirectoryName = "Resources";

   private static string resourcesDirectory;

   /// <summary>
   /// Creates a file path by combining the resource directory path with the provided relative file path.
   /// </summary>
   /// <param name="path">Path to prepend to the relative path.</param>
   /// <param name="fileName">Relative path to a file in the resource directory.</param>
   /// <param name="fullPath">Returns the made full path on success, or null on failure.</param>
   /// <returns>True on success, false otherwise.</returns>
   public static bool TryGetFilePath(
      string path,
      string fileName,
      out string fullPath )
   {
      fullPath = default;
      Zalbevan.ObjectExtensions.CheckNullArgument(path, "path");

      // Computed once on first call and reused by every later call.
      if( resourcesDirectory == null ) {
         resourcesDirectory = Path.Combine( Zalbevan.Helpers.GetZalbevanBinaryDirectory(),  ResourcesDirectoryName );
      }

      string directoryPath = Path.GetFullPath(Path.Combine(resourcesDirectory, path));
      // Accept only the folder itself or paths beneath it. GetFullPath has already resolved ".."
      // segments, and the appended separator keeps a sibling such as Resources2 from matching.
      if( directoryPath.Equals( resourcesDirectory, StringComparison.Ordinal ) ||
          directoryPath.StartsWith( resourcesDirectory + Path.DirectorySeparatorChar, StringComparison.Ordinal ) ) {
         // Any exception from the fileName check or path resolution yields false instead of
         // propagating.
         try {
            Zalbevan.ObjectExtensions.CheckNullArgument(fileName, "fileName");
            string filePath = Path.GetFullPath(Path.Combine(directoryPath, fileName));
            if( filePath.Equals( directoryPath, StringComparison.Ordinal ) ||
                filePath.StartsWith( directoryPath + Path.DirectorySeparatorChar, StringComparison.Ordinal ) ) {
               fullPath = filePath;
               if( File.Exists( fullPath ) ) {
                  return true;
               }

               // Directories count as found, which EnumerateFiles relies on.
               return Directory.Exists( fullPath );
            }
         }
         catch( Exception ) {
         }
      }

      return false;
   }

   public static IEnumerable<string> EnumerateFiles(string path) {
      // An empty fileName resolves to the folder itself.
      if( !TryGetFilePath( path, "", out var directoryPath ) ) {
         return Enumerable.Empty<string>();
      }

      return Directory.EnumerateFiles(directoryPath);
   }
}
