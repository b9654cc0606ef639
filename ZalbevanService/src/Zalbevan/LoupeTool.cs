/*
 * Finds, starts and stops the Zalbevan.exe process from outside it. Whether it runs is judged by
 * scanning the process list for its executable name. RestartZalbevan chains two steps:
 * StopZalbevan signals shutdown and then polls that scan, and StartZalbevan launches the
 * executable from the first of two folders where it exists. StartConfigurationUi asks the service
 * over its named pipe first and launches the executable with "-ui" only if that fails. No state is
 * kept between calls, and most failures are traced and turned into false rather than thrown.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;

    using SKModule;

    public static class LoupeTool
    {
        /// <summary>
        /// Returns true only if some running process has the executable name Zalbevan.exe. If
        /// enumeration throws, the warning is traced and the method returns whatever the flag held
        /// at that point.
        /// </summary>
        public static Boolean IsZalbevanRunning()
        {
            Boolean isRunning = false;

            try
            {
                // The callback records a match in the captured isRunning flag. It returns false on
                // a match and true otherwise, and that value is handed back to EnumerateProcesses.
                Win32ApiHelpers.EnumerateProcesses(
                    processEntry =>
                    {
                        // The comparison ignores case, so "ZALBEVAN.EXE" also matches.
                        if (StringExtensions.EqualsNoCase(processEntry.szExeFile, "Zalbevan.exe"))
                        {
                            isRunning = true;
                            return false;
                        }
                        return true;
                    });
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "IsZalbevanRunning");
            }

            Tracer.Trace($"LoupeTool.IsZalbevanRunning returns {isRunning}");

            return isRunning;
        }

        /// <summary>
        /// Returns true when the named mutex already existed or could not be taken within 10 ms,
        /// and false otherwise. The prefix is put in front of the mutex name as given.
        /// </summary>
        private static Boolean IsZalbevanRunning(String prefix)
        {
            try
            {
                // The ACL grants the World SID full control, so processes under other accounts can
                // open the same mutex.
                var mutexAccessRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                var mutexSecurity = new MutexSecurity();
                mutexSecurity.AddAccessRule(mutexAccessRule);

                using (var mutex = MutexAcl.Create(false, prefix + "Zalbevan.Mutex", out var createdNew, mutexSecurity))
                {
                    var hasHandle = false;
                    try
                    {
                        try
                        {
                            // this thread should own Zalbevan.Mutex
                            // if it doesn't own it in 10ms it means Zalbevan is already running
                            hasHandle = mutex.WaitOne(10, false);

                            // if createdNew == false, the mutex already existed and Zalbevan is running
                            if (createdNew == false)
                            {
                                Tracer.Trace($"{prefix}Zalbevan.Mutex was just created");
                                return true;
                            }

                            // if we have the handle then Zalbevan is not currently running
                            if (hasHandle == false)
                            {
                                Tracer.Trace($"{prefix}Zalbevan.Mutex was just created");
                                return true;
                            }
                        }
                        catch (AbandonedMutexException)
                        {
                            // An abandoned mutex is now owned by this thread, so control falls
                            // through to the release below and the method returns false.
                            hasHandle = true;
                        }
                        catch (Exception e)
                        {
                            Tracer.Warning(e, $"LoupeTool.IsZalbevanRunning({prefix})");
                        }
                    }
                    finally
                    {
                        // The mutex is released only when this thread owns it, even on the early
                        // true return when createdNew is false.
                        if (hasHandle)
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }

                Tracer.Trace($"{prefix}Zalbevan.Mutex already exists");
                return false;
            }
            catch (Exception ex)
            {
                // Failures while building the ACL or creating the mutex end here and yield false.
                Tracer.Warning(ex, $"LoupeTool.IsZalbevanRunning({prefix})");
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as one Process.Start call succeeds, without waiting for the
        /// process.
        /// </summary>
        public static Boolean StartZalbevan(String arguments = "")
        {
            void Log(String message)
            {
                LoupeTool.Log(message);
            }
            // A missing file, or a start that throws, yields false, so the caller moves on to the
            // next folder.
            Boolean TryStartIn(String directoryPath)
            {
                var filePath = Path.Combine(directoryPath, "zalbevan.exe");
                if (File.Exists(filePath))
                {
                    try
                    {
                        Log($"Starting Zalbevan.exe in {filePath}, Arguments \"{arguments}\"");
                        System.Diagnostics.Process.Start(filePath, arguments);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Tracer.Warning(ex, "LoupeTool.StartZalbevan");
                    }

                    return false;
                }
                return false;
            }

            Log("Zalbevan start");

            // The first folder tried is the one given by GetFilePath on the entry assembly.
            var entryAssemblyDirectory = System.Reflection.Assembly.GetEntryAssembly().GetFilePath();

            if (TryStartIn(entryAssemblyDirectory))
            {
                return true;
            }

            // The fallback is the "Zalbevan Software" folder under the 32-bit Program Files path.
            var launchPath = Path.Combine(Win32Helpers.GetProgramFiles32(), "Zalbevan Software");

            if (TryStartIn(launchPath))
            {
                return true;
            }

            Tracer.Warning("Cannot start Zalbevan.exe");

            return false;
        }

        public static Boolean StopZalbevan()
        {
            var isRunning = LoupeTool.IsZalbevanRunning();

            if (isRunning == false)
            {
                // Nothing to stop counts as success, so RestartZalbevan still goes on to start the
                // application.
                return true;
            }

            //	Try stopping Zalbevan using Service
            ZalbevanServiceNamedPipe.StopZalbevanService();

            //	Try stopping Zalbevan using ShutdownEvent
            try
            {
                // Set requires Modify rights. If the event does not exist, OpenExisting throws,
                // and the warning is logged without stopping the wait.
                EventWaitHandleAcl.OpenExisting(@"Global\Zalbevan.ShutdownEvent", EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify).Set();
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "LoupeTool.StopZalbevan");
            }


            //	Wait up to 3 seconds for Zalbevan to terminate
            Tracer.Trace("LoupeTool.StopZalbevan(): Waiting for Zalbevan.exe to terminate");

            // Each pass sleeps 60 ms before decrementing. The 50th pass brings remain to 0 and
            // returns false, so the loop sleeps at most 50 times, plus the time each process scan
            // takes.
            var remain = 50;

            while (LoupeTool.IsZalbevanRunning())
            {
                Thread.Sleep(60);
                remain--;

                if (remain <= 0)
                {
                    Tracer.Warning("LoupeTool.StopZalbevan(): Zalbevan.exe still running timeout.");

                    return false;
                }
            }

            Tracer.Trace("LoupeTool.StopZalbevan(): Zalbevan.exe terminated");
            return true;
        }

        /// <summary>
        /// Zalbevan is started only if the stop succeeded. A stop timeout returns false without any
        /// start attempt.
        /// </summary>
        public static Boolean RestartZalbevan()
        {
            if (LoupeTool.StopZalbevan())
            {
                return LoupeTool.StartZalbevan();
            }
            return false;
        }

        public static Boolean StartConfigurationUi()
        {
            // The executable is launched with "-ui" only when the pipe request returns false.
            if (ZalbevanServiceNamedPipe.StartConfigurationUi() == false)
            {
                return LoupeTool.StartZalbevan("-ui");
            }

            return true;
        }

        /// <summary>
        /// Picks the Tracer.Trace overload by whether an exception was passed.
        /// </summary>
        public static void Log(String message, Exception ex = null)
        {
            if (ex is null)
            {
                Tracer.Trace(message);
            }
            else
            {
                Tracer.Trace(message, ex);
            }
        }
    }
}
