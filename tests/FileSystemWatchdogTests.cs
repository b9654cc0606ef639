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
                AssertNext(events, FileSystemWatchdogEventType.Added, filePath);
                File.AppendAllText(filePath, " and two");
                AssertNext(events, FileSystemWatchdogEventType.Changed, filePath);
                File.Delete(filePath);
                AssertNext(events, FileSystemWatchdogEventType.Deleted, filePath);
            }
        }

        private static void AssertNext(BlockingCollection<FileSystemWatchdogEventArgs> events, FileSystemWatchdogEventType eventType, String filePath)
        {
            Assert.True(events.TryTake(out var e, TimeSpan.FromSeconds(10)), $"no {eventType} event");
            Assert.Equal(eventType, e.EventType);
            Assert.Equal(filePath, e.FilePath);
            Assert.Equal("tag", e.Tag);
        }
    }
}
