/*
 * Buffers action commands for one plugin in a thread-safe first-in, first-out queue and wakes a
 * background worker that runs the supplied action. Enqueue starts the worker on first use, drops
 * input when the queue is full and signals the worker after each add. TryDequeue is the only way
 * records leave the queue apart from Stop. Stop empties the queue and then stops the worker, while
 * Dispose only disposes the worker.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;

    public sealed class PluginCommandQueue : IDisposable
    {
        // Command list
        private readonly ConcurrentQueue<CommandRecord> commandList;

        // Plugin name
        private readonly String pluginName;

        // Worker task
        private readonly BackgroundTask workerTask;

        // Maximum number of commands in the queue
        private readonly Int32 maxLength;

        public PluginCommandQueue(String pluginName, Action action, Int32 maxQueueSize)
        {
            this.pluginName = pluginName;
            this.workerTask = new BackgroundTask(action, "PLUGIN_QUEUE_" + this.pluginName);
            // The cap is never below 100: a requested size of 10 gives 100, and 250 gives 250.
            this.maxLength = Math.Max(maxQueueSize, 100);
            this.commandList = new ConcurrentQueue<PluginCommandQueue.CommandRecord>();
        }

        public void Dispose()
        {
            this.workerTask.Dispose();
        }

        public void Stop()
        {
            // Pending records are discarded without being run, and only then is the worker
            // stopped.
            while (this.commandList.TryDequeue(out _))
            {
            }

            this.workerTask.Stop();
        }

        public void Enqueue(ActionString actionString, ActionEditorActionParameters actionParameters)
        {
            if (actionString == null)
            {
                return;
            }

            // The worker is started even when the command is then dropped because the queue is
            // full.
            if (!this.workerTask.IsRunning)
            {
                this.workerTask.Start();
            }

            // When the queue is full the new command is dropped silently, and the caller gets no
            // sign that it was lost.
            if (this.commandList.Count >= this.maxLength)
            {
                return;
            }

            Tracer.Verbose($"Command '{actionString}' queued {actionParameters?.Count}");

            var record = new CommandRecord(actionString, actionParameters);

            this.commandList.Enqueue(record);
            // Signalling only after the add means any dequeue that follows the signal can already
            // find the record.
            this.workerTask.Signal();
        }

        public Boolean TryDequeue(out ActionString actionString, out ActionEditorActionParameters actionParameters)
        {
            if (this.commandList.TryDequeue(out var record))
            {
                actionString = record.ActionString;
                actionParameters = record.ActionParameters;

                Tracer.Verbose($"Command '{actionString}' dequeued {actionParameters?.Count}");
                return true;
            }

            actionString = null;
            actionParameters = null;
            return false;
        }

        public Boolean TryDequeue(out ActionString actionString)
        {
            if (this.TryDequeue(out actionString, out var actionParameters))
            {
                // Returns true only for a record without parameters. A record with parameters is
                // still removed from the queue but reported as false, the same result as an empty
                // queue.
                return actionParameters == null;
            }

            return false;
        }

        /// <summary>
        /// Pairs an action string with its parameters, which may be null.
        /// </summary>
        private class CommandRecord
        {
            public CommandRecord(ActionString actionString, ActionEditorActionParameters actionParameters)
            {
                this.ActionString = actionString;
                this.ActionParameters = actionParameters;
            }

            public ActionString ActionString { get; }

            public ActionEditorActionParameters ActionParameters { get; set; }
        }
    }
}
