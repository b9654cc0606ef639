namespace Zalbevan
{
    using System;
    using System.IO;

    /// <summary>
    /// Safe writer to write to a file from multiple threads.
    /// </summary>
    public class SafeTextWriter : IDisposable
    {
        private StreamWriter _fileWriter;

        private readonly Boolean _writeToTraceAlso;

        private readonly Object _lock = new Object();

        private Boolean _isDisposed;

        /// <summary>
        /// File.CreateText overwrites an existing file. If creation fails, the writer stays null
        /// and later lines only reach the trace.
        /// </summary>
        public SafeTextWriter(String filePath, Boolean writeToTraceAlso)
        {
            this._writeToTraceAlso = writeToTraceAlso;

            // Must create file directory path before creating the file or will get a System.IO.DirectoryNotFoundException
            // when creating the file below if if the directory path doesn't exist yet.
            IoHelpers.EnsureFileDirectoryExists(filePath);

            try
            {
                this._fileWriter = File.CreateText(filePath);
            }
#pragma warning disable CA1031 // intentional catch-all
            catch (Exception ex)
#pragma warning restore CA1031
            {
                Tracer.Error(ex, "Could not create log file: " + filePath);
            }
        }

        public void Close()
        {
            try
            {
                lock (this._lock)
                {
                    this._fileWriter?.Flush();
                    this._fileWriter?.Close();
                    // With the writer null, later WriteLine calls and repeated Close calls do
                    // nothing instead of throwing.
                    this._fileWriter = null;
                }
            }
#pragma warning disable CA1031 // intentional catch-all
            catch (Exception ex)
#pragma warning restore CA1031
            {
                Tracer.Error(ex, "Could not close log file");
            }
        }

        public void WriteLine(String line)
        {
            try
            {
                // Tracing happens outside the lock, so trace output may interleave differently
                // from the file.
                if (this._writeToTraceAlso)
                {
                    Tracer.Trace(line);
                }

                lock (this._lock)
                {
                    this._fileWriter?.WriteLine(line);
                    // Flushing every line keeps the file complete up to the last line written, at
                    // the cost of a disk write per call.
                    this._fileWriter?.Flush();
                }
            }
#pragma warning disable CA1031 // intentional catch-all
            catch (Exception ex)
#pragma warning restore CA1031
            {
                Tracer.Error(ex, "Could not write log line: " + line);
            }
        }

        /// <summary>
        /// Both the explicit and the finalizer path only close; the flag keeps Dispose from closing
        /// twice.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this._isDisposed)
            {
                // Despite the guidance in the documentation at https://docs.microsoft.com/en-us/dotnet/standard/garbage-collection/implementing-dispose,
                // we need a Close method so that on some rare occasions when it's time to upgrade the plugin we can stop logging generously, release the file stream, and
                // let Zalbevan Service rename the directory or delete it.
                this.Close();
                this._isDisposed = true;
            }
        }

        // I think we really don't need the finalizer here. I left it there anyway for the time being because
        // I added it there according to the Microsoft doc page and I'm more worried whether I can handle all cases
        // correctly.
        ~SafeTextWriter()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
