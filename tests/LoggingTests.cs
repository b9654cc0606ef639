namespace Zalbevan.Tests
{
    using System;
    using System.IO;

    using Xunit;

    public class LoggingTests
    {
        [Fact]
        public void PluginLogLinesGoToThePluginsOwnFile()
        {
            var pluginName = "LoggingTest" + Guid.NewGuid().ToString("N");
            var filePath = PluginLogFile.GetLogFilePath(pluginName);
            try
            {
                // A package path names the plugin by its folder, without the package extension.
                var log = new PluginLogFile(Path.Combine("plugins", pluginName + ".lplug4") + Path.DirectorySeparatorChar);
                Assert.Equal(pluginName, log.PluginName);
                Assert.Equal(Path.Combine(Tracer.GetLogFileDirectory(), "Plugins", pluginName + ".txt"), filePath);

                Assert.True(log.Info("first line"));
                Assert.True(log.Error(new InvalidOperationException("inner"), "second line"));

                var lines = File.ReadAllLines(filePath);
                Assert.Matches(@"^\S+\s+\d{5}\s+TRACE\s+first line$", lines[0]);
                Assert.Contains(lines, l => l.EndsWith("ERROR   second line"));
                Assert.Contains(lines, l => l.EndsWith("InvalidOperationException   inner"));
            }
            finally
            {
                IoHelpers.DeleteFile(filePath);
            }
        }
    }
}
