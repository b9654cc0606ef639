namespace Zalbevan.Tests
{
    using Xunit;

    /// <summary>
    /// Tests that start the host's service in this process: the service's named pipe is one per
    /// machine, so they run one at a time.
    /// </summary>
    [CollectionDefinition("HostService", DisableParallelization = true)]
    public class HostServiceCollection
    {
    }
}
