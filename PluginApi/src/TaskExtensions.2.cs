/*
 * Extension methods for dropping tasks and tracing them. Forget ignores a task but still observes
 * any exception through DoForget. AddLogging counts the task in a shared counter, traces its
 * calling frames, and adds a continuation that lowers the counter when the task ends.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Reflection;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    public static class TaskExtensions
    {
        /// <summary>
        /// Shared by all calls. AddLogging raises it and its continuation lowers it, both through
        /// Interlocked.
        /// </summary>
        private static Int32 _outstandingTaskCount;

        public static void Forget(this Task task)
        {
            if (task == null)
            {
                return;
            }

            // Canceled tasks also return here, since they are completed but not faulted. Only
            // pending or faulted tasks reach DoForget.
            if (task.IsCompleted && !task.IsFaulted)
            {
                return;
            }

            _ = DoForget(task);
        }

        /// <summary>
        /// The same instance comes back, so the cast to Task&lt;T&gt; succeeds. A null task gives
        /// null.
        /// </summary>
        public static Task<T> AddLogging<T>(this Task<T> task) => AddLogging((Task)task) as Task<T>;

        public static Task AddLogging(this Task task)
        {
            if (task == null)
            {
                Tracer.Warning("Refusing to continue diagnostics with the null task");
                return null;
            }

            Interlocked.Increment(ref _outstandingTaskCount);

            var sb = new StringBuilder();
            sb.AppendLine($"Starting task {task.Id}, outstanding task count {_outstandingTaskCount} ...");

            var stack = new StackTrace();
            // Frame 0 is AddLogging itself. With 5 frames this traces frames 1 to 4, and it never
            // traces more than 9.
            for (var i = 1; i < Math.Min(10, stack.FrameCount); i++)
            {
                var method = stack.GetFrame(i)?.GetMethod();
                if (method == null)
                {
                    continue;
                }

                var arguments = "";
                var parameters = method.GetParameters();
                for (var ii = 0; ii < parameters.Length; ii++)
                {
                    var parameter = parameters[ii];
                    if (!string.IsNullOrEmpty(arguments))
                    {
                        arguments += ", ";
                    }

                    // A ParameterInfo formats as its type and name, so this lists declared
                    // parameters, not runtime values.
                    arguments += $"{parameter}";
                }

                sb.AppendLine($"    {method.DeclaringType?.FullName ?? "UnknownType"}.{method.Name}({arguments})");
            }

            Tracer.Error(sb.ToString());
            sb = null;

            // Runs however the task ends, on the default scheduler.
            _ = task.ContinueWith(t => {
                                        Interlocked.Decrement(ref _outstandingTaskCount);
                                        Tracer.Error(
                                            $"Finishing task {t.Id} which finished with exception, outstanding task count {_outstandingTaskCount}");
                                    },
                                    TaskScheduler.Default);

            return task;
        }

        private static async Task DoForget(Task task)
        {
            try
            {
                // Awaiting observes the exception, and the empty catch discards it.
                await task.ConfigureAwait(false);
            }
            catch
            {
            }
        }
    }
}
