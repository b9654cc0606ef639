namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Threading;

    using static Win32ApiHelpers;

    public partial class ProcessWatcher
    {
        private void UpdateProcessList(Boolean initializeOnly = false)
        {
            Boolean lockTaken = false;

            try
            {
                // Every scan, including one from GetProcessName, goes through this lock, so a
                // timer tick and a lookup never edit the map together.
                Monitor.Enter(this._processes, ref lockTaken);

                this._processIds.Clear();

                Boolean ProcessWatcherCallback(PROCESSENTRY32 processEntry)
                {
                    var processId = (Int32)processEntry.th32ProcessID;
                    this._processIds.Add(processId);

                    // Only new ids are recorded and reported, so a program running across many
                    // polls is reported once.
                    if (!this._processes.ContainsKey(processId))
                    {
                        var processName = Path.GetFileNameWithoutExtension(processEntry.szExeFile);
                        this._processes[processId] = processName;
                        UpdateProcessState(processId, processName, isStarted: true);
                    }

                    return true;
                }

                void UpdateProcessState(Int32 processId, String processName, Boolean isStarted)
                {
                    // Callbacks still fill the map during initialization; only the notifications
                    // are suppressed.
                    if (initializeOnly)
                    {
                        return;
                    }

                    // A program whose name is empty is kept in the map but never reported.
                    if (String.IsNullOrEmpty(processName))
                    {
                        return;
                    }

                    // Do not track these processes
                    if (processName.EqualsNoCase("svchost") || 
                        processName.EqualsNoCase("sihost") || 
                        processName.EqualsNoCase("conhost"))
                    {
                        return;
                    }

                    this._sender.Enqueue(new ProcessWatcherQueueItem(processId, processName, isStarted));
                }

                ApiHelpers.ForEachProcess(ProcessWatcherCallback);

                // remove old entries
                this._processIdsToRemove.Clear();
                foreach (var entry in this._processes)
                {
                    // List.Contains is linear, so this pass costs running processes times tracked
                    // ones on each poll.
                    if (!this._processIds.Contains(entry.Key))
                    {
                        this._processIdsToRemove.Add(entry.Key);
                    }
                }

                // Removal uses a separate list because a Dictionary cannot be changed while it is
                // being enumerated.
                foreach (var processId in this._processIdsToRemove)
                {
                    if (this._processes.TryGetValue(processId, out var processName))
                    {
                        UpdateProcessState(processId, processName, isStarted: false);
                    }
                    this._processes.Remove(processId);
                }
            }
            catch (Warning warning)
            {
                // Warning is caught before Exception so it is logged as a trace message, not as a
                // failure.
                Tracer.Trace("ProcessWatcher.UpdateProcessList() warning: " + warning.Message);
            }
            catch (Exception e)
            {
                Tracer.Warning(e, "ProcessWatcher.UpdateProcessList() failed at {0}");
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this._processes);
                }
            }
        }
    }
}
