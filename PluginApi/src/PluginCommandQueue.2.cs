/*
 * Buffers one plugin's command requests in a thread-safe FIFO queue and wakes a named background
 * task to process them. Enqueue starts the task on demand, drops requests once the queue holds
 * maxQueueSize items, and signals the task after each accepted command. TryDequeue hands items
 * back in arrival order. Stop empties the queue before stopping the task, and Dispose releases the
 * task.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;

    public sealed class PluginCommandQueue : IDisposable
    {
        private class Command
        {
            private readonly ActionString actionString;

            public ActionString ActionString => this.actionString;

            public ActionEditorActionParameters ActionParameters { get; set; }

            public Command(ActionString actionString, ActionEditorActionParameters actionParameters)
            {
                this.actionString = actionString;
                this.ActionParameters = actionParameters;
            }
        }
        private readonly ConcurrentQueue<Command> commands = new ConcurrentQueue<Command>();
        private readonly String pluginName;
        private readonly BackgroundTask task;
        private readonly Int32 maxQueueSize;

        public PluginCommandQueue(String pluginName, Action action, Int32 maxQueueSize)
        {
            this.pluginName = pluginName;
            // Capacity is never below 7: a requested size of 3 becomes 7, while 20 stays 20.
            this.maxQueueSize = Math.Max(maxQueueSize, 7);
            this.task = new BackgroundTask(action, $"PluginCommandsProcessingTask_{this.pluginName}");
        }

        public void Dispose()
        {
            this.task.Dispose();
        }

        public void Stop()
        {
            // Clear the queue
            while (this.commands.TryDequeue(out _)) { }

            // The queue is drained before the task stops, so commands queued before Stop are
            // discarded instead of being run when a later Enqueue starts the task again.
            this.task.Stop();
        }

        public void Enqueue(ActionString actionString, ActionEditorActionParameters actionParameters)
        {
            // A null action string returns before the task is started or anything is queued.
            if (actionString is null)
            {
                return;
            }

            // The task is started before the size check, so it is left running even when this
            // command is then dropped.
            if (!this.task.IsRunning)
            {
                this.task.Start();
            }

            // NOTE: This queue should not grow a lot, but if something gets stuck and this queue can grow, just stop adding new items at some point
            if (this.commands.Count >= this.maxQueueSize)
            {
                return; // Do not add
            }

            Tracer.Verbose($"PluginCommandQueue: Enqueue Command '{actionString}' ParameterCount = {actionParameters?.Count}");
            var command = new Command(actionString, actionParameters);
            this.commands.Enqueue(command);
            this.task.Signal(); // Signal back ground task the next command is available for processing
        }

        public Boolean TryDequeue(out ActionString actionString, out ActionEditorActionParameters actionParameters)
        {
            if (this.commands.TryDequeue(out var command))
            {
                actionString = command.ActionString;
                actionParameters = command.ActionParameters;

                Tracer.Verbose($"PluginCommandQueue: Dequeue Command '{actionString}' ParameterCount = {actionParameters?.Count}");
                return true;
            }

            actionString = null;
            actionParameters = null;
            return false;
        }

        /// <summary>
        /// Returns true only for a dequeued command with null parameters; a command that has
        /// parameters is still removed from the queue, yet this call returns false.
        /// </summary>
        public Boolean TryDequeue(out ActionString actionString)
        {
            if (this.TryDequeue(out actionString, out var actionParameters))
            {
                return actionParameters is null;
            }

            return false;
        }
    }
}
