/*
 * Provides two helpers for background tasks: one lets a task run unobserved, the other traces
 * where a task was created and when it finished. Forget starts a local async function that awaits
 * the task and swallows any exception, so a failure is absorbed rather than left unobserved.
 * AddLogging increments a shared static counter, logs up to three caller frames through
 * Tracer.Error, and then attaches a continuation. That continuation decrements the counter and
 * logs when the task ends.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbevan
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Changed only through Interlocked, by every AddLogging call and by every completion
        /// continuation.
        /// </summary>
        private static Int32 _taskCounter;

        // Forget about task
        public static void Forget(this Task task)
        {
            // Continue silently if the task fails
            if (task != null && (!task.IsCompleted || task.IsFaulted))
            {
                // Catches inside its own body, so the task it returns never faults.
                async Task Delayed()
                {
                    try
                    {
                        // Wait for task in async fashion
                        await task.ConfigureAwait(false);
                    }
                    catch
                    {
                        // Supress all exceptions, we just wan't to be sure that the task is completed or faulted
                    }
                }
                // A task that has already completed without a fault never reaches this call.
                Delayed();
            }
        }

        // Add logging for task completion
        public static Task<T> AddLogging<T>(this Task<T> task) => AddLogging((Task)task) as Task<T>;
        /// <summary>
        /// Returns the same instance, so the generic overload's cast gets back its original task;
        /// for null input it logs a warning and returns null.
        /// </summary>
        public static Task AddLogging(this Task task)
        {
            // Check for null
            if (task == null)
            {
                // Log about it
                Tracer.Warning("Task is null");
                return null;
            }

            // Increment counter
            _ = Interlocked.Increment(ref _taskCounter);

            // Create string builder for task creation stack trace
            var stackTrace = new StringBuilder();

            _ = stackTrace.AppendLine($"Task {task.Id} created, active tasks {_taskCounter}");

            // Get current stack trace
            var st = new System.Diagnostics.StackTrace();

            // Iterate skipping some frames
            for (var i = 1; i < Math.Min(4, st.FrameCount); i++)
            {

                // Get frame method base
                var method = st.GetFrame(i)?.GetMethod();
                // Frame 0 is this method, so the loop reads at most frames 1 to 3; when called
                // through the generic overload, frame 1 is that overload.
                if (method == null)
                {
                    continue;
                }

                // Build arguments string
                var args = "";
                var parameters = method.GetParameters();
                for (var pi = 0; pi < parameters.Length; pi++)
                {
                    var parameter = parameters[pi];
                    // A separator goes before every parameter except the first, giving for example
                    // "Int32 a, String b".
                    if (!String.IsNullOrEmpty(args))
                    {
                        args += ", ";
                    }
                    args += $"{parameter}";
                }

                _ = stackTrace.AppendLine($"   at {method.DeclaringType?.FullName ?? "<unknown type>"}.{method.Name}({args})");
            }

            // Log the task creation stack trace
            Tracer.Error(stackTrace.ToString());
            stackTrace = null;

            // Runs however the task ends, whether completed, faulted or cancelled.
            _ = task.ContinueWith(t =>
            {
                // Decrement counter
                _ = Interlocked.Decrement(ref _taskCounter);

                // Log the result
                Tracer.Error($"Task {t.Id} has been completed, total active tasks count is {_taskCounter}");
            }, TaskScheduler.Default);

            return task;
        }
    }
}
