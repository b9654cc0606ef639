namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Xunit;

    public class BackgroundQueueTests
    {
        [Fact]
        public void QueueWorksItemsOffInOrderOnItsThread()
        {
            var done = new List<Int32>();
            var threads = new HashSet<Int32>();
            var drained = new ManualResetEventSlim();
            using (var queue = new BackgroundQueue<Int32>(item =>
            {
                threads.Add(Environment.CurrentManagedThreadId);
                done.Add(item);
                if (item == 3)
                {
                    throw new InvalidOperationException("a failing item doesn't stop the queue");
                }

                if (done.Count == 50)
                {
                    drained.Set();
                }
            }, "test"))
            {
                queue.Start();
                for (var i = 1; i <= 50; i++)
                {
                    queue.Enqueue(i);
                }

                Assert.True(drained.Wait(10000));
            }

            Assert.Equal(Enumerable.Range(1, 50), done);
            Assert.DoesNotContain(Environment.CurrentManagedThreadId, threads);
        }

        [Fact]
        public void UniqueQueueKeepsOneOfEachMovingRequeuedItemsToTheEnd()
        {
            var done = new List<String>();
            var drained = new ManualResetEventSlim();
            using (var queue = new BackgroundQueueUnique<String>(item => { done.Add(item); if (item == "e") { drained.Set(); } }, "test"))
            {
                // Queued before Start, so nothing is taken out meanwhile.
                foreach (var item in new[] { "a", "b", "a", "c", "b", "d", "e" })
                {
                    queue.Enqueue(item);
                }

                queue.Start();
                Assert.True(drained.Wait(10000));
            }

            Assert.Equal(new[] { "a", "c", "b", "d", "e" }, done);
        }

        [Fact]
        public void TaskRunsOnceForSignalsBeforeItWakesWithTheLatestObject()
        {
            var received = new List<String>();
            var ran = new SemaphoreSlim(0);
            using (var task = new BackgroundTask<String>(value => { received.Add(value); ran.Release(); }, "test"))
            {
                task.Signal("first");
                task.Signal("second");
                task.Start();
                Assert.True(ran.Wait(10000));

                task.SignalDelayed("delayed", 50);
                Assert.True(ran.Wait(10000));
            }

            Assert.Equal(new[] { "second", "delayed" }, received);
        }
    }
}
