/*
 * Writes lines to a log file that is created or overwritten when the writer is built, and echoes
 * each line to Tracer when asked. One lock serializes writes and Close, and every line is flushed
 * at once so the file stays current. If the file cannot be created, the writer stays null and all
 * file output is skipped without error, while the trace echo still works.
 */
using System;
using System.IO;

namespace Zalbevan
{
    public class SafeTextWriter : IDisposable
    {
        private StreamWriter OutputWriter;
        private readonly Object WriterLockObject = new Object();

        private readonly Boolean WriteToTraceAlso;

        private Boolean Disposed;

        public SafeTextWriter(String filePath, Boolean writeToTraceAlso)
        {
            this.WriteToTraceAlso = writeToTraceAlso;

            _ = IoHelpers.EnsureFileDirectoryExists(filePath);
            try
            {
                this.OutputWriter = File.CreateText(filePath);
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Could not create protocol file: '" + filePath + "'.");
            }
        }

        public void Close()
        {
            try
            {
                lock (this.WriterLockObject)
                {
                    this.OutputWriter?.Flush();
                    this.OutputWriter?.Close();
                    // Clearing the writer makes later WriteLine calls and repeated Close calls do
                    // nothing instead of touching a closed stream.
                    this.OutputWriter = null;
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Exception in 'Close'");
            }
        }

        public void WriteLine(String line)
        {
            try
            {
                // The trace echo sits outside the lock, so with several threads its order can
                // differ from the file's.
                if (this.WriteToTraceAlso)
                {
                    Tracer.Trace(line);
                }

                lock (this.WriterLockObject)
                {
                    this.OutputWriter?.WriteLine(line);
                    this.OutputWriter?.Flush();
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Exception when writing line " + line + ".");
            }
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.Disposed)
            {
                // Only an explicit Dispose closes the file; the finalizer path leaves the managed
                // StreamWriter alone.
                if (disposing)
                {
                    this.Close();
                }

                this.Disposed = true;
            }
        }

        ~SafeTextWriter()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
