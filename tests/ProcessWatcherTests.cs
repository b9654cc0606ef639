namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    using Xunit;

    /// <summary>
    /// Process watching: one process name followed through NativeEvents (start, exit, activation),
    /// then the watcher's own rules. Each test's processes are copies of sleep under a name of
    /// their own; GetProcessName of an id the watcher doesn't know makes it scan at once. The
    /// simulated foreground window is one for all, so these run apart from the other tests that
    /// change it.
    /// </summary>
    [Collection("ForegroundWindow")]
    public class ProcessWatcherTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        internal static String NewProcessName() => "zbv" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Started watchers with NativeEvents listening for one name; each event is queued as
        /// "Started 123".
        /// </summary>
        private sealed class Listener : IDisposable
        {
            public ProcessWatcher ProcessWatcher { get; } = new ProcessWatcher();

            public ForegroundWatcher ForegroundWatcher { get; } = new ForegroundWatcher();

            public NativeEvents NativeEvents { get; }

            public BlockingCollection<String> Events { get; } = new BlockingCollection<String>();

            public Listener(String processName)
            {
                this.NativeEvents = new NativeEvents(this.ProcessWatcher, this.ForegroundWatcher)
                {
                    ProcessStarted = id => this.Events.Add($"Started {id}"),
                    ProcessExited = id => this.Events.Add($"Exited {id}"),
                    ProcessActivated = id => this.Events.Add($"Activated {id}"),
                    ProcessDeactivated = id => this.Events.Add($"Deactivated {id}"),
                };
                this.NativeEvents.StartListening(processName);
                this.ProcessWatcher.Start();
                this.ForegroundWatcher.Start();
            }

            public String Next()
            {
                Assert.True(this.Events.TryTake(out var e, Timeout), "no event");
                return e;
            }

            public void Dispose()
            {
                this.NativeEvents.Dispose();
                this.ForegroundWatcher.Dispose();
                this.ProcessWatcher.Dispose();
            }
        }

        [Fact]
        public void StartAndExitOfTheNamedProcessAreReported()
        {
            var processName = NewProcessName();
            using var listener = new Listener(processName);
            using var other = NativeApiTests.StartNamedProcess(NewProcessName());

            using var process = NativeApiTests.StartNamedProcess(processName);
            Assert.Equal($"Started {process.Id}", listener.Next());

            NativeApiTests.Kill(process);
            NativeApiTests.Kill(other);
            Assert.Equal($"Exited {process.Id}", listener.Next());
            Assert.Empty(listener.Events);
        }

        [Fact]
        public void ForegroundChangesActivateAndDeactivateTheNamedProcess()
        {
            var processName = NewProcessName();
            using var process = NativeApiTests.StartNamedProcess(processName);
            using var listener = new Listener(processName);

            ForegroundWindow.Activate(process.Id);
            Assert.Equal($"Activated {process.Id}", listener.Next());

            // Another window of the same process changes nothing; another process deactivates it,
            // and a third one is no change again.
            ForegroundWindow.Activate(process.Id);
            ForegroundWindow.Activate(Environment.ProcessId);
            Assert.Equal($"Deactivated {process.Id}", listener.Next());
            ForegroundWindow.Activate(Environment.ProcessId);
            ForegroundWindow.Activate(process.Id);
            Assert.Equal($"Activated {process.Id}", listener.Next());
            Assert.Empty(listener.Events);

            NativeApiTests.Kill(process);
        }

        /// <summary>
        /// The raw watcher's events, "Started name id", in the order raised.
        /// </summary>
        private static BlockingCollection<String> Record(ProcessWatcher processWatcher)
        {
            var events = new BlockingCollection<String>();
            processWatcher.ProcessStarted += (s, e) => events.Add($"Started {e.ProcessName} {e.ProcessId}");
            processWatcher.ProcessExited += (s, e) => events.Add($"Exited {e.ProcessName} {e.ProcessId}");
            return events;
        }

        /// <summary>
        /// Takes the events up to the given one, which is raised after all before it.
        /// </summary>
        private static List<String> TakeUntil(BlockingCollection<String> events, String last)
        {
            var taken = new List<String>();
            while (taken.LastOrDefault() != last)
            {
                Assert.True(events.TryTake(out var e, Timeout), $"no '{last}' among {String.Join(", ", taken)}");
                taken.Add(e);
            }
            return taken;
        }

        [Fact]
        public void ChangesBetweenScansAreReportedOnce()
        {
            var processName = NewProcessName();
            using var before = NativeApiTests.StartNamedProcess(processName);
            using var processWatcher = new ProcessWatcher();
            var events = Record(processWatcher);
            processWatcher.Start();

            // What ran at the start is known without being reported.
            Assert.Equal(processName, processWatcher.GetProcessName(before.Id));

            NativeApiTests.Kill(before);
            using var started = NativeApiTests.StartNamedProcess(processName);
            Assert.Equal(processName, processWatcher.GetProcessName(started.Id));
            // Another scan, with nothing new for this name.
            Assert.Null(processWatcher.GetProcessName(-1));
            using var last = NativeApiTests.StartNamedProcess(processName);
            Assert.Equal(processName, processWatcher.GetProcessName(last.Id));

            // The timer's scans may come between, so the first two may come in either order.
            var reported = TakeUntil(events, $"Started {processName} {last.Id}").Where(e => e.Contains(processName)).OrderBy(e => e);
            Assert.Equal(new[] { $"Exited {processName} {before.Id}", $"Started {processName} {last.Id}", $"Started {processName} {started.Id}" }.OrderBy(e => e), reported);

            NativeApiTests.Kill(started);
            NativeApiTests.Kill(last);
        }

        [Fact]
        public void SystemHostProcessesAreNotReported()
        {
            var processName = NewProcessName();
            using var processWatcher = new ProcessWatcher();
            var events = Record(processWatcher);
            processWatcher.Start();

            using var ignored = NativeApiTests.StartNamedProcess("conhost");
            using var process = NativeApiTests.StartNamedProcess(processName);
            Assert.Equal("conhost", processWatcher.GetProcessName(ignored.Id));
            Assert.Equal(processName, processWatcher.GetProcessName(process.Id));
            NativeApiTests.Kill(ignored);
            NativeApiTests.Kill(process);
            Assert.Null(processWatcher.GetProcessName(-1));

            var reported = TakeUntil(events, $"Exited {processName} {process.Id}");
            Assert.DoesNotContain(reported, e => e.EndsWith($" {ignored.Id}"));
            Assert.Contains($"Started {processName} {process.Id}", reported);
        }
    }
}
