namespace Zalbevan.Example.Browser
{
    using System;

    /// <summary>
    /// The client application of the example browser-extension plugin: the browser.
    /// </summary>
    public class ExampleBrowserApplication : ClientApplication
    {
        protected override String GetProcessName() => "browser";

        protected override String GetBundleName() => null;
    }
}
