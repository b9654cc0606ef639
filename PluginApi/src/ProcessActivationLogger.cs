/*
 * Records window-activation events to a dedicated log file and also passes every message to the
 * verbose trace. The single instance is created lazily; its constructor deletes any file left from
 * an earlier run, then keeps the path only if file tracing of "ProcessActivationEvents" is
 * enabled. A null path makes every write skip the file. The handle, process, device and
 * configuration-window helpers each format one line and route it through WriteLine, which appends
 * to the file under a lock.
 */
#pragma warning disable CS1591

namespace Zalbevan;

using System;

public class ProcessActivationLogger
{
    public static ProcessActivationLogger Instance => _instance.Value;
    private readonly String _processActivationEventsFile;
    /// <summary>
    /// The default Lazy constructor is thread-safe, so the constructor runs once, on the first read
    /// of Instance.
    /// </summary>
    private static readonly Lazy<ProcessActivationLogger> _instance = new Lazy<ProcessActivationLogger>();

    public ProcessActivationLogger()
    {
        this._processActivationEventsFile = System.IO.Path.Combine(Tracer.GetLogFileDirectory(), "CalbeliaGFN_ProcessActivationEvents.log");
        if (System.IO.File.Exists(this._processActivationEventsFile))
        {
            // The delete happens before the enabled check, so a stale file is removed even when
            // this logging is off.
            IoHelpers.DeleteFile(this._processActivationEventsFile);
        }
        if (!Tracer.IsEnabledInFile("ProcessActivationEvents"))
        {
            this._processActivationEventsFile = null;
        }
    }

    public void WriteLine(String line, Boolean addNewLineBefore = false)
    {
        if (this._processActivationEventsFile != null)
        {
            // Locking the instance keeps the optional blank line next to its timestamped line when
            // several threads write at once.
            lock (this)
            {
                if (addNewLineBefore)
                {
                    IoHelpers.AppendTextFile(this._processActivationEventsFile, Environment.NewLine);
                }

                IoHelpers.AppendTextFile(this._processActivationEventsFile, Tracer.GetDateTime() + ": " + line + Environment.NewLine);
            }
        }

        // The trace call runs whether or not the file is active.
        Tracer.Verbose(line);
    }

    public void WriteHandles(IntPtr lastWindowHandle, IntPtr windowHandle)
    {
        if (this._processActivationEventsFile != null)
        {
            // The handles are written in lowercase hex, so a handle of 255 is logged as 0xff.
            this.WriteLine($"Window handles: old=0x{lastWindowHandle.ToInt32():x}, new=0x{windowHandle.ToInt32():x}", true);
        }
    }

    public void WriteProcess(Int32 processId, String processName, String processFilePath)
    {
        if (this._processActivationEventsFile != null)
        {
            this.WriteLine($"Window handle process: ID={processId}, name=\"{processName}\", path=\"{processFilePath}\"", true);
        }
    }

    public void WriteDevice(DeviceType deviceType, String applicationName)
    {
        if (this._processActivationEventsFile != null)
        {
            this.WriteLine($"{deviceType} is using '{applicationName}'", true);
        }
    }

    public void WriteConfigurationWindow(String configurationWindowType, Boolean isActicated)
    {
        if (this._processActivationEventsFile != null)
        {
            // Unlike the other helpers, this one adds no blank line before its entry.
            this.WriteLine("Configuration window: " + (isActicated ? "activated" : "deactivated") + ", type=" + configurationWindowType);
        }
    }
}
