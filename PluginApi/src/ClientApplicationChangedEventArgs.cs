/*
 * Immutable event data describing a change to a client application: the application, whether it is
 * running and active, and its process id and name, all fixed at construction.
 */
using System;

namespace Zalbevan
{
    public class ClientApplicationChangedEventArgs : EventArgs
    {
        public ClientApplication ClientApplication { get; }

        public Boolean ApplicationRunning { get; }

        public Boolean ApplicationActive { get; }

        /// <summary>
        /// Stored as given; the constructor does not check it against the process name.
        /// </summary>
        public Int32 ProcessId { get; }

        public String ProcessName { get; }

        public ClientApplicationChangedEventArgs(ClientApplication clientApplication, Boolean applicationRunning, Boolean applicationActive, Int32 processId, String processName)
        {
            this.ClientApplication = clientApplication;
            this.ApplicationRunning = applicationRunning;
            this.ApplicationActive = applicationActive;
            this.ProcessId = processId;
            this.ProcessName = processName;
        }
    }
}
