namespace Zalbevan.Example
{
    using System;

    /// <summary>
    /// The client application of the example plugin: the desktop application it follows.
    /// </summary>
    public class ExampleApplication : ClientApplication
    {
        protected override String GetProcessName() => "sleep";

        protected override String GetBundleName() => "sleep";
    }
}
