namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Where the tests find what the build made for them.
    /// </summary>
    public static class TestPaths
    {
        /// <summary>
        /// The example plugin's build output, laid out as a package root (metadata/, win/, mac/).
        /// </summary>
        public static String ExamplePackageDirectory => Path.GetFullPath(typeof(TestPaths).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "ExamplePackageDirectory").Value);

        /// <summary>
        /// A new empty folder under the system's temporary folder.
        /// </summary>
        public static String NewTemporaryDirectory()
        {
            var path = Path.Combine(Path.GetTempPath(), "zalbevan-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
