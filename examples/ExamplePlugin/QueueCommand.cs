namespace Zalbevan.Example
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A press queues the items 1 to 5 on a background queue; the queue works them off one at a
    /// time on its own thread and the status tells the order they were done in.
    /// </summary>
    public class QueueCommand : PluginDynamicCommand
    {
        private const Int32 ItemCount = 5;

        private readonly List<Int32> _done = new List<Int32>();

        private BackgroundQueue<Int32> _queue;

        public QueueCommand()
            : base("Queue", "Works off five items in the background", "Example")
        {
        }

        protected override Boolean OnLoad()
        {
            this._queue = new BackgroundQueue<Int32>(this.Process, "ExampleQueue");
            this._queue.Start();
            this.IsEnabled = true;
            return true;
        }

        protected override Boolean OnUnload()
        {
            this._queue.Dispose();
            return true;
        }

        protected override void RunCommand(String actionParameter)
        {
            // Only the queue's thread touches the done list: each press's items come after the last press's.
            for (var item = 1; item <= ItemCount; item++)
            {
                this._queue.Enqueue(item);
            }
        }

        private void Process(Int32 item)
        {
            this._done.Add(item);
            if (this._done.Count == ItemCount)
            {
                this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, $"Queue done in order: {String.Join(" ", this._done)}");
                this._done.Clear();
            }
        }
    }
}
