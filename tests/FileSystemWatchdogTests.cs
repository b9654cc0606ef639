namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;

    using Xunit;

    public class FileSystemWatchdogTests
    {
        [Fact]
        public void WatchedFileReportsAddedChangedAndDeleted()
        {
            var filePath = Path.Combine(TestPaths.NewTemporaryDirectory(), "watched.txt");
            var events = new BlockingCollection<FileSystemWatchdogEventArgs>();
            using (var watchdog = new FileSystemWatchdog())
            {
                watchdog.FileChanged += (s, e) => events.Add(e);
                Assert.True(watchdog.AddFile(filePath, "tag"));
                watchdog.StartWatching();

                File.WriteAllText(filePath, "one");
                WaitFor(events, FileSystemWatchdogEventType.Added, filePath);
                File.AppendAllText(filePath, " and two");
                WaitFor(events, FileSystemWatchdogEventType.Changed, filePath);
                File.Delete(filePath);
                WaitFor(events, FileSystemWatchdogEventType.Deleted, filePath);
            }
        }

        /// <summary>
        /// The watchdog hands each event on asynchronously, and one write can be reported by more
        /// than one change, so other events of the file may come before the awaited one.
        /// </summary>
        private static void WaitFor(BlockingCollection<FileSystemWatchdogEventArgs> events, FileSystemWatchdogEventType eventType, String filePath)
        {
            FileSystemWatchdogEventArgs e;
            do
            {
                Assert.True(events.TryTake(out e, TimeSpan.FromSeconds(10)), $"no {eventType} event");
                Assert.Equal(filePath, e.FilePath);
                Assert.Equal("tag", e.Tag);
            }
            while (e.EventType != eventType);
        }
    }
}
