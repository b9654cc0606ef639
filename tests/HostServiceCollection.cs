namespace Zalbevan.Tests
{
    using System;

    using Xunit;

    /// <summary>
    /// Tests that start the host's service in this process run one at a time, each with the
    /// service's named pipe in a temporary folder of this run (see PrivateServicePipe).
    /// </summary>
    [CollectionDefinition("HostService", DisableParallelization = true)]
    public class HostServiceCollection : ICollectionFixture<PrivateServicePipe>
    {
    }

    /// <summary>
    /// The service's named pipe is a socket in the temporary folder, one per machine; pointing
    /// this process's temporary folder elsewhere keeps a host that runs on this machine from
    /// answering these tests, and theirs from disturbing it.
    /// </summary>
    public sealed class PrivateServicePipe : IDisposable
    {
        private readonly String _previous = Environment.GetEnvironmentVariable("TMPDIR");

        public PrivateServicePipe() => Environment.SetEnvironmentVariable("TMPDIR", TestPaths.NewTemporaryDirectory());

        public void Dispose() => Environment.SetEnvironmentVariable("TMPDIR", this._previous);
    }
}
